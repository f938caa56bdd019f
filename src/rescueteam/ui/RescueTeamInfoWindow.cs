/*
 * Single-button variant of the confirmation window: the two-button row is hidden, and OK runs the
 * action delegate and then destroys the window.
 */
using ni.game.based;
using ni.animation.mesh;
using ni.ui.controls;

namespace rescueteam.ui
{
    public class RescueTeamInfoWindow : RescueTeamConfirmationWindow
	{
		public override void onObjectCreated()
		{
			base.onObjectCreated();

			setTitleText("%attention_window%");

			BaseObject okButton = findChildByNameAndTypeDeep<MeshAnimator>("okButton");
			myAcceptButton = okButton.findChildByNameAndTypeDeep<ButtonControl>("button");
			myAcceptButton.setText("text", "%OK_BTN%");
			findChildByNameAndTypeDeep<MeshAnimator>("buttons").setActive(false);

			myAcceptButton.setListener(delegate(ButtonBaseControl btn)
			{
				if (myActionDelegate != null)
				{
					myActionDelegate();
				}
				// The window is destroyed after the delegate runs, whether or not a delegate was
				// set.
				destroy();
			});
		}
	}
}
