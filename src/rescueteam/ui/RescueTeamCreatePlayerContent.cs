/*
 * Provides the form for creating a new player profile. Each edit of the name field is filtered:
 * ё/Ё become е/Е, and characters missing from the field's font are removed. getInputError returns
 * an empty string for a valid name, or otherwise a localization key describing the problem. While
 * the form is active, a scheduled job colours the field background green or red from that check.
 * The create button validates, creates the user, makes it current and saves, then calls the closed
 * delegate. Errors appear in the notification text, and a second job restores the default hint
 * after 2000.
 */
using System;
using ni.core;
using ni.game.based.ui;
using ni.ui.controls.scroll;
using ni.utils.str;
using ni.ui.controls;
using ni.game;
using ni.animation;
using ni.ui;
using ni.game.based;
using ni.game.based.text;
using ni.ui.levelui;
using ni.utils.calc;
using ni.ui.alignment;
using ni.animation.mesh;
using ni.tween;
using ni.utils.math;
using ni.utils;
using ni.events;
using App;
using App.Processing;

using Type = System.Type;
using System.Linq;

namespace rescueteam.ui
{
	public class RescueTeamCreatePlayerContent : MeshAnimator
	{
		private static readonly Str NEW_PLAYER_NAME = Str.create("%new_player_name%");
		private static readonly Str PLAYER_ALREADY_EXISTS = Str.create("%player_already_exists%");

		private InputFieldObject myUserNameInputField;
		private TextObjectTMP myNotificationText;

		/// <summary>
		/// Job ids from jobProcessor; 0 means no job is pending.
		/// </summary>
		private int myCancelShowErrorTextJob = 0;

		private MeshAnimator myInputFieldBack;
		private int myDisplayInputCorrectnessJob = 0;

		private ActionHandler myClosedDelegate = null;

		private ButtonControl myCreatePlayerButton;

		public void setClosedDelegate(ActionHandler closedDelegate)
		{
			myClosedDelegate = closedDelegate;
		}

		private const string defaultNotification = "%TEXT_CHARS_LIMIT%";
		private readonly Str defaultNotificationFont = Str.create("TextCharsLimit");
		private readonly Str errorNotificationFont = Str.create("TextInCorrectEnter");
		private const int greenBackFrame = 1; // multi-line item frame indexes (name to index of frame)
		private const int redBackFrame = 2; // multi-line item frame indexes (name to index of frame)

		public override void onObjectCreated()
		{
			base.onObjectCreated();

			TextObjectTMP txt = findChildByHierarchyPath("title/text") as TextObjectTMP;
			if (txt != null)
			{
				txt.setText("%TEXT_CREATE_PLAYER%");
			}

			myCreatePlayerButton = findChildByHierarchyPath("createPlayerButton/button") as ButtonControl;
			if (myCreatePlayerButton != null)
			{
				myCreatePlayerButton.setText("text", "%CREATE_BTN%");
				myCreatePlayerButton.setListener((ButtonBaseControl btn) =>
				{
					string error = getInputError();
					// An empty error string means the name passed every check in getInputError.
					if (string.Equals(error, string.Empty))
					{
						// passed all restrictions
						string value = myUserNameInputField.getText();
						if (GameContext.userProfile.CreateUser(value))
						{
							// The new profile is last in the list: it is selected right after
							// CreateUser succeeds and gets the starting resources before saving.
							GameContext.userProfile.SetCurrentUser(GameContext.userProfile.GetUserCount() - 1);
							GameContext.userProfile.UpdateGlobalResources();
							GameContext.userProfile.SaveProfile(false);
							
							if (myClosedDelegate != null)
							{
								myClosedDelegate();
							}
						}
						else
						{
							// CreateUser returning false is reported as a duplicate name, with the
							// entered name inserted into the localized message.
							setErrorText(string.Format(GameContext.locale.GetString(PLAYER_ALREADY_EXISTS), value));
						}
					}
					else
					{
						setErrorText(error);
					}
				});
			}

			myNotificationText = this.findChildByNameAndTypeDeep<TextObjectTMP>("notificationText");

			BaseObject inputField = this.findChildByNameAndTypeDeep<BaseObject>("inputField");
			myInputFieldBack = inputField.findChildByNameAndTypeDeep<MeshAnimator>("back");

			myUserNameInputField = inputField.findChildByNameAndTypeDeep<InputFieldObject>("InputField");
			// The field's character limit matches the length check in getInputError.
			myUserNameInputField.setCharacterLimit(ConfigConstants.MaxPlayerNameLength());
			myUserNameInputField.setOnValueChangedDelegate(() =>
			{
				// remove illegal chars from entered text
				string originalStr = myUserNameInputField.getText();

				// The ё/Ё pair is replaced before the font check, so those letters become е/Е
				// instead of being removed.
				string tempStr = originalStr.Replace("ё", "е").Replace("Ё", "Е");

				bool changed = true;
				// After each removal the scan restarts from the start of the string, so later
				// indices never refer to shifted characters. For example, "a#b", where # is
				// missing from the font, becomes "ab" on the first pass and the second pass finds
				// nothing.
				while (changed)
				{
					changed = false;

					for (int i = 0; i < tempStr.Length; i++)
					{
						char ch = tempStr[i];
						if (!myUserNameInputField.isCharExistsInFont(ch))
						{
							tempStr = tempStr.Remove(i, 1);
							changed = true;
							break;
						}
					}
				}

				// Text is written back only when something was removed, so already filtered input
				// is left untouched.
				if (!originalStr.Equals(tempStr))
				{
					myUserNameInputField.setText(tempStr);
				}
			});

			// A pending correctness job is cancelled when the form is destroyed.
			addDestroyHandler(() =>
			{
				if (myDisplayInputCorrectnessJob > 0)
				{
					GameContext.jobProcessor.Cancel(myDisplayInputCorrectnessJob);
					myDisplayInputCorrectnessJob = 0;
				}
			});

			layout();
		}

		public void initialize()
		{
			if (myNotificationText != null)
			{
				myNotificationText.setText(defaultNotification);
				myNotificationText.setFontStyle(defaultNotificationFont);
				myNotificationText.applyModifications();
			}

			// Each initialize puts the localized default name into the field and resets the hint
			// and background to their neutral state.
			myUserNameInputField.setText(GameContext.locale.GetString(NEW_PLAYER_NAME));

			myInputFieldBack.setMultilineFrame(greenBackFrame);
		}

		protected override void onSetActive(bool isActive)
		{
			base.onSetActive(isActive);

			if (isActive)
			{
				// Any earlier job is cancelled before scheduling, so at most one correctness job
				// id is tracked at a time.
				if (myDisplayInputCorrectnessJob > 0)
				{
					GameContext.jobProcessor.Cancel(myDisplayInputCorrectnessJob);
					myDisplayInputCorrectnessJob = 0;
				}

				myDisplayInputCorrectnessJob = GameContext.jobProcessor.Schedule(200, displayInputCorrectness, "DisplayInputCorrectnessJob", true);
			}
			else
			{
				if (myDisplayInputCorrectnessJob > 0)
				{
					GameContext.jobProcessor.Cancel(myDisplayInputCorrectnessJob);
					myDisplayInputCorrectnessJob = 0;
				}
			}
		}
		
		private void displayInputCorrectness()
		{
			if (myInputFieldBack != null)
			{
				myInputFieldBack.setMultilineFrame(string.Equals(getInputError(), string.Empty) ? greenBackFrame : redBackFrame);
			}
		}

		private string getInputError()
		{
			string userInput = myUserNameInputField.getText();

			// The profile-limit check comes first, so once the limit is reached every input
			// reports that error.
			if (GameContext.userProfile.GetUserCount() >= ConfigConstants.MaxPlayerProfilesNumber()) // reached maximum of players
			{
				return "%REACHED_MAXIMUM_PLAYERS_NUMBER%";
			}
			
			if (string.IsNullOrEmpty(userInput)) // empty string
			{
				return "%EMPTY_PLAYER_NAME%";
			}
			
			if (userInput.Trim().Length == 0)	// only "Space" characters
			{
				return "%NAME_CANT_CONSIST_ONLY_SPACES%";
			}

			if (userInput.Length > ConfigConstants.MaxPlayerNameLength()) // name is too long
			{
				return "%LONG_PLAYER_NAME%";
			}
			
			if (userInput.Length > ConfigConstants.MaxPlayerNameLength()) // name is too long
			{
				return "%LONG_PLAYER_NAME%";
			}
			
			// Every character must pass char.IsLetterOrDigit and exist in the font. For example,
			// "Bob 2" fails because of its space, even though a name made only of spaces gets its
			// own message above.
			if (!userInput.All(char.IsLetterOrDigit) || !userInput.All(myUserNameInputField.isCharExistsInFont)) // only letters and digits, must be from allowed chars on selected Font (only Russian and English letters accordingly of font TextMeshPro)
			{
				return "%NAME_MUST_CONSIST_ONLY_LETTERS_AND_NUMBERS%";
			}

			return string.Empty;
		}

		private void setErrorText(string text)
		{
			// Cancelling the pending revert means a new error is shown for the full 2000, rather
			// than being cleared early by an older job.
			if (myCancelShowErrorTextJob > 0)
			{
				GameContext.jobProcessor.Cancel(myCancelShowErrorTextJob);
				myCancelShowErrorTextJob = 0;
			}

			if (myNotificationText != null)
			{
				// An empty text restores the default hint instead of showing an error.
				if (!string.IsNullOrEmpty(text))
				{
					myNotificationText.setText(text);
					myNotificationText.setFontStyle(errorNotificationFont);
				}
				else
				{
					myNotificationText.setText(defaultNotification);
					myNotificationText.setFontStyle(defaultNotificationFont);
				}
				myNotificationText.applyModifications();
				
				// cancel text after 2s
				myCancelShowErrorTextJob = GameContext.jobProcessor.Schedule(2000, () =>
				{
					if (myNotificationText != null)
					{
						myNotificationText.setText(defaultNotification);
						myNotificationText.setFontStyle(defaultNotificationFont);
						myNotificationText.applyModifications();
					}
				}, "CancelShowErrorTextJob");
			}
		}
	}
}
