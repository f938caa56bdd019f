/*
 * Turns the confirmation window into a one-button notice: the accept button is hidden and left out
 * of resizing, and the cancel button reads OK, runs the action delegate, then destroys the window.
 */
using ni.ui.alignment;
using ni.utils.str;

namespace ni.ui
{
	public class InfoWindow: ConfirmationWindowBase
	{
		public override void onObjectCreated()
		{
			base.onObjectCreated();

			if (myAcceptButton != null)
			{
				myAcceptButton.setActive(false);
				myAcceptButton.IgnoredChildForResize = true;
			}

			if (myCancelButton != null)
			{
				myCancelButton.setText("text", "%OK_BTN%", "");

				myCancelButton.setBubbleListener(EventDispatcher._leftClickEvent, (btn) =>
				{
					if (myActionDelegate != null)
					{
						myActionDelegate();
					}
					destroy();
				});
			}

			setTitleText("%attention_window%");
		}
	}
}
