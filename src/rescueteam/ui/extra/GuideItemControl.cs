/*
 * Shows one level's guide button in a list; the button loads that level's small guide art. The
 * item is unlocked only if that level was completed or debug mode is on. Unlocked items open the
 * base guide window for levels 0 and 71 and the per-level guide window otherwise. Locked items
 * show the lock icon and lose the hover collider.
 */
using App;
using ni.animation;
using ni.animation.mesh;
using ni.game.based;
using ni.game.based.text;
using ni.game.logic;
using ni.utils.str;
using UnityEngine;
using ni.ui.controls;
using ni.ui;

namespace rescueteam.ui.extra
{
    public class GuideItemControl : MultilineItemControl
    {
        protected override Str ItemName
        {
            get;
        } = Str.create("guide.button.item");

        private ButtonControl myOpenGuideWindowButton;
        private BaseObject myLockIcon;

        public override void onObjectCreated()
        {
            base.onObjectCreated();

            myLockIcon = findChildByNameAndTypeDeep<BaseObject>("lockIcon");
            myOpenGuideWindowButton = findChildByNameAndTypeDeep<ButtonControl>("button");
        }

        /// <summary>
        /// Example: a completed level 5 loads rtuismextraguide5 and a click calls
        /// GuideWindowClass.getInstance().initialize(5); a completed level 71 opens
        /// GuideForBaseWindow instead.
        /// </summary>
        public void initialize(int levelNumber)
        {
            bool isOpened = LogicHelper.isLevelWasCompleted(levelNumber) || ConfigConstants.DebugMode();

            myOpenGuideWindowButton.reloadFromResource(Str.create("rtuismextraguide" + levelNumber), null);
            if (isOpened)
            {
                myLockIcon.setActive(false);

                myOpenGuideWindowButton.registerHoverCollider(myOpenGuideWindowButton.getCollider());

                if (levelNumber == 0 || levelNumber == 71)
                {
                    setBubbleListener(EventDispatcher._leftClickEvent, (IEvent click) => GuideForBaseWindowClass.getInstance().showWindow());
                }
                else
                {
                    setBubbleListener(EventDispatcher._leftClickEvent, (IEvent click) => GuideWindowClass.getInstance().initialize(levelNumber));

                }
            }
            else
            {
                myLockIcon.setActive(true);
                myOpenGuideWindowButton.clearHoverCollider();
            }

            // Runs in both branches, after the button's resource has been reloaded.
            correctStencilMask(myOpenGuideWindowButton);
        }

    }
}
