/*
 * A tutorial tips window whose title is always the "%tips%" text and whose arrow is hidden. When
 * the window is shown, it also fires a PopupSwitchSoundEvent.
 */
using App;
using ni.events;
using ni.game.based;
using ni.game.based.text;
using ni.game.tutorial;
using ni.ui;

namespace rescueteam.ui
{
    public class RescueTeamTutorialWindow : BaseTutorialWindow
    {
        protected override void findControls()
        {
            // The hierarchy path lookups are cast directly, so each path must lead to a
            // TextObjectTMP.
            myTitleText = (TextObjectTMP)findChildByHierarchyPath("titleBackContainer/title");
            myTitleText.setText("%tips%");

            myArrow = findChildByNameAndTypeDeep<BaseObject>("arrow");
            myArrow.setActive(false);

            myDescriptionText = (TextObjectTMP)findChildByHierarchyPath("content/description");
        }

        protected override void onShowWindow()
        {
            base.onShowWindow();

            GameContext.eventRouter.fireEvent(new PopupSwitchSoundEvent());
        }
    }
}
