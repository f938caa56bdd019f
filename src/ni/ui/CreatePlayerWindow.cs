/*
 * Window for creating a new player profile by name. Typed text is cleaned as it changes: 'ё' and
 * 'Ё' become 'е' and 'Е', and characters the font lacks are removed. A scheduled job shows correct
 * or incorrect markers from the same validation the Create button uses. Create adds the user and
 * selects it, or shows a timed error message. The job is cancelled when the window is destroyed.
 */
using System.Linq;
using App;
using App.Processing;
using ni.animation.mesh;
using ni.events;
using ni.game.based.text;
using ni.game.based.ui;
using ni.ui.controls;
using ni.utils.str;

namespace ni.ui
{
    public class CreatePlayerWindow : UIWindowBase
    {
        /// <summary>
        /// Localization keys for the default name and the duplicate-name message, which takes the
        /// name as argument {0}.
        /// </summary>
        private static readonly Str NEW_PLAYER_NAME= Str.create("%new_player_name%"),
            PLAYER_ALREADY_EXISTS = Str.create("%player_already_exists%");

        private InputFieldObject myUserNameInputField;
        private TextObjectTMP myErrorText;
        private TextObjectTMP myCharsLimitText;
        /// <summary>
        /// Job ids are stored here; 0 means no job is scheduled.
        /// </summary>
        private int myCancelShowErrorTextJob = 0;

        private MeshAnimator myCorrectFieldL;
        private MeshAnimator myCorrectFieldR;
        private MeshAnimator myIncorrectFieldL;
        private MeshAnimator myIncorrectFieldR;
        private int myDisplayInputCorrectnessJob = 0;

        private ActionHandler myClosedDelegate;


        public void setClosedDelegate(ActionHandler closedDelegate)
        {
            myClosedDelegate = closedDelegate;
        }

        public override void onObjectCreated()
        {
            base.onObjectCreated();
            
            myUserNameInputField = findChildByNameAndTypeDeep<InputFieldObject>("UserNameInputField");
            myUserNameInputField.setText(GameContext.locale.GetString(NEW_PLAYER_NAME));
            myCorrectFieldL   = findChildByNameAndTypeDeep<MeshAnimator>("correctFieldL");
            myCorrectFieldR   = findChildByNameAndTypeDeep<MeshAnimator>("correctFieldR");
            myIncorrectFieldL = findChildByNameAndTypeDeep<MeshAnimator>("incorrectFieldL");
            myIncorrectFieldR = findChildByNameAndTypeDeep<MeshAnimator>("incorrectFieldR");
            
            myErrorText = findChildByNameAndTypeDeep<TextObjectTMP>("TEXT_INCORRECT_ENTER");
            if(myErrorText != null)
            {
                myErrorText.setText(string.Empty);
            }
            myCharsLimitText = findChildByNameAndTypeDeep<TextObjectTMP>("TEXT_CHARS_LIMIT");
            // The input field's character limit and the length check in getInputError use the same
            // configured maximum.
            myUserNameInputField.setCharacterLimit(ConfigConstants.MaxPlayerNameLength());
            myUserNameInputField.setOnValueChangedDelegate(() =>
            {
                string text= myUserNameInputField.getText();
                // For example, "Алёна" becomes "Алена" before the glyph check.
                string fixedStr= text.Replace('ё','е').Replace('Ё','Е');
                bool shouldContinue= true;
                // After each removal the scan restarts from the start of the shortened string, and
                // it ends only after a pass that removes nothing.
                while (shouldContinue)
                {
                    shouldContinue= false;
                    for (int i = 0; i < fixedStr.Length; i++)
                    {
                        char c= fixedStr[i];
                        if (!myUserNameInputField.isCharExistsInFont(c))
                        {
                            fixedStr= fixedStr.Remove(i, 1);
                            shouldContinue= true;
                            break;
                        }
                    }
                }

                // The text is written back only when cleaning changed something.
                if (text!=fixedStr)
                    myUserNameInputField.setText(fixedStr);
            });
            
            var acceptButton = findChildByNameAndTypeDeep<ButtonControl>("CreatePlayer_button");
            if(acceptButton != null)
            {
                acceptButton.addListener((btn) =>
                {
                    string errorStr = getInputError();
                    if (errorStr == string.Empty)
                    {
                        string plName = myUserNameInputField.getText();
                        // CreateUser returns false when the player already exists, and the message
                        // then names the rejected name.
                        if (GameContext.userProfile.CreateUser(plName))
                        {
                            int playerCount= GameContext.userProfile.GetUserCount();
                            // Selects the user at the last index, count - 1, as the current user.
                            GameContext.userProfile.SetCurrentUser(playerCount -1);
                            myClosedDelegate?.Invoke();
                            destroy();
                        }
                        else
                        {
                            setErrorText(string.Format(GameContext.locale.GetString(PLAYER_ALREADY_EXISTS), plName));
                        }
                    }
                    else
                    {
                        setErrorText(errorStr);
                    }
                });
            }

            // Schedules displayInputCorrectness with delay 200 under the name
            // DisplayInputCorrectnessJob; the destroy handler cancels it by id so it does not run
            // after the window is gone.
            myDisplayInputCorrectnessJob= GameContext.jobProcessor.Schedule(
                200, ()=> { displayInputCorrectness(); }, "DisplayInputCorrectnessJob", true);
            addDestroyHandler(()=>
            {
                if (myDisplayInputCorrectnessJob > 0)
                {
                    GameContext.jobProcessor.Cancel(myDisplayInputCorrectnessJob);
                    myDisplayInputCorrectnessJob= 0;
                }
            });
            
            
            var backButton = findChildByNameAndTypeDeep<ButtonControl>("Back_button");
            if(backButton != null)
            {
                backButton.addListener((btn) =>
                {
                    destroy();
                });
            }
        }

        /// <summary>
        /// Shows the correct markers and hides the incorrect ones when getInputError returns empty,
        /// and does the reverse otherwise; null markers are skipped.
        /// </summary>
        private void displayInputCorrectness()
        {
            string inputError = getInputError();
            if (inputError == string.Empty)
            {
                if (myIncorrectFieldL != null)
                    myIncorrectFieldL.setActive(false);
                if (myIncorrectFieldR != null)
                    myIncorrectFieldR.setActive(false);
                if (myCorrectFieldL != null)
                    myCorrectFieldL.setActive(true);
                if (myCorrectFieldR != null)
                    myCorrectFieldR.setActive(true);
            }
            else
            {
                if (myIncorrectFieldL != null)
                    myIncorrectFieldL.setActive(true);
                if (myIncorrectFieldR != null)
                    myIncorrectFieldR.setActive(true);
                if (myCorrectFieldL != null)
                    myCorrectFieldL.setActive(false);
                if (myCorrectFieldR != null)
                    myCorrectFieldR.setActive(false);
            }   
        }

        /// <summary>
        /// Returns a localization key for the first failed check, or an empty string when valid.
        /// Checks run in order: empty, only whitespace, too long, then any character that is not a
        /// letter or digit or has no glyph. For example, "a b" passes the first three checks but
        /// fails the last because of the space.
        /// </summary>
        private string getInputError()
        {
            string plName = myUserNameInputField.getText();
            if (string.IsNullOrEmpty(plName))
            {
                return "%EMPTY_PLAYER_NAME%";
            }
            else if (plName.Trim().Length == 0)
            {
                return "%NAME_CANT_CONSIST_ONLY_SPACES%";
            }
            else if (plName.Length > ConfigConstants.MaxPlayerNameLength())
            {
                return "%LONG_PLAYER_NAME%";
            }
            else if (!plName.All(char.IsLetterOrDigit) || !plName.All(myUserNameInputField.isCharExistsInFont))
            {
                return "%NAME_MUST_CONSIST_ONLY_LETTERS_AND_NUMBERS%";
            }
            
            return string.Empty;
        }

        /// <summary>
        /// Replaces any pending clear job, so the newest message gets the full delay of 2000.
        /// </summary>
        private void setErrorText(string text)
        {
            if (myCancelShowErrorTextJob > 0)
            {
                GameContext.jobProcessor.Cancel(myCancelShowErrorTextJob);
                myCancelShowErrorTextJob= 0;
            }
            
            if (myErrorText != null)
            {
                myErrorText.setText(text);
                // A non-empty error hides the character-limit hint; the scheduled job clears the
                // error and shows the hint again.
                if(!string.IsNullOrEmpty(text))
                    myCharsLimitText.setActive(false);
                myCancelShowErrorTextJob = GameContext.jobProcessor.Schedule(
                    2000,()=>
                    {
                        if(myErrorText != null)
                            myErrorText.setText(string.Empty);
                        if(myCharsLimitText != null)
                            myCharsLimitText.setActive(true);
                    }, "CancelShowErrorTextJob", false);
            }
        }
    }
}
