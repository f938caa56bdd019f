/*
 * Fills one item in the guide window with either a level guide or a character biography: a title,
 * a body text and an icon loaded by id. Child lookups go through the base class's myItem.
 */
using App;
using ni.animation;
using ni.animation.mesh;
using ni.game.based.text;
using ni.ui.controls;
using ni.utils.str;
using UnityEngine;

namespace rescueteam.ui.extra
{
    public class SingleGuideItemControl : MultilineItemControl
    {
        protected override Str ItemName
        {
            get;
        } = Str.create("guidewindow.item");

        private TextObjectTMP myLevelName;
        private TextObjectTMP myText;
        private MeshAnimator myIcon;

        public override void onObjectCreated()
        {
            base.onObjectCreated();

            myLevelName = (TextObjectTMP)myItem.findChildByHierarchyPath("titleBack/text");
            myText = myItem.findChildByNameAndTypeDeep<TextObjectTMP>("text");
            myIcon = myItem.findChildByNameAndTypeDeep<MeshAnimator>("icon");
        }

        /// <summary>
        /// Example: level 12 gets the title from createLevelKey(12), the resolved %level_12_guide%
        /// text and the icon rtuiextraguide12.
        /// </summary>
        public void initialize(int levelNumber)
        {
            string gc_title = StringUtils.createLevelKey(levelNumber);
            string gc_text = GameContext.locale.Resolve("%level_" + levelNumber + "_guide%");
            string icon_id = "rtuiextraguide" + levelNumber;

            myLevelName.setText(gc_title);
            myText.setText(gc_text);
            AnimatorRegistry.reloadFromResource(myIcon, Str.create(icon_id));
            correctStencilMask(myIcon);
            callLayout();
        }

        /// <summary>
        /// Unlike initialize, passes the bio name and description keys to setText unresolved and
        /// loads the large report icon for the id. Both methods reapply the stencil mask to the
        /// reloaded icon and then call callLayout.
        /// </summary>
        public void initializeBiography(int itemID)
        {
            myLevelName.setText("%bio" + itemID + "_name%");
            myText.setText("%bio" + itemID + "_desc%");
            AnimatorRegistry.reloadFromResource(myIcon, Str.create("rtuismreportlarge" + itemID));
            correctStencilMask(myIcon);
            callLayout();
        }
    }
}
