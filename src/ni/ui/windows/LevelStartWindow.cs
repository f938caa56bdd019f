/*
 * Prepares the level briefing window. On creation it caches the title, the description and the
 * start button, and records the vertical gap between the title's bottom and the description.
 * initialize then fills the texts and the icon from the current level and places the description
 * under the title again. initialize does nothing unless the current level object is a
 * TimeManagerLevel, and it relies on fields set in onObjectCreated.
 */
using ni.animation;
using ni.ui.controls;
using ni.animation.mesh;
using ni.game.based;
using ni.game.based.text;
using ni.utils.str;
using ni.utils.math;
using UnityEngine;
using ni.game.logic;
using App;

namespace ni.ui.windows
{
/// <summary>
/// Окно запуска брифинга уровня
/// </summary>
public class LevelStartWindow : UIWindowBase
    {
        private TextObjectTMP myDescriptionTitle;
        private TextObjectTMP myDescriptionText;
        /// <summary>
        /// Authored position of the description, used as the base each time initialize places it.
        /// </summary>
        private Vector3 myDescriptionTextPosition;
        private ButtonControl myStartButton;
        private float myHeigthBetweenLines;

        public override void onObjectCreated()
        {
            base.onObjectCreated();
            myDescriptionTitle = findChildByNameAndTypeDeep<TextObjectTMP>("DescriptionTitle");
            myDescriptionText = findChildByNameAndTypeDeep<TextObjectTMP>("DescriptionText");
            if (myDescriptionText != null)
            {
                myDescriptionTextPosition = myDescriptionText.transform.localPosition;
                if (myDescriptionTitle != null)
                {
                    // Gap between the title's bottom edge (its y minus its text height) and the
                    // description's y, measured on the authored layout.
                    myHeigthBetweenLines = myDescriptionTitle.transform.localPosition.y - myDescriptionTitle.getTextHeight() - myDescriptionTextPosition.y;
                }
            }

            myStartButton = findChildByNameAndTypeDeep<ButtonControl>("StartButton");
            if (myStartButton != null)
            {
                // Pressing start only hides the window.
                myStartButton.addListener((ButtonBaseControl b) => hideNow());
            }
        }

        public void initialize()
        {
            TimeManagerLevel level = LevelObject.getLevelObject() as TimeManagerLevel;
            if (level != null)
            {
                myStartButton.setButtonEnabled(true, true);
                // The localized format string receives the title of the level number as its
                // argument.
                setTextAsIs("Title", string.Format(GameContext.locale.GetString(Str.create("%level_number%")), EELevelObject.getLevelTitle(level.getLevelNum())));

                if (myDescriptionTitle != null)
                {
                    string title_text = level.getLevelWindowTitle();
                    // An empty or missing level text keeps whatever the layout already shows.
                    if (!string.IsNullOrEmpty(title_text))
                    {
                        myDescriptionTitle.setText(title_text);
                    }
                }
                if (myDescriptionText != null)
                {
                    string text = level.getLevelWindowDescription();
                    if (!string.IsNullOrEmpty(text))
                    {
                        myDescriptionText.setText(text);
                    }
                    // Takes the title's current bottom edge less the stored gap and applies it
                    // through PositionUtils.addY to the authored position. This way the spacing
                    // follows the height of the newly set title.
                    if (myDescriptionTitle != null)
                        myDescriptionText.transform.localPosition = PositionUtils.addY(myDescriptionTextPosition, myDescriptionTitle.transform.localPosition.y - myDescriptionTitle.getTextHeight() - myHeigthBetweenLines);
                }

                MeshAnimator icon = findChildByNameAndTypeDeep<MeshAnimator>("Icon");
                if (icon != null)
                {
                    Str icon_res = level.getLevelWindowIcon();
                    // Falls back to a resource named from the level number, so level 4 loads
                    // "levelbriefingico4".
                    if (!Str.isNullOrEmpty(icon_res)) AnimatorRegistry.reloadFromResource(icon, icon_res);
                    else AnimatorRegistry.reloadFromResource(icon, Str.create("levelbriefingico" + level.getLevelNum()));
                }
            }
        }
    }
}
