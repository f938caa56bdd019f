/*
 * Shows a notification popup with a character title and one or more description pages. The window
 * class lazily creates one shared window from its JSON definition and returns it on every call.
 * Each initialize call clears old button listeners, shows the first page and wires the buttons.
 * With buttons, accept pages through the descriptions and hides after the last one, while cancel
 * hides at once. Without buttons, a single OK button hides the window. Hiding removes the window
 * from the window manager and then runs the completion delegate.
 */
using ni.animation;
using ni.animation.mesh;
using ni.game.based;
using ni.game.based.text;
using ni.ui;
using ni.ui.controls;
using ni.ui.windows;
using ni.ui.windows.notification;
using ni.utils.str;
using App;
using App.Processing;

namespace rescueteam.ui
{
	public abstract class RescueTeamNotificationWindowClass : NotificationMessageWindowClass<RescueTeamNotificationMessageWindow>
	{
		private static readonly Str str_windowName = Str.create("notification.message.window");

		private static RescueTeamNotificationMessageWindow myMessageWindowInstance;

		/// <summary>
		/// The instance is reused after its first creation, which is why initialize resets
		/// listeners each time.
		/// </summary>
		public static RescueTeamNotificationMessageWindow build()
		{
			if (myMessageWindowInstance == null)
			{
				myMessageWindowInstance = AnimatorRegistry.createFromJson<RescueTeamNotificationMessageWindow>(str_windowName);
			}
			return myMessageWindowInstance;
		}
	}

	public class RescueTeamNotificationMessageWindow : MeshAnimator, INotificationMessageWindow
	{
		private TextObjectTMP myCharacterName;
		private TextObjectTMP myDescriptionText;
		private BaseObject myTwoButtonsContainer;
		private ButtonControl myAcceptButton;
		private ButtonControl myCancelButton;
		private MeshAnimator myOkButtonContainer;
		private ButtonControl myOkButton;

		private ActionHandler myCompleteDelegate;
		private const float deltaWidth = 0.4f;

		public override void onObjectCreated()
		{
			base.onObjectCreated();

			BaseObject iconBorder = findChildByHierarchyPath("icon/border");
			if (iconBorder != null)
			{
				iconBorder.setActive(false);
			}

			myCharacterName = (TextObjectTMP)findChildByHierarchyPath("titleBack/title");
			myDescriptionText = (TextObjectTMP)getChildByName("text");
			findChildByHierarchyPath("icon").setActive(false);

			myTwoButtonsContainer = this.findChildByNameAndTypeDeep<MeshAnimator>("buttons");

			MeshAnimator acceptButtonContainer = myTwoButtonsContainer.findChildByNameAndTypeDeep<MeshAnimator>("acceptButton");
			myAcceptButton = acceptButtonContainer.findChildByNameAndTypeDeep<ButtonControl>("button");

			MeshAnimator cancelButtonContainer = myTwoButtonsContainer.findChildByNameAndTypeDeep<MeshAnimator>("cancelButton");
			myCancelButton = cancelButtonContainer.findChildByNameAndTypeDeep<ButtonControl>("button");

			myOkButtonContainer = this.findChildByNameAndTypeDeep<MeshAnimator>("okButton");
			myOkButton = myOkButtonContainer.findChildByNameAndTypeDeep<ButtonControl>("button");

			// The back part's minimum width is the two-button row plus deltaWidth, so both buttons
			// fit.
			getPart(Str.create("back")).getAlignmentHolder().getWidthCalcVar().setMinValue(myTwoButtonsContainer.getWindowWidth() + deltaWidth);

			setAcceptButtonText("%next%");
			setCancelButtonText("%skipDialog%");
		}

		public void initialize(NotificationData notificationData, ActionHandler completeDelegate)
		{
			resetWindow();
			myCompleteDelegate = completeDelegate;
			// textIndex is captured by the accept handler. With three pages, the first two clicks
			// show pages two and three, and the third click hides the window. myDescription must
			// hold at least one entry.
			int textIndex = 0;

			myCharacterName.setText(StringUtils.createLocalizedIconName(notificationData.myIconName));
			setDescriptionText(notificationData.myDescription[textIndex].String);

			if (notificationData.hasButtons)
			{
				myTwoButtonsContainer.setActive(true);
				myOkButtonContainer.setActive(false);

				myAcceptButton.setListener(click =>
				{
					++textIndex;
					// After the first accept click, cancel is disabled and loses its handler, so
					// skipping works only on the first page.
					myCancelButton.setButtonEnabled(false);
					myCancelButton.clearBubbleListeners(EventDispatcher._leftClickEvent);
					if (textIndex < notificationData.myDescription.Length)
					{
						setDescriptionText(notificationData.myDescription[textIndex].String);
					}
					else
					{
						hideWindow();
					}
				});

				myCancelButton.setButtonEnabled(true);
				myCancelButton.setListener(click => 
				{
					hideWindow();
				});
			}
			else
			{
				myTwoButtonsContainer.setActive(false);
				myOkButtonContainer.setActive(true);

				myOkButton.setListener(click => 
				{
					hideWindow();
				});
			}
		}

		private void setDescriptionText(string text)
		{
			// Null or empty text leaves the previous description showing.
			if (!string.IsNullOrEmpty(text))
			{
				myDescriptionText.setText(text);
			}
		}

		protected override void onShowWindow()
		{
			// Added on the Tooltip layer, then laid out without moving it.
			GameContext.windowManager.addWindow(this, WindowType.Tooltip);
			layoutPreservingPosition();
			setActive(true);
		}

		protected override void onHideWindow()
		{
			GameContext.windowManager.removeWindow(this);
			setActive(false);
			
			// Runs after the window is removed. The delegate stays stored until the next
			// initialize replaces it.
			if (myCompleteDelegate != null)
			{
				myCompleteDelegate();
			}
		}

		private void resetWindow()
		{
			// Stops a reused window from stacking click handlers left by an earlier initialize.
			myAcceptButton.clearBubbleListeners(EventDispatcher._leftClickEvent);
			myCancelButton.clearBubbleListeners(EventDispatcher._leftClickEvent);
			myOkButton.clearBubbleListeners(EventDispatcher._leftClickEvent);
		}

		private void setAcceptButtonText(string text)
		{
			if (myAcceptButton != null)
			{
				myAcceptButton.setText("text", text);
			}
			else
			{
				// When the button is missing, only an error is logged and layout is skipped.
				GameContext.GetLogger(LogLevel.error)?.Log("red", "setActionButtonText(), button not founded");
				return;
			}
			myAcceptButton.layout();
			layout();
		}

		private void setCancelButtonText(string text)
		{
			if (myCancelButton != null)
			{
				myCancelButton.setText("text", text);
			}
			else
			{
				GameContext.GetLogger(LogLevel.error)?.Log("red", "setCancelButtonText(), button not founded");
				return;
			}
			myCancelButton.layout();
			layout();
		}
	}
}
