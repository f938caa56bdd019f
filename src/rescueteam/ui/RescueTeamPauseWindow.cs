/*
 * Provides the in-game pause window and a lazily built single shared instance of it. The window
 * has three tabs: game actions, the shared settings panel and authors. Its game tab shows one of
 * two button sets: full checkpoint controls inside a TimeManagerLevel, otherwise only help, lobby
 * and base exits. Showing the window pauses time, marks the player as out of the level and fires
 * PauseWindowEvent(true). Hiding it reverses these steps only when the pause was set by this
 * window. Level actions such as lobby, base and restart go through a confirmation window, and
 * saving a checkpoint happens before leaving the level.
 */
using App;
using App.Processing;
using UnityEngine;
using ni.animation;
using ni.animation.mesh;
using ni.events;
using ni.game.based;
using ni.game.logic;
using ni.manuscript;
using ni.ui;
using ni.ui.controls;
using ni.ui.levelui;
using ni.utils.calc;
using ni.utils.str;
using rescueteam.ui.extra;
using rescueteam.utils;

namespace rescueteam.ui
{
    public abstract class RescueTeamPauseWindowClass : RescueTeamPauseWindow
    {
        private static readonly Str str_collectorPauseWindow = Str.create("pausewindow");
        private static readonly Str str_standartPauseWindow = Str.create("standart.pausewindow");

        private static RescueTeamPauseWindow windowInstance;

        /// <summary>
        /// The first call builds, parks and positions the window, then hides it. Later calls return
        /// that cached instance, so isCollector has an effect only on the first call.
        /// </summary>
        public static RescueTeamPauseWindow getInstance(bool isCollector)
        {
            if (windowInstance == null)
            {
                windowInstance = build(isCollector);
                WindowManager.park(windowInstance);
                windowInstance.setPosition();
                windowInstance.setActive(false);
            }

            return windowInstance;
        }

        private static RescueTeamPauseWindow build(bool isCollector)
        {
            // isCollector chooses which JSON template the window is built from.
            return AnimatorRegistry.createFromJson<RescueTeamPauseWindow>(isCollector ? str_collectorPauseWindow : str_standartPauseWindow);
        }
    }

    public class RescueTeamPauseWindow : MeshAnimator
    {
        public override void onObjectCreated()
        {
            base.onObjectCreated();

            // The close shortcut plays the window sound and hides the window, the same as the back
            // button.
            addShortcutDelegate(WindowManager.str_window_close, delegate
            {
                GameContext.eventRouter.fireEvent(new WindowSoundEvent());
                hideWindow();
            });

            BuyItemUtil.setWindowName(this, "%pause_game%");

            initTabs();

            myBaseGameContent = findChildByNameAndTypeDeep<MeshAnimator>("baseGameContent");
            myExtraGameContent = findChildByNameAndTypeDeep<MeshAnimator>("extraGameContent");
            initializeBaseGameContent(myBaseGameContent);
            // The extra content also receives the base buttons through initializeBaseGameContent,
            // so both button sets include help, lobby and return-to-base.
            initializeGameContent(myExtraGameContent);

            initializeButton(findChildByNameAndTypeDeep<MeshAnimator>("backButtonItem"), "button", "%back_btn%",
                delegate
                {
                    GameContext.eventRouter.fireEvent(new WindowSoundEvent());
                    hideWindow();
                });

            // Hides the pause window when the level unloads, which runs onHideWindow and lifts its
            // pause.
            listenEvents<LevelUnLoadedEvent>(delegate { hideWindow(); });

            // The first layout() gives the header and tab strip their real positions, which the
            // overlap check below needs.
            layout();
            BaseObject nameAndBack = findChildByNameAndTypeDeep<BaseObject>("nameAndBack");
            BaseObject tabContainer = findChildByNameAndTypeDeep<BaseObject>("threeTabs");

            float headerXEnd = nameAndBack.getControlX() + nameAndBack.getWindowWidth();
            float tabContainerXstart = tabContainer.getControlX();

            // If the title and back header runs past the start of the tab strip, the "itemBack"
            // width is pinned larger by the overlap. For example, a header at X 1 with width 3
            // ends at 4; with tabs starting at 3.5 and a width of 6, min and max both become 6.5.
            // The second layout() applies this width.
            if (headerXEnd > tabContainerXstart)
            {
                CalcVar needToAddToWidth =
                    findChildByNameAndTypeDeep<BaseObject>("itemBack").getAlignmentHolder().getWidthCalcVar();
                float newWidth = needToAddToWidth.getValue() + headerXEnd - tabContainerXstart;
                
                needToAddToWidth.setMinValue(newWidth);
                needToAddToWidth.setMaxValue(newWidth);
            }
            
            // A saved level means a checkpoint now exists, so loading becomes possible.
            listenEvents<LevelSavedEvent>(delegate
            {
                myLoadButton.setButtonEnabled(true);
            });

            layout();
        }

        private void initializeBaseGameContent(BaseObject gameContent)
        {
            setTitleText(gameContent, "helpTitle", "%helpTitle%");
            setTitleText(gameContent, "exitTitle", "%exitTitle%");

            initializeButton(gameContent.findChildByNameAndTypeDeep<MeshAnimator>("helpButton"), 
                "button", 
                "%help_btn%", 
                openHelpWindow);

            initializeButton(gameContent.findChildByNameAndTypeDeep<MeshAnimator>("exitButton"), 
                "button", 
                "%backToLobby_btn%", 
                backToLobby);
            initializeButton(gameContent.findChildByNameAndTypeDeep<MeshAnimator>("returnToBaseButton"), 
                "button", 
                "%level71_desc%", 
                returnToBase);
        }

        /// <summary>
        /// Adds the mission controls used inside a TimeManagerLevel. The load button is kept
        /// because onShowWindow and the save callbacks enable it according to whether level data
        /// exists.
        /// </summary>
        private void initializeGameContent(BaseObject gameContent)
        {
            initializeBaseGameContent(gameContent);
            
            setTitleText(gameContent, "missionTitle", "%missionTitle%");

            MeshAnimator progressButtons = gameContent.findChildByNameAndTypeDeep<MeshAnimator>("progressButtons");
            
            mySaveButton = initializeButton(progressButtons.findChildByNameAndTypeDeep<MeshAnimator>("saveCheckpointButton"), 
                "button", "%save_btn%",
                saveLevelAndReturn);
            
            myLoadButton = initializeButton(progressButtons.findChildByNameAndTypeDeep<MeshAnimator>("loadCheckpointButton"), 
                "button", "%load_btn%",
                loadLevel);
            
            initializeButton(progressButtons.findChildByNameAndTypeDeep<MeshAnimator>("replayButton"), 
                "button", "%restart_btn%",
                openRestartConfirmationWindow);
            
            initializeButton(gameContent.findChildByNameAndTypeDeep<MeshAnimator>("guideButton"), 
                "button", "%guide_btn%",
                openGuideWindow);
        }

        /// <summary>
        /// Builds three tab buttons from JSON templates and binds them by index: 0 is game, 1 is
        /// settings and 2 is authors. The settings and authors panels start hidden. onShowWindow
        /// changes the container of tab 0 each time the window is shown.
        /// </summary>
        private void initTabs()
        {
            MeshAnimator settingsWindow = findChildByNameAndTypeDeep<RescueTeamOptionsContent>("settingsContent");
            MeshAnimator authorsWindow = findChildByNameAndTypeDeep<RescueTeamAuthorsWindow>("authorsWindow");

            settingsWindow.setActive(false);
            authorsWindow.setActive(false);
            
            MeshAnimator tabContainer = findChildByNameAndTypeDeep<MeshAnimator>("threeTabs");
            tabButtonContainer = tabContainer.findChildByNameAndTypeDeep<TabButtonContainer>("tabContainer");

            myGameTabButton = AnimatorRegistry.createFromJson<TabButtonControl>(Str.create("normal.tabcontrol"));
            TabButtonControl optionsTab = AnimatorRegistry.createFromJson<TabButtonControl>(Str.create("horizontal.tabcontrol"));
            TabButtonControl authorsTab = AnimatorRegistry.createFromJson<TabButtonControl>(Str.create("fliped.tabcontrol"));
            
            tabButtonContainer.insertItem(myGameTabButton);
            tabButtonContainer.insertItem(optionsTab);
            tabButtonContainer.insertItem(authorsTab);
            
            tabButtonContainer.initializeItemByIndex(0, myExtraGameContent, Str.create("%gameTab%"));
            tabButtonContainer.initializeItemByIndex(1, settingsWindow, Str.create("%optionsTab%"));
            tabButtonContainer.initializeItemByIndex(2, authorsWindow, Str.create("%authors_title%"));
            tabButtonContainer.selectTabByIndex(0);
            
            myGameTabButton.layout();
            optionsTab.layout();
            authorsTab.layout();
        }

        public void setPosition()
        {
            // Places the window against the left side, using the fixed offsets XOffset and
            // YOffset.
            LevelUIBase.placeWindowAtLeftSide(this, XOffset, YOffset);
        }

        /// <summary>
        /// After confirmation, shows the preloader and saves a checkpoint, and opens the main menu
        /// only in the save callback. Nothing happens when no level is loaded.
        /// </summary>
        private void backToLobby()
        {
            ConfirmationWindowBase confirmationWindow = GameContext.GetBootManager().createConfirmationWindow();
            confirmationWindow.setDescription("%BackToLobby%");
            confirmationWindow.setAcceptButtonText("%YES_BTN%");
            confirmationWindow.setCancelButtonText("%NO_BTN%");
            confirmationWindow.setActionDelegate(delegate
            {
                LevelObject currentLevelObject = LevelObject.getLevelObject();
                if (currentLevelObject != null)
                {
                    GameContext.GetBootManager().showPreloader(false);
                    currentLevelObject.saveCheckPoint(delegate { GameContext.GetBootManager().openMainMenuWindow(); });
                }
            });
        }

        /// <summary>
        /// Like backToLobby, but after the checkpoint is saved it opens the base level instead of
        /// the main menu.
        /// </summary>
        private void returnToBase()
        {
            ConfirmationWindowBase confirmationWindow = GameContext.GetBootManager().createConfirmationWindow();
            confirmationWindow.setDescription("%base_exit%");
            confirmationWindow.setAcceptButtonText("%YES_BTN%");
            confirmationWindow.setCancelButtonText("%NO_BTN%");
            confirmationWindow.setActionDelegate(delegate
            {
                LevelObject levelObject = LevelObject.getLevelObject();
                GameContext.GetBootManager().showPreloader(false);
                levelObject.saveCheckPoint(delegate { RescueTeamBootManager.openBaseLevel(); });
            });
        }

        /// <summary>
        /// Shows the preloader, saves a checkpoint, then re-enables the load button if the profile
        /// now holds data for this level. The preloader is hidden here except in a
        /// RescueTeamBaseLevel, where this callback leaves it up.
        /// </summary>
        private void saveLevelAndReturn()
        {
            LevelObject levelObject = LevelObject.getLevelObject();
            if (levelObject != null)
            {
                GameContext.GetBootManager().showPreloader(true);
                levelObject.saveCheckPoint(delegate
                {
                    if (!myLoadButton.isButtonEnabled())
                    {
                        myLoadButton.setButtonEnabled(GameContext.userProfile.HasLevelData(levelObject.getLevelNum()));
                    }

                    if (levelObject != null && !((levelObject) is RescueTeamBaseLevel))
                    {
                        GameContext.GetBootManager().hidePreloader();
                    }
                });
            }
        }

        /// <summary>
        /// Loads by replaying the current level number, passed as a string, through the boot
        /// manager.
        /// </summary>
        private static void loadLevel()
        {
            GameContext.GetBootManager().playLevel(LevelObject.getLevelObject().getLevelNum().ToString());
        }
		
        private static void openRestartConfirmationWindow()
        {
            ConfirmationWindowBase confirmationWindow = GameContext.GetBootManager().createConfirmationWindow();
            confirmationWindow.setDescription("%RESTART_LEVEL?%");
            confirmationWindow.setAcceptButtonText("%YES_BTN%");
            confirmationWindow.setCancelButtonText("%NO_BTN%");
            confirmationWindow.setActionDelegate(delegate
            {
                LevelObject levelObject = LevelObject.getLevelObject();
                if (levelObject != null)
                {
                    // Marks the current level as not ready to start before the boot manager
                    // replays it.
                    levelObject.setReadyToStart(false);
                }
				
                GameContext.GetBootManager().replayLevel();
            });
        }

        private static void openHelpWindow()
        {
            GuideForBaseWindowClass.getInstance().showWindow();
        }

        /// <summary>
        /// Opens the level guide only when a level is loaded, since the guide is initialized for
        /// that level's number.
        /// </summary>
        private static void openGuideWindow()
        {
            LevelObject currentLevel = LevelObject.getLevelObject();

            if (currentLevel != null)
            {
                int levelNum = currentLevel.getLevelNum();
                GuideWindowClass.getInstance().initialize(levelNum);
            }
        }
        
        /// <summary>
        /// Closes any other current level window first, then picks the game tab content. A
        /// TimeManagerLevel gets the extra content with the load button enabled by saved data;
        /// anything else gets the base content. Tab 0 is reselected every time, and then the window
        /// registers as SystemModal and pauses the game.
        /// </summary>
        protected override void onShowWindow()
        {
            LevelUIBase.closeCurrentWindow();

            LevelObject levelObject = LevelObject.getLevelObject();
            TimeManagerLevel currentLevel = levelObject as TimeManagerLevel;
            
            if (levelObject != null && currentLevel != null)
            {
                myLoadButton.setButtonEnabled(GameContext.userProfile.HasLevelData(currentLevel.getLevelNum()));
                myGameTabButton.setContainer(myExtraGameContent);
                myExtraGameContent.setActive(true);
                myBaseGameContent.setActive(false);
            }
            else
            {
                myGameTabButton.setContainer(myBaseGameContent);
                myExtraGameContent.setActive(false);
                myBaseGameContent.setActive(true);
            }
            
            tabButtonContainer.selectTabByIndex(0);

            GameContext.windowManager.addWindow(this, WindowType.SystemModal);
            setActive(true);
					
            LevelManager.InLevel = false;
            TimeManager.SetPauseByPauseWindow(true);
            GameContext.eventRouter.fireEvent(new PauseWindowEvent(true));
        }

        /// <summary>
        /// The PauseByPauseWindow check means only a pause set by this window is undone, and only
        /// once. PauseWindowEvent(false) is scheduled through the job processor rather than fired
        /// right away. The hide screen is disabled whether or not the guarded block runs.
        /// </summary>
        protected override void onHideWindow()
        {
            GameContext.GetBootManager().getLevelInfoPopup().hideNow();
            if (TimeManager.PauseByPauseWindow)
            {
                GameContext.windowManager.removeWindow(this);
                setActive(false);
                TimeManager.SetPauseByPauseWindow(false);
                // Tutorial scripts are enabled or disabled to match the player's hint checkbox.
                ManuscriptEngine.enableScriptsForType(SystemStrings.str_tutorial, GameContext.userProfile.GetHintCheckboxState());
                GameContext.jobProcessor.Schedule(0, delegate { GameContext.eventRouter.fireEvent(new PauseWindowEvent(false)); },
                    "FirePauseWindowEventJob");
            }

            WindowManager.disableHideScreen(this);
        }

        /// <summary>
        /// Returns null when the parent or the named button is missing, so callers must allow for
        /// null. The click's button argument is dropped and the parameterless handler is called.
        /// </summary>
        private static ButtonControl initializeButton(BaseObject parent, string buttonName, string buttonText,
            ActionHandler onClick)
        {
            if (parent != null)
            {
                ButtonControl buttonControl = parent.findChildByNameAndTypeDeep<ButtonControl>(buttonName);
                if (buttonControl == null) return null;
                buttonControl.setText("text", buttonText);
                buttonControl.setListener(delegate(ButtonBaseControl btn) { onClick(); });
                return buttonControl;
            }

            return null;
        }

        private static void setTitleText(BaseObject parent, string textObjectName, string newText)
        {
            parent.findChildByNameAndTypeDeep<MeshAnimator>(textObjectName).setText("text", newText);
        }

        private TabButtonContainer tabButtonContainer;
        
        private TabButtonControl myGameTabButton;

        private ButtonControl mySaveButton;
        private ButtonControl myLoadButton;
        
        private BaseObject myBaseGameContent;
        private BaseObject myExtraGameContent;

        /// <summary>
        /// Offsets passed to placeWindowAtLeftSide by setPosition.
        /// </summary>
        private const float XOffset = 0.84f;
        private const float YOffset = -1.2f;
        
    }
}
