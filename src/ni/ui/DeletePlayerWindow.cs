/*
 * Confirmation dialog that deletes the player at a given profile index and then switches to the
 * player at index 0.
 */
using App;
using ni.animation.mesh;
using ni.ui;
using ni.ui.controls;

namespace ni.ui
{
    public class DeletePlayerWindow : ConfirmationWindowBase
    {
        /// <summary>
        /// -1 means no player is chosen, and accepting then only closes the window.
        /// </summary>
        private int myPlayerIndex = -1;

        public override void onObjectCreated()
        {
            base.onObjectCreated();
            setDescription("%DELETE_PLAYER?%");
            setCancelButtonText("%CANCEL_BTN%");
            setAcceptButtonText("%DELETE_BTN%");
            setActionDelegate(() =>
            {
                if (myPlayerIndex >= 0)
                {
                    GameContext.userProfile.DeleteUser(myPlayerIndex);
                    // Set before closeWindow because closeWindow calls the closed delegate, so the
                    // switch to player 0 runs only after a real deletion.
                    setClosedDelegate(() =>
                    {
                        ni.core.BaseBootManager.tryToChangePlayer(0);
                    });
                }
                closeWindow();
            });
        }

        /// <summary>
        /// A negative index leaves the title unchanged; otherwise the title shows that player's
        /// name.
        /// </summary>
        public void setPlayerIndex(int index)
        {
            myPlayerIndex = index;
            if (index >= 0)
            {
                setTitleText(GameContext.userProfile.GetUserName(index));
            }
        }
    }
}
