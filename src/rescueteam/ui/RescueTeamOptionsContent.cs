/*
 * Builds the settings panel that is shared by the options and pause windows, and keeps its
 * controls in step with the game's stored state. On creation it fills in localized titles and two
 * volume sliders, then wires up the fullscreen, custom-cursor and three difficulty checkboxes.
 * Each checkbox listener writes straight to the window manager, cursor manager or user profile.
 * The event listeners and onSetActive read that state back, so the controls still match after
 * changes made elsewhere. Listeners registered on the event router are removed by destroy
 * handlers. The profile is saved when the panel is hidden.
 */
using App;
using Events;
using UnityEngine;
using ni.animation.mesh;
using ni.events;
using ni.game.based;
using ni.game.based.text;
using ni.game.logic;
using ni.ui.alignment;
using ni.ui.controls;
using ni.utils.str;
using ni.utils.ui;
using rescueteam.utils;

namespace rescueteam.ui
{
    public class RescueTeamOptionsContent : MeshAnimator
    {
        public override void onObjectCreated()
        {
            base.onObjectCreated();

            // Each title object is looked up by name anywhere below its parent, and the
            // localization key is written into that object's "text" child.
            setTitleText(this, "volumeTitle", "%volume%", "text");
            BaseObject allCheckboxes = findChildByNameAndTypeDeep<BaseObject>("allCheckboxes");
            setTitleText(allCheckboxes, "additionalTitle", "%additional%", "text");
            setTitleText(allCheckboxes, "difficultiesTitle", "%difficulty_title%", "text");

            MeshAnimator soundBar = findChildByNameAndTypeDeep<MeshAnimator>("SoundScroll");
            soundBar.findChildByNameAndTypeDeep<TextObjectTMP>("title").setText("%sound%");
            // The current volume is read once and used twice: first for the "NN%" label, then by
            // initializeSoundsBars to place the slider.
            float soundVolume = GameContext.audioManager.GetSoundVolume();
            mySoundVolumeText = soundBar.findChildByNameAndTypeDeep<TextObjectTMP>("countText");
            setVolumeText(mySoundVolumeText, soundVolume);
            
            MeshAnimator musicBar = findChildByNameAndTypeDeep<MeshAnimator>("MusicScroll");
            musicBar.findChildByNameAndTypeDeep<TextObjectTMP>("title").setText("%music%");
            float musicVolume = GameContext.audioManager.GetMusicVolume();
            myMusicVolumeText = musicBar.findChildByNameAndTypeDeep<TextObjectTMP>("countText");
            setVolumeText(myMusicVolumeText, musicVolume);

            MeshAnimator additionalCheckboxesContent =
                allCheckboxes.findChildByNameAndTypeDeep<MeshAnimator>("additionalCheckboxes");

            myFullscreenCheckbox =
                initializeCheckBox(additionalCheckboxesContent, "checkbox1", "%FULLSCREEN%", Screen.fullScreen);
            // The listener ignores its argument and reads isChecked() on the stored field, so it
            // applies the checkbox's state after the click.
            myFullscreenCheckbox.setListener(delegate(ButtonBaseControl checkbox)
            {
                GameContext.windowManager.setFullscreen(myFullscreenCheckbox.isChecked());
            });

            // When a SerializerEventOne arrives, the checkbox is reset to Screen.fullScreen, so it
            // follows fullscreen changes that were not made through this panel.
            myScreenListener = GameContext.eventRouter.registerListener<SerializerEventOne>(delegate(SerializerEventOne evt)
            {
                myFullscreenCheckbox.setChecked(Screen.fullScreen);
            });

            myCursorCheckbox = initializeCheckBox(additionalCheckboxesContent, "checkbox2", "%CURSOR_TOGGLE%",
                GameContext.cursorManager.isCustomCursorPreffered());
            myCursorCheckbox.setListener(delegate(ButtonBaseControl checkbox)
            {
                GameContext.cursorManager.setCursorPreffered(myCursorCheckbox.isChecked());
            });

            setupDifficultyCheckboxes(allCheckboxes);

            // The screen listener lives in the shared event router, so it is removed when this
            // object is destroyed. Without this, the delegate would keep pointing at a destroyed
            // checkbox.
            addDestroyHandler(delegate { myScreenListener.unlisten(); });
            // The sliders are set up only after layout(), so the widths they read from the "back"
            // and "button" objects are the laid-out sizes.
            layout();

            initializeSoundsBars(soundVolume, musicVolume);
        }

        /// <summary>
        /// Wires the three mutually exclusive difficulty checkboxes. Each click stores the chosen
        /// mode and then redraws all three from the profile, so the checkboxes act like radio
        /// buttons. The same items also get hover popups that describe each mode.
        /// </summary>
        private void setupDifficultyCheckboxes(BaseObject allCheckboxes)
        {
            MeshAnimator checkboxesContainer =
                allCheckboxes.findChildByNameAndTypeDeep<MeshAnimator>("difficultiesCheckboxes");

            BaseObject newbieDifficultyItem = checkboxesContainer.findChildByNameAndTypeDeep<BaseObject>("checkbox1");
            BaseObject expertDifficultyItem = checkboxesContainer.findChildByNameAndTypeDeep<BaseObject>("checkbox2");
            BaseObject relaxDifficultyItem = checkboxesContainer.findChildByNameAndTypeDeep<BaseObject>("checkbox3");
            
            BuyItemUtil.showDifficultiesPopupOnHover(newbieDifficultyItem, Str.create("%newbie_mode%"),
                Str.create("%newbie_mode_desc%"));
            
            BuyItemUtil.showDifficultiesPopupOnHover(
                expertDifficultyItem, Str.create("%expert_mode%"), Str.create("%expert_mode_desc%"));
		    
            BuyItemUtil.showDifficultiesPopupOnHover(relaxDifficultyItem, Str.create("%relax_mode%"),
                Str.create("%relax_mode_desc%"));

            // All three start unchecked; updateDifficultyCheckboxes at the end of this method
            // checks the one that matches the profile.
            myNewbieCheckboxControl =
                initializeCheckBox(checkboxesContainer, "checkbox1", "%newbie_mode%", false);
            myNewbieCheckboxControl.setListener(delegate(ButtonBaseControl checkbox)
            {
                setChosenDifficulty(SystemStrings.str_newbie);
                updateDifficultyCheckboxes();
            });

            myExpertCheckboxControl =
                initializeCheckBox(checkboxesContainer, "checkbox2", "%expert_mode%", false);
            myExpertCheckboxControl.setListener(delegate(ButtonBaseControl checkbox)
            {
                setChosenDifficulty(SystemStrings.str_expert);
                updateDifficultyCheckboxes();
            });

            myRelaxCheckboxControl =
                initializeCheckBox(checkboxesContainer, "checkbox3", "%relax_mode%", false);
            myRelaxCheckboxControl.setListener(delegate(ButtonBaseControl checkbox)
            {
                setChosenDifficulty(SystemStrings.str_relax);
                updateDifficultyCheckboxes();
            });

            // This label is shown only while the chosen mode differs from the mode currently in
            // effect (see updateDifficultyCheckboxes).
            myDifficultyChangedText =
                findChildByNameAndTypeDeep<TextObjectTMP>("difficulty_changed_description");
            myDifficultyChangedText.setActive(false);

            // Another panel instance, or setChosenDifficulty itself, may fire
            // DifficultyChangedEvent, so every open panel redraws its checkboxes. The holder is
            // kept in a local variable only so the destroy handler below can unregister it.
            IListenerHolder listener =
                GameContext.eventRouter.registerListener<DifficultyChangedEvent>(delegate(DifficultyChangedEvent evt)
                {
                    updateDifficultyCheckboxes();
                });

            addDestroyHandler(delegate
            {
                listener.unlisten();
            });
            
            updateDifficultyCheckboxes();
        }

        private void setVolumeText(TextObjectTMP text, float value)
        {
            // Converts the 0..1 volume to a whole percentage by truncation, for example 0.755
            // gives 75 and "75%", and 0.999 gives "99%".
            text.setText((int)(value * 100) + "%");
        }

        /// <summary>
        /// Closes the level info popup, which may have been opened by the difficulty hover popups,
        /// and saves the profile so that slider and checkbox changes persist.
        /// </summary>
        protected override void onHideWindow()
        {
            GameContext.GetBootManager().getLevelInfoPopup().hideNow();
            GameContext.userProfile.SaveProfile(false);
        }

        private static void setTitleText(BaseObject parent, string textObjectName, string newText, string childName = "text")
        {
            parent.findChildByNameAndTypeDeep<MeshAnimator>(textObjectName).setText(childName, newText);
        }

        /// <summary>
        /// Each time the panel becomes active it re-reads the fullscreen, cursor and difficulty
        /// state, because these may have changed while it was hidden.
        /// </summary>
        protected override void onSetActive(bool isActive)
        {
            base.onSetActive(isActive);

            if (isActive)
            {
                myFullscreenCheckbox.setChecked(Screen.fullScreen);
                myCursorCheckbox.setChecked(GameContext.cursorManager.isCustomCursorPreffered());
                
                updateDifficultyCheckboxes();
            }
        }

        /// <summary>
        /// The chosen mode is always stored. It is also made the current mode, announced with
        /// DifficultyChangedEvent and saved only when no level is loaded or the loaded level is a
        /// RescueTeamBaseLevel. Inside any other level only the choice is recorded, so current and
        /// chosen differ and the "difficulty changed" text appears.
        /// </summary>
        private void setChosenDifficulty(Str chosenDifficulty)
        {
            GameContext.userProfile.SetChosenGameplayMode(chosenDifficulty);

            LevelObject currentLevel = LevelObject.getLevelObject();
            if (!currentLevel || (currentLevel != null) && (currentLevel is RescueTeamBaseLevel))
            {
                GameContext.userProfile.SetCurrentGameplayMode(chosenDifficulty);
                GameContext.eventRouter.fireEvent(new DifficultyChangedEvent(chosenDifficulty));
                GameContext.userProfile.SaveProfile(true);
            }
        }

        /// <summary>
        /// Current and chosen modes are compared to toggle the notice label. The chosen mode alone
        /// decides which checkbox is checked. If the chosen mode matches none of the three strings,
        /// the checkboxes are left as they are.
        /// </summary>
        private void updateDifficultyCheckboxes()
        {
            Str savedDifficulty = GameContext.userProfile.GetCurrentGameplayMode();
            Str chosenDifficulty = GameContext.userProfile.GetChosenGameplayMode();

            myDifficultyChangedText.setActive(savedDifficulty != chosenDifficulty);

            if (chosenDifficulty == SystemStrings.str_newbie)
            {
                myNewbieCheckboxControl.setChecked(true);
                myExpertCheckboxControl.setChecked(false);
                myRelaxCheckboxControl.setChecked(false);
            }
            else if (chosenDifficulty == SystemStrings.str_expert)
            {
                myNewbieCheckboxControl.setChecked(false);
                myExpertCheckboxControl.setChecked(true);
                myRelaxCheckboxControl.setChecked(false);
            }
            else if (chosenDifficulty == SystemStrings.str_relax)
            {
                myNewbieCheckboxControl.setChecked(false);
                myExpertCheckboxControl.setChecked(false);
                myRelaxCheckboxControl.setChecked(true);
            }
        }

        /// <summary>
        /// Finds the named item under parent, sets its "text" label, and returns the item's inner
        /// "checkbox" control with its initial state already applied.
        /// </summary>
        private CheckboxControl initializeCheckBox(MeshAnimator parent, string itemName, string text, bool isChecked)
		{
			MeshAnimator checkboxItem = parent.findChildByNameAndTypeDeep<MeshAnimator>(itemName);
			checkboxItem.setText("text", text);
			CheckboxControl checkboxControl = checkboxItem.findChildByNameAndTypeDeep<CheckboxControl>("checkbox");
			checkboxControl.setChecked(isChecked);
			return checkboxControl;
		}
		/// <summary>
		/// Turns both volume bars into drag sliders. Dragging the button sets the volume, the
		/// progress bar and the percentage label. The bar's listener in turn maps a 0..1 value back
		/// to a button X position.
		/// </summary>
		private void initializeSoundsBars(float soundVolume, float musicVolume)
		{
			MeshAnimator musicBarAnimator = findChildByNameAndTypeDeep<MeshAnimator>("MusicScroll");
			MeshAnimator soundBarAnimator = findChildByNameAndTypeDeep<MeshAnimator>("SoundScroll");
			MeshAnimator soundBarBackAnimator = soundBarAnimator.findChildByNameAndTypeDeep<MeshAnimator>("back");
			ButtonControl soundButton = soundBarAnimator.findChildByNameAndTypeDeep<ButtonControl>("button");

			float soundControlOriginalPosition = soundButton.getControlX();
			// This is the right-most X for the button. For example, start X 0.2, back width 4 and
			// button width 0.5 give 3.7.
			float buttonFinishPosition1 = soundControlOriginalPosition + soundBarBackAnimator.getWindowWidth()
				- soundButton.getWindowWidth();
			
			ProgressBarCompositeAnimator mySoundBarWindow = soundBarAnimator.findChildByNameAndTypeDeep<ProgressBarCompositeAnimator>(
				"progressBar");
			
			// The first delegate receives the slider value while the button is dragged. The second
			// plays a click sound and is given only for the sound bar, so changing the sound level
			// can be heard.
			UIUtils.enableHorizontalButtonMoving(soundButton, soundBarBackAnimator, delegate(float value)
				{
					GameContext.audioManager.SetSoundVolume(value);
					mySoundBarWindow.setValue(value, false);
					setVolumeText(mySoundVolumeText, value);
				},
				delegate
				{
					GameContext.audioManager.PlaySoundByName("Menu click");
				});
			
			mySoundBarWindow.setListener(delegate(float value)
			{
				// The button is placed at finish times value; with a finish of 3.7 and a value of
				// 0.5 it sits at X 1.85.
				soundButton.setControlX(buttonFinishPosition1 * value);
			});
			mySoundBarWindow.setValue(soundVolume, true);
			
			ButtonControl musicButton = musicBarAnimator.findChildByNameAndTypeDeep<ButtonControl>("button");
			MeshAnimator musicBarBackAnimator = musicBarAnimator.findChildByNameAndTypeDeep<MeshAnimator>("back");
			float controlOriginalPosition = musicButton.getControlX();
			float buttonFinishPosition = controlOriginalPosition + musicBarBackAnimator.getWindowWidth() - musicButton.getWindowWidth();
			ProgressBarCompositeAnimator myMusicBarWindow = musicBarAnimator.findChildByNameAndTypeDeep<ProgressBarCompositeAnimator>(
				"progressBar");

			UIUtils.enableHorizontalButtonMoving(musicButton, musicBarBackAnimator, delegate(float value)
				{
					GameContext.audioManager.SetMusicVolume(value);
					myMusicBarWindow.setValue(value, false);
					setVolumeText(myMusicVolumeText, value);
				},
				delegate { });
			
			myMusicBarWindow.setListener(delegate(float value)
			{
				musicButton.setControlX(buttonFinishPosition * value);
			});
			
			myMusicBarWindow.setValue(musicVolume, true);
		}

        /// <summary>
        /// Registration for the SerializerEventOne listener, kept so the destroy handler can
        /// unregister it.
        /// </summary>
        private IListenerHolder myScreenListener;

        private CheckboxControl myFullscreenCheckbox;
        private CheckboxControl myCursorCheckbox;
        
        private CheckboxControl myNewbieCheckboxControl;
        private CheckboxControl myExpertCheckboxControl;
        private CheckboxControl myRelaxCheckboxControl;

        private TextObjectTMP myDifficultyChangedText;
        private TextObjectTMP mySoundVolumeText;
        private TextObjectTMP myMusicVolumeText;
    }
}
