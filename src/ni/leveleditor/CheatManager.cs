/*
 * Static hub for the game's debug tooling. It registers debug and cheat shortcuts with the
 * shortcut manager, each with a condition lambda tied to editor mode, and opens the level editor
 * and the window editor. Opening an editor starts an async scene load and finishes its setup in a
 * one-shot SceneLoadedEvent listener, so that listener must be registered before the load begins.
 * It also holds the composite animator editor, whose parts it binds to click selection, and a red
 * status text that hides itself through a scheduled job. The remaining methods change resources,
 * gameplay speed and level completion directly, and all state lives in static fields shared by
 * every caller.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Core;
using Spots;
using Components;
using AnimatorPartsEditor;
using ni.animation;
using ni.animation.mesh;
using ni.core;
using ni.events;
using ni.game.based;
using ni.game.based.text;
using ni.game.logic;
using ni.game.logic.workqueue;
using ni.ui;
using ni.ui.controls;
using ni.ui.shortcuts;
using ni.ui.std;
using ni.utils.calc;
using ni.utils.math;
using ni.utils.str;
using App.Processing;
using UnityEngine;
using App;
using Collections;
using ni.camera;
using ni.tween.ease;
using ni.ui.alignment;
using ni.game.tutorial;
using ni.ui.levelui;
using ni.utils;
using Events;
using ni.utils.debug;

namespace ni.leveleditor
{
    using ni.tween;
    using Entity = Core.Entity;

    /// <summary>
    /// Everything here is static, so the editors, menus and panels below are single instances for
    /// the whole process and are reused or replaced across calls.
    /// </summary>
    public static class CheatManager
    {
        /// <summary>
        /// Set by createLevelEditor from the controller's shared instance; stays null until the
        /// first editor opening, which the key forwarding and _edit check for.
        /// </summary>
        static LevelEditorController myLevelEditor;
        /// <summary>
        /// Created only by createMeshAnimatorEditor (window mode); loadMeshAnimator and
        /// addMeshAnimatorPart dereference it, so one of those creations must come first.
        /// </summary>
        static MeshAnimatorEditor myMeshAnimatorEditor;
        /// <summary>
        /// Both menus are built on the first press of their shortcut and then kept and toggled
        /// rather than rebuilt.
        /// </summary>
        static DebugMenu myCheatPropertiesContextMenu;
        static DebugMenu2 myDebugContextMenu;
        /// <summary>
        /// Built once, on the first WindowAddedEvent after init; later events see it set and do
        /// nothing.
        /// </summary>
        static MainMenuPanel _debugMainPanel;
        static TextObjectTMP myErrorMessage;
        /// <summary>
        /// Id of the pending auto-hide job; 0 means none, which hideErrorText relies on before
        /// cancelling.
        /// </summary>
        static int myShowErrorMessageJob;
        /// <summary>
        /// Ids under which the actions below are registered with the shortcut manager; the
        /// toggle-bot id instead goes into a Shortcut built with KeyCode.T.
        /// </summary>
        private static readonly Str strShortcutCheatAddResources = Str.create("cheat.addResources");
        static readonly Str strShortcutSpotVisibilityToggle = Str.create ("spot.visibility.toggle");
        static readonly Str strShortcutCheatUnlockAllSpots = Str.create("cheat.unlockAllSpots");
        static readonly Str strShortcutCheatLevelCompleted = Str.create("cheat.levelCompleted");
        static readonly Str strShortcutGameplayTimeFaster = Str.create("gameplay.time.faster");
        static readonly Str strShortcutGameplayTimeSlower = Str.create("gameplay.time.slower");
        static readonly Str strShortcutGameplayTimeNormal = Str.create("gameplay.time.normal");
        static readonly Str strShortcutGameplayTimeSlow = Str.create("gameplay.time.slow");
        static readonly Str strShortcutGameplayTimeFast = Str.create("gameplay.time.fast");
        /// <summary>
        /// Last nonzero multiplier seen by the time-step shortcut; starting at 1 means a step taken
        /// from a speed of 0 with no earlier speed runs at normal speed.
        /// </summary>
        static float myLastSpeed = 1;
        static readonly Str strShortcutCheatToggleBot = Str.create("cheat.toggleBot");
        static readonly Str strShortcutEditorOpenLevelEditor = Str.create("editor.openLevelEditor");
        static readonly Str strShortcutEditorOpenWindowEditor = Str.create("editor.openWindowEditor");
        static readonly Str strShortcutCheatOpenCheatWindow = Str.create("cheat.openCheatWindow");
        static readonly Str strShortcutCheatOpenDebugWindow = Str.create("cheat.openDebugWindow");
        static readonly Str strShortcutCheatOpenResourcesBalanceWindow = Str.create("cheat.openResourcesBalanceWindow");
        static readonly Str strShortcutCheatOpenWeatherParametersWindow = Str.create("cheat.openWeatherParametersWindow");
        static readonly Str strShortcutCheatChangeCameraSaturation = Str.create("cheat.changeCameraSaturation");
        static readonly Str strShortcutCheatReturnZoom = Str.create("cheat.returnZoom");
        static readonly Str strShortcutGameplayTimeStep = Str.create("gameplay.time.step");
        static readonly Str strShortcutCheatEmptyResources = Str.create("cheat.emptyResources");
        static readonly Str strShortcutCheatAddGlobalResource = Str.create("cheat.addGlobalResource");
        static readonly Str strShortcutCheatToggleUI = Str.create("cheat.toggleUI");
        static readonly Str strShortcutEditorUpgradeBuildings = Str.create("editor.upgradeBuildings");
        static readonly Str strShortcutGameplayPause = Str.create("gameplay.pause");
        static readonly Str strShortcutReloadAnimators = Str.create("cheat.reloadAnimators");
        /// <summary>
        /// Scene loaded for the window editor in place of a level.
        /// </summary>
        static readonly Str str_emptywindowpath = Str.create("Data/Windows/Empty");
        /// <summary>
        /// A single bot; each activation of its shortcut calls Tick on it once.
        /// </summary>
        static readonly LevelBot myBotPlayer = new LevelBot();

        /// <summary>
        /// Parts are fetched by name and cast with as, so each named part must exist with that
        /// type, or the call on the null result throws.
        /// </summary>
        class HelloMeshAnimator : MeshAnimator
        {
            public override void onObjectCreated()
            {
                base.onObjectCreated();

                ((getPart(Str.create("txt"))) as TextObjectTMP).setText("Hello");
                (getPart(Str.create("btn5")) as ButtonControl).addListener(h => { Debug.LogError("работает"); });
            }
        }

        /// <summary>
        /// Uses the controller's shared instance rather than constructing one, and sets its static
        /// mode flag: true for a level, false for the window editor.
        /// </summary>
        private static void createLevelEditor(bool levelMode)
        {
            myLevelEditor = LevelEditorController.levelEditor;
            LevelEditorController.myLevelMode = levelMode;
        }

        /// <summary>
        /// Replaces any earlier instance; the constructor gets null.
        /// </summary>
        public static void createMeshAnimatorEditor()
        {
            myMeshAnimatorEditor = new MeshAnimatorEditor(null);
        }

        /// <summary>
        /// The composite animator editor loads the animator; a click on a part selects it in the
        /// editor and a drag moves it. With an animator named the window editor edits it (the
        /// palette's objects become its parts, Save writes it), else the window as before.
        /// </summary>
        public static void loadMeshAnimator(Str path)
        {
            // The flag is on only for a non-empty path; _edit passes Str.Empty when no path was
            // given, so an empty composite leaves it off.
            GameContext.setMeshAnimatorEditor(!Str.isNullOrEmpty(path));
            // LoadAnimator fills PartNames, which the loop then reads; with three names, the parts
            // at indexes 1 and 2 get bound.
            myMeshAnimatorEditor.LoadAnimator(path);
            // The first name is the composite itself ("Main").
            for (int i = 1; i < myMeshAnimatorEditor.PartNames.Count; i++)
                bindMeshAnimatorPart(myMeshAnimatorEditor.GetPartEntity(myMeshAnimatorEditor.PartNames[i]));
        }

        /// <summary>
        /// A part of the palette's object is added to the composite under the mouse.
        /// </summary>
        public static Entity addMeshAnimatorPart(Str name)
        {
            // The palette name serves as both the part name and its source, with the normal part
            // type; the part is bound at once so it is clickable like loaded ones.
            Entity part = myMeshAnimatorEditor.AddPart(name, name, PartTypeEnum.normal);
            bindMeshAnimatorPart(part);
            return part;
        }

        private static void bindMeshAnimatorPart(Entity part)
        {
            // With no drag delegate a drag moves the part's own object, whose place the save reads.
            EntityHelpers.BindSpotListeners(part, e => myMeshAnimatorEditor.SelectOnly(part), e => { }, null, null, null, e => { }, e => { });
        }

        public static void clearMeshAnimatorEditor()
        {
            // Dropping the reference makes later load or add calls fail until
            // createMeshAnimatorEditor runs again.
            myMeshAnimatorEditor = null;
        }

        /// <summary>
        /// The window editor, holding the composite animator editor on the animator of that path
        /// (an empty composite when none is given).
        /// </summary>
        public static void editMeshAnimator(Str path = null)
        {
            _edit(path, false);
        }

        /// <summary>
        /// Level mode: the path is loaded as the level itself.
        /// </summary>
        public static void editLevel(Str levelPath)
        {
            _edit(levelPath, true);
        }

        /// <summary>
        /// Order matters: the listener is registered first, state is reset and the editor is
        /// created, and only the last step starts the load that raises SceneLoadedEvent.
        /// </summary>
        private static void _edit(Str path, bool levelMode)
        {
            // Declared before assignment so the lambda can unlisten itself; it is assigned before
            // the load starts, so it is set when the event arrives.
            IListenerHolder holder = null;
            holder = GameContext.eventRouter.registerListener<SceneLoadedEvent>(h =>
            {
                // Removed first so later scene loads do not run the editor setup again.
                holder.unlisten();

                // In window mode the composite animator editor holds the animator of the path.
                if (!levelMode)
                {
                    // Creation must precede loadMeshAnimator, which uses the instance.
                    createMeshAnimatorEditor();
                    loadMeshAnimator(path ?? Str.Empty);
                }
                myLevelEditor.OpenLevelEditor();
                // A freshly loaded scene starts with nothing to save.
                myLevelEditor.MarkDirty(false);
                TutorialManager.removeAllObjects(false);
            });
            
            WindowManager.isDarkenMode = false;
            // The temp level folder is deleted recursively on each opening, so no files from an
            // earlier session remain.
            string levelEditorPath = GameContext.ApplicationSavesPath + "/editor/tempLevel";
            if (Directory.Exists(levelEditorPath))
            {
                Directory.Delete(levelEditorPath,true);
            }
            
            GameContext.GetLogger(null)?.Log("Open Level Editor for level: " + path);
            // clean up previous LevelEditor if exists
            if (myLevelEditor != null)
            {
                // An editor already open is closed before the shared instance is taken again.
                myLevelEditor.CloseLevelEditor();
            }

            createLevelEditor(levelMode);
            // Reset to off here; loadMeshAnimator turns it on later for a non-empty path.
            GameContext.setMeshAnimatorEditor(false);
            // Editor mode is on before the load, so init's LevelLoadedEvent handler skips
            // showAllBounds, and shortcuts whose condition is !EditorMode stop applying.
            GameContext.SetEditorMode(true);

            GameContext.setInitTutorial(true);
#pragma warning disable 618

            // In window mode the empty window scene is loaded instead of a level, and the path is
            // the animator that the composite animator editor opens on it.
            GameContext.levelManager.loadLevelAsync(levelMode ? path : str_emptywindowpath, 0);
#pragma warning restore 618
        }

        /// <summary>The red status line of the editors, made on first use at the screen's bottom.</summary>
        static TextObjectTMP getErrorText()
        {
            // Built on first use; showErrorText and hideErrorText both call this, so the field
            // below is non-null when they touch it.
            if (myErrorMessage == null)
            {
                myErrorMessage = TextObjectTMPClass.build("errorMessage", string.Empty, Str.create("System"));
                // Placed below the centre holder at y -4.5 and pushed to z -50.
                GameContext.windowManager.CenterPlaceHolder.addChild(myErrorMessage, new Vector3(0f, -4.5f, -50f));
            }
            return myErrorMessage;
        }

        /// <summary>
        /// Always shown in red. A hideTime of 0 or less keeps the text up until hideErrorText is
        /// called; otherwise a job hides it after hideTime.
        /// </summary>
        public static void showErrorText(string msg, int hideTime = 4000)
        {
            getErrorText().setActive (true);
            myErrorMessage.setTextAsIs(msg);
            myErrorMessage.setTextColor(Color.red);

            if (hideTime > 0)
                myShowErrorMessageJob = GameContext.jobProcessor.Schedule(hideTime, () => {
                    hideErrorText();
                }, "hide error message");
        }

        /// <summary>
        /// Hides the text and cancels any pending auto-hide, then resets the id to 0 so a second
        /// call does not cancel it again.
        /// </summary>
        public static void hideErrorText()
        {
            getErrorText().setActive (false);

            if (myShowErrorMessageJob > 0)
            {
                GameContext.jobProcessor.Cancel(myShowErrorMessageJob);
                myShowErrorMessageJob = 0;
            }
        }
        
        public static void showAllBounds(bool show)
        {
            // The level object is cast to EELevelObject, so it must be of that type; each list
            // holds one group of game objects.
            foreach (List<Entity> gg in ((EELevelObject)LevelObject.getLevelObject()).getAllGameObjects())
            {
                for (int i = 0; i < gg.Count; i++)
                {
                    EntityTransform transform = gg[i].getComponent<EntityTransform>(EntityTransform.index);
                    // Objects without a transform and decor objects are skipped, so only non-decor
                    // objects change their tech-part visibility.
                    if (transform != null && !transform.IsDecor())
                        EntityUtils.setTechPartVisibility(gg[i], show, true);
                }
            }
        }

        /// <summary>
        /// Registers listeners and shortcuts, so nothing here reacts to input or events before this
        /// runs.
        /// </summary>
        public static void init()
        {
            GameContext.eventRouter.registerListener<LevelLoadedEvent>(aa =>
            {
                // Outside editor mode each loaded level applies the "Show all bounds" debug
                // setting, which defaults to false.
                if (!GameContext.EditorMode)
                    showAllBounds(DebugConfig.getBool("Show all bounds", false));
            });

            // The developer's setting registers every cheat; cheat mode alone, only the external set.
            if (ConfigConstants.DebugMode())
                registerAllCheats();
            else if (ConfigConstants.CheatMode())
                registerExternalCheats();

            GameContext.eventRouter.registerListener<WindowAddedEvent>(
                aa =>
                {
                    // The field is set before addWindow, so a nested WindowAddedEvent raised while
                    // adding the panel would find it already set.
                    if (_debugMainPanel == null)
                    {
                        MainMenuPanel f = MainMenuPanelFactory.Create();
                        _debugMainPanel = f;

                        BaseObject mainWindow = GameContext.windowManager.MainVisibleAppWindow;
                        // Sizing variables are taken from the main visible app window, which the
                        // panel also aligns to below.
                        f.setCalcVars(mainWindow);
                        
                        // Parked in the top layer, so no window (the minimap in that corner)
                        // covers its clicks.
                        WindowManager.park(f);
                        GameContext.windowManager.addWindow(f, WindowType.SystemTopNoModal);
                        f.layout();
                        // Right-top corner to right-top corner with zero offsets.
                        Anchor.AlignRightTop(f.getAlignmentHolder(), mainWindow.getAlignmentHolder(), 0, 0, Anchor.RIGHT_TOP);

                        MinRuler minRuler = new MinRuler();
                        // The ruler follows the main window's right edge, so the delegate reruns
                        // when that edge moves.
                        minRuler.watchRightX(GameContext.windowManager.MainVisibleAppWindow);

                        minRuler.addDelegate(() =>
                        {
                            // The left x becomes the ruler result minus the panel width, keeping
                            // the right edge on that line; a result of 10 and a width of 3 give x
                            // = 7.
                            float w = _debugMainPanel.getAlignmentHolder().getWidthCalcVar().getValue();
                            _debugMainPanel.getAlignmentHolder().setAbsoluteX(minRuler.getResult() - w);
                            _debugMainPanel.applyModifications();
                        });

                        // The ruler is cleared when the panel is destroyed, so it stops moving
                        // that panel.
                        f.addDestroyHandler(() => { minRuler.clear(); });

                        // Run once now for the first placement.
                        minRuler.applyRuler();
                    }
                });
        }

        /// <summary>
        /// The smallest set: adding resources and completing the level.
        /// </summary>
        private static void registerExternalCheats()
        {
            registerShortcutCheatAddResources();
            registerShortcutCheatLevelCompleted();
        }

        /// <summary>
        /// A middle set: resources, the cheat window, spot unlocking, level completion and the time
        /// controls, with no editors and no debug window.
        /// </summary>
        private static void registerLocalizationCheats()
        {
            registerShortcutCheatAddResources();
            registerShortcutCheatAddGlobalResource();
            registerShortcutCheatOpenCheatWindow();
            registerShortcutCheatUnlockAllSpots();
            registerShortcutCheatLevelCompleted();
            registerShortcutGameplayTimeSlow();
            registerShortcutGameplayTimeFast();
            registerShortcutGameplayTimeFaster();
            registerShortcutGameplayTimeSlower();
            registerShortcutGameplayTimeNormal();
        }

        private static void registerAllCheats()
        {
            // The debug config is loaded only on this path, before the shortcuts that read it.
            DebugConfig.load();
            registerShortcutCheatAddResources();
            registerShortcutCheatOpenCheatWindow();
            registerShortcutCheatOpenDebugWindow();
            registerShortcutShowSpots();
            registerShortcutCheatUnlockAllSpots();
            registerShortcutCheatLevelCompleted();
            registerShortcutGameplayTimeSlow();
            registerShortcutGameplayTimeFast();
            registerShortcutGameplayTimeFaster();
            registerShortcutGameplayTimeSlower();
            registerShortcutGameplayTimeNormal();
            registerShortcutGameplayTimeStep();
            registerShortcutCheatOpenResourcesBalanceWindow();
            registerShortcutCheatOpenWeatherParametersWindow();
            registerShortcutCheatChangeCameraSaturation();
            registerShortcutCheatReturnZoom();

            // Key forwarding to the level editor is registered only here, so the editor gets key
            // events only in debug mode.
            registerEditorProcessShortcuts();
            registerShortcutCheatToggleUI();
            registerShortcutCheatAddGlobalResource();
            registerShortcutCheatEmptyResources();
            registerShortcutGameplayPause();
            registerShortcutEditorUpgradeBuildings();
            registerShortcutWindowEditor();
            registerShortcutLevelEditor();
            registerShortcutToggleBot();
            registerShortcutReloadAnimators();
        }

        private static void registerShortcutShowSpots()
        {
            // Passes a condition that is true only outside editor mode; the same pattern recurs in
            // most registrations below.
            GameContext.shortcutManager.registerShortcutAction(strShortcutSpotVisibilityToggle, () =>
            {
                SpotManager.showSpots(!SpotManager.isSpotsVisible());
            }, () => !GameContext.EditorMode, false);
        }

        private static void registerShortcutToggleBot()
        {
            GameContext.shortcutManager.addShortcut(
                new Shortcut(
                    KeyCode.T, strShortcutCheatToggleBot, true, false, false, () =>
                    {
                        myBotPlayer.Tick();
                    }, () => !GameContext.EditorMode, false
                )
            );
        }

        public static void openEditor(string levelNum, bool checkLevelObject = true)
        {
            // Maps the level number to a file path with the boot manager, then calls the overload
            // below.
            openEditor(BaseBootManager.getFilePathForLevel(levelNum), checkLevelObject);
        }

        static void openEditor(Str levelNum, bool checkLevelObject = true)
        {
            // Darken mode, the tutorial fog and the tutorial pause are cleared first, so the
            // editor does not open under them.
            if (WindowManager.isDarkenMode == true)
            {
                WindowManager.setDarkenAllObject(false);
                TutorialManager.closeFogScreen();
                TimeManager.SetPauseByTutorial(false);
            }
            
            GameContext.GetLogger(null)?.Log("Open Level Editor");
            LevelEditorController.ClearUndoHistory();
            GameContext.GetBootManager().showDebugStats(false);

            LevelObject levelObject = LevelObject.getLevelObject();
            // When checkLevelObject is set and no level object exists, it returns here, after the
            // clearing steps above have already run.
            if (checkLevelObject && levelObject == null)
                return;

            // editLevel runs in a job scheduled with a delay of 500 rather than inside this call.
            GameContext.jobProcessor.Schedule(500, () =>
            {
                editLevel(levelNum);
            }, "edit level");
        }
        
        static void registerShortcutLevelEditor()
        {
            GameContext.shortcutManager.registerShortcutAction(strShortcutEditorOpenLevelEditor, () =>
            {
                // The editor reopens on the path the level manager reports as the previous state.
                openEditor(GameContext.levelManager.getPreviousStatePath());
            }, () => !GameContext.EditorMode, false);
        }

        static void registerShortcutReloadAnimators()
        {
            GameContext.shortcutManager.registerShortcutAction(strShortcutReloadAnimators, () =>
            {
                GameContext.GetLogger(null)?.Log("Reloading Animators");
                // The registry is reloaded before the object data, and the condition is always
                // true, so this works in any mode.
                AnimatorRegistry.loadRegistry();
                AnimatorRegistry.loadObjectsData();
            }, () => true, false);
        }

        static void registerShortcutWindowEditor()
        {
            GameContext.shortcutManager.registerShortcutAction(strShortcutEditorOpenWindowEditor, () =>
            {
                GameContext.GetLogger(null)?.Log("Open Window Editor");
                GameContext.GetBootManager().showDebugStats(false);
                GameContext.jobProcessor.Schedule(500, () =>
                {
                    // Called without a path, so the window editor opens on an empty composite.
                    editMeshAnimator();
                }, "edit window");
            }, () => !GameContext.EditorMode, false);
        }

        static void registerShortcutEditorUpgradeBuildings()
        {
            GameContext.shortcutManager.registerShortcutAction(strShortcutEditorUpgradeBuildings, () =>
            {
                GameContext.GetLogger(null)?.Log("Upgrade Buildings");
                EELevelObject levelObject = LevelObject.getLevelObject() as EELevelObject;
                // Saving is blocked only after a successful upgrade; a level object of another
                // type or a false result leaves the flag unchanged.
                if (levelObject != null && levelObject.upgradeAllBuildings())
                {
                    LevelEditorController levelEditor = getLevelEditor();
                    if (levelEditor != null)
                    {
                        levelEditor.myIsSaveLevelAllowed = false;
                        // на эдиторские изменения сейв не нужен , но чтобы нельзя было вернуться в редактор 
                        // после этих изменений
                    }
                }
            }, () => GameContext.EditorMode, false);
        }

        static void registerShortcutGameplayPause()
        {
            GameContext.shortcutManager.registerShortcutAction(
                strShortcutGameplayPause, () =>
                {
                    // The log shows !IsPaused, the overall state before the toggle negated, while
                    // the call flips only the cheat manager's own pause flag.
                    GameContext.GetLogger(null)?.Log("gameplay pause: " + !TimeManager.IsPaused);
                    TimeManager.SetPauseByCheatManager(!TimeManager.PauseByCheatManager);
                }, () => !GameContext.EditorMode, false);
        }

        static void registerShortcutCheatEmptyResources()
        {
            GameContext.shortcutManager.registerShortcutAction(strShortcutCheatEmptyResources, () =>
            {
                cheatEmptyResources();
            }, () => !GameContext.EditorMode, false);
        }

        static void registerShortcutCheatAddGlobalResource()
        {
            GameContext.shortcutManager.registerShortcutAction(strShortcutCheatAddGlobalResource, () =>
            {
                // Pause flags are logged before the resource is added.
                TimeManager.LogPauseFlags();
                GameContext.GetBootManager().addGlobalResource();
            }, () => !GameContext.EditorMode, false);
        }

        static void registerShortcutCheatToggleUI()
        {
            GameContext.shortcutManager.registerShortcutAction(strShortcutCheatToggleUI, () =>
            {
                cheatToggleUI();
            }, () => !GameContext.EditorMode, false);
        }

        static void registerShortcutCheatOpenCheatWindow()
        {
            GameContext.shortcutManager.registerShortcutAction(strShortcutCheatOpenCheatWindow, () =>
            {
                // Built once: parked, laid out and hidden, so the first press goes through the
                // show branch below.
                if (myCheatPropertiesContextMenu == null)
                {
                    myCheatPropertiesContextMenu = BaseObject.createObject<DebugMenu>();
                    WindowManager.park(myCheatPropertiesContextMenu);
                    myCheatPropertiesContextMenu.layout();
                    myCheatPropertiesContextMenu.setActive(false);
                }

                // Each press toggles: a hidden menu is shown, added as a top non-modal window and
                // moved under the mouse, while a visible one is only hidden.
                if (!myCheatPropertiesContextMenu.isActiveDeeply())
                {
                    myCheatPropertiesContextMenu.setActive(true);
                    GameContext.windowManager.addWindow(myCheatPropertiesContextMenu, WindowType.SystemTopNoModal);
                    myCheatPropertiesContextMenu.setPositionUnderMouse();
                }
                else
                    myCheatPropertiesContextMenu.setActive(false);
            }, () => !GameContext.EditorMode, false);
        }

        static void registerShortcutCheatOpenDebugWindow()
        {
            GameContext.shortcutManager.registerShortcutAction(strShortcutCheatOpenDebugWindow, () =>
            {
                // Same lazy build and show or hide toggle as the cheat window.
                if (myDebugContextMenu == null)
                {
                    myDebugContextMenu = BaseObject.createObject<DebugMenu2>();
                    WindowManager.park(myDebugContextMenu);
                    myDebugContextMenu.layout();
                    myDebugContextMenu.setActive(false);
                }

                if (!myDebugContextMenu.isActiveDeeply())
                {
                    myDebugContextMenu.setActive(true);
                    GameContext.windowManager.addWindow(myDebugContextMenu, WindowType.SystemTopNoModal);
                    myDebugContextMenu.setPositionUnderMouse();
                }
                else
                    myDebugContextMenu.setActive(false);
            }, () => !GameContext.EditorMode, false);
        }

        static void registerShortcutCheatOpenResourcesBalanceWindow()
        {
            GameContext.shortcutManager.registerShortcutAction(strShortcutCheatOpenResourcesBalanceWindow, () =>
            {                
                // Each press destroys any open panel and builds a new one.
                cheatLevelResourceBalance();
            }, () => !GameContext.EditorMode, false);
        }

        static void registerShortcutCheatOpenWeatherParametersWindow()
        {
            GameContext.shortcutManager.registerShortcutAction(strShortcutCheatOpenWeatherParametersWindow, () =>
            {                
                cheatWeatherParams();
            }, () => !GameContext.EditorMode, false);
        }

        static void registerShortcutCheatChangeCameraSaturation()
        {
            GameContext.shortcutManager.registerShortcutAction(strShortcutCheatChangeCameraSaturation, () =>
            {
                // The saturation goes up by 0.1 per press and wraps to 0 once above 0.4; 0.38
                // becomes 0.48, which is over 0.4, so it becomes 0.
                float desat = CameraUtils.getMainCameraSaturation();

                desat = desat + 0.1f;
                if (desat > 0.4f)
                    desat = 0;

                CameraUtils.setMainCameraSaturation(desat);
            }, () => !GameContext.EditorMode, false);
        }

        static void registerShortcutCheatReturnZoom()
        {
            GameContext.shortcutManager.registerShortcutAction(strShortcutCheatReturnZoom, () =>
            {
                // Available only in editor mode; 5.4 is also the value of halfScreenHeight.
                CameraUtils.adjustBetween_21x9_And_4x3(GameContext.MainCamera, 5.4f);
            }, () => GameContext.EditorMode, false);
        }

        const float halfScreenHeight = 5.4f;

        static void logGameplaySpeed()
        {
            // Logged at player level, in blue.
            GameContext.GetLogger(LogLevel.player)?.Log("blue", "gameplay speed: " + TimeManager.GetGameplayMultiplier());
        }

        static void registerShortcutGameplayTimeSlow()
        {
            GameContext.shortcutManager.registerShortcutAction
                (
                    strShortcutGameplayTimeSlow, () =>
                    {
                      // The tween always starts at 1 whatever the current speed, and over 1.5 it
                      // eases in down to 0, leaving gameplay stopped.
                      TweenEngine.addTween(new Tween(1.5f, 1, 0, EaseQuadratic.easeIn, h => { TimeManager.SetGameplayMultiplier(h); }, false));
                    }, () => !GameContext.EditorMode, false
                );
        }

        static void registerShortcutGameplayTimeFast()
        {
            GameContext.shortcutManager.registerShortcutAction
                (
                    strShortcutGameplayTimeFast, () =>
                    {
                        // The reverse of the slow tween: from 0 up to 1 over 1.5, eased out.
                        TweenEngine.addTween(new Tween(1.5f, 0, 1, EaseQuadratic.easeOut,
                            h => { TimeManager.SetGameplayMultiplier(h); }, false));
                    }, () => !GameContext.EditorMode, false
                );
        }

        static void registerShortcutGameplayTimeFaster()
        {
            GameContext.shortcutManager.registerShortcutAction
                (
                    strShortcutGameplayTimeFaster, () =>
                    {
                        float speed = TimeManager.GetGameplayMultiplier();

                        // Steps of 0.05 at or below 1 and 0.5 above: 1.0 becomes 1.05, then 1.55,
                        // then 2.05.
                        if (speed <= 1) TimeManager.SetGameplayMultiplier(speed + 0.05f);
                        else TimeManager.SetGameplayMultiplier(speed + 0.5f);
                        logGameplaySpeed();
                    }, () => !GameContext.EditorMode, false
                );
        }

        static void registerShortcutGameplayTimeSlower()
        {
            GameContext.shortcutManager.registerShortcutAction
                (
                    strShortcutGameplayTimeSlower, () =>
                    {
                        float speed = TimeManager.GetGameplayMultiplier();

                       // Mirrors the faster shortcut, but the step chosen by the current speed
                       // means it does not retrace exactly: 1.55 goes to 1.05, then to 0.55, then
                       // to 0.5.
                       if (speed <= 1)
                           TimeManager.SetGameplayMultiplier(speed - 0.05f);
                       else
                           TimeManager.SetGameplayMultiplier(speed - 0.5f);

                       speed = TimeManager.GetGameplayMultiplier();
                       // Clamped at 0, so 0.03 goes to -0.02 and is then set to 0.
                       if (speed < 0)
                           TimeManager.SetGameplayMultiplier(0);
                       logGameplaySpeed();
                    }, () => !GameContext.EditorMode, false
                );
        }

        static void registerShortcutGameplayTimeNormal()
        {
            GameContext.shortcutManager.registerShortcutAction
                (
                    strShortcutGameplayTimeNormal, () =>
                    {
                        TimeManager.SetGameplayMultiplier(1);
                        logGameplaySpeed();
                    }, () => !GameContext.EditorMode, false
                );
        }

        static void registerShortcutGameplayTimeStep()
        {
            GameContext.shortcutManager.registerShortcutAction
                (
                    strShortcutGameplayTimeStep, () =>
                    {
                        float speed = TimeManager.GetGameplayMultiplier();
                        // The zero test checks the speed against zero through NIMathUtils, so a
                        // paused game keeps the remembered speed.
                        if (!NIMathUtils.zero(speed))
                            myLastSpeed = speed;

                        TimeManager.SetGameplayMultiplier(myLastSpeed);
                        logGameplaySpeed();
                        // The zero-delay job stops gameplay again, so it runs at the remembered
                        // speed only until that job executes.
                        GameContext.jobProcessor.Schedule(0, () =>
                        {
                            TimeManager.SetGameplayMultiplier(0);
                        }, "gameplay step");
                    }, () => !GameContext.EditorMode, false
                );
        }

        static void registerShortcutCheatUnlockAllSpots()
        {
            GameContext.shortcutManager.registerShortcutAction
                (
                    strShortcutCheatUnlockAllSpots, () =>
                    {
                        // Unblocking is queued as an async job on the path finder instead of
                        // running inside the key handler.
                        GameContext.pathFinder.queueAsyncJob(SpotManager.unblockAllSpots);
                    }, () => !GameContext.EditorMode, false
                );
        }

        static void registerShortcutCheatLevelCompleted()
        {
            GameContext.shortcutManager.registerShortcutAction
                (
                    strShortcutCheatLevelCompleted, () =>
                    {
                        cheatLevelCompleted();
                    }, () => !GameContext.EditorMode, false
                );
        }

        static void registerShortcutCheatAddResources()
        {
            GameContext.shortcutManager.registerShortcutAction(strShortcutCheatAddResources, () =>
            {
                cheatAddResources();
            }, () => !GameContext.EditorMode, false);
        }

        static void registerEditorProcessShortcuts()
        {
            GameContext.eventRouter.registerListener<KeyDownEvent>(
                aa =>
                {
                    // Keys reach the editor only in editor mode and once it exists; otherwise they
                    // are ignored here.
                    if (GameContext.EditorMode && myLevelEditor != null)
                        myLevelEditor.HandleKeyDownShortcuts(aa);
                });
        }

        public static LevelEditorController getLevelEditor()
        {
            // Null until an editor has been opened.
            return myLevelEditor;
        }

        public static MeshAnimatorEditor getMeshAnimatorEditor()
        {
            return myMeshAnimatorEditor;
        }
        
        static ResourcesBalancePanel myResourcesBalancePanel;
        public static void cheatLevelResourceBalance()
        {
            // The canvas is fetched or created first, so the new panel always has a parent.
            GameObject canvas = UIHelper.getOrCreateCanvas();
            
            if (myResourcesBalancePanel != null)
            {
                try
                {
                    // An exception from destroying the previous panel is caught and ignored, so a
                    // new panel is still made.
                    BaseObject.staticDestroy(myResourcesBalancePanel.gameObject, 0);
                }
                catch (Exception)
                {
                }
                    
            }

            myResourcesBalancePanel = ResourcesBalancePanel.create();
            myResourcesBalancePanel.setAlignment(AlignmentStd.TopLeft);
            
            // The panel's GameObject is moved under the canvas with the flag set to false.
            PositionUtils.moveToParent(canvas, myResourcesBalancePanel.gameObject, false);
        }

        static WeatherParamsPanel myWeatherParamsPanel;
        /// <summary>
        /// Same replace-and-rebuild flow as the resource balance panel, for the weather parameters.
        /// </summary>
        public static void cheatWeatherParams()
        {
            GameObject canvas = UIHelper.getOrCreateCanvas();

            if (myWeatherParamsPanel != null)
            {
                try
                {
                    BaseObject.staticDestroy(myWeatherParamsPanel.gameObject, 0);
                }
                catch (Exception)
                {
                }

            }

            myWeatherParamsPanel = WeatherParamsPanel.create();
            myWeatherParamsPanel.setAlignment(AlignmentStd.TopLeft);

            PositionUtils.moveToParent(canvas, myWeatherParamsPanel.gameObject, false);
        }

        public static void cheatAddResources()
        {
            // Does nothing outside a level.
            if (LevelManager.InLevel)
            {
                bool incMore = true;
                foreach (CalcVar v in GameContext.logicManager.getVariables(SystemStrings.str_resource))
                {
                    // incMore stays true only if every resource was at least 1000 before this
                    // press's increment; with an empty variable list it also stays true.
                    if (v.getValue() < 1000)
                        incMore = false;

                    // Each resource gains 1000: 1200 and 800 become 2200 and 1800 with no workers,
                    // and the next press, with both at 1000 or more, also adds workers.
                    v.inc(1000);
                }

                if (incMore)
                {
                    // Twenty workers are added at the main base, and the event carries the new
                    // count read back from the base.
                    UnitWorkQueue.createWorkersInMainBase(SystemStrings.str_worker, 20);
                    GameContext.eventRouter.fireEvent(
                        new WorkersAmountAtBaseChangedEvent(SystemStrings.str_worker,
                            UnitWorkComponent.CountWorkersAtBase(SystemStrings.str_worker)));
                }
            }
        }

        public static void cheatCompleteNextLevel()
        {
            // The first level not yet passed is written as the last played level, and its level
            // info is written with 0.
            int last = LogicHelper.getFirstNotPassedLevel();

            Debug.LogError("level completed: " + last);

            GameContext.userProfile.SetInt("_LAST_PLAYED_LEVEL", last);
            LogicHelper.writeLevelInfoToProfile(last, 0);
        }

        /// <summary>
        /// Inside a level, every resource variable is set to 0.
        /// </summary>
        public static void cheatEmptyResources()
        {
            if (LevelManager.InLevel)
            {
                foreach (CalcVar v in GameContext.logicManager.getVariables(SystemStrings.str_resource))
                {
                    v.setValue(0);
                }
            }
        }

        private static void cheatToggleUI()
        {
            LevelUIBase baseLevelMainUIWindow =
                GameContext.GetBootManager().getBaseLevelMainUIWindow();
            // Does nothing when there is no main level UI window.
            if (baseLevelMainUIWindow != null) baseLevelMainUIWindow.toggleShowUI();
        }

        public static void cheatLevelCompleted()
        {
            // Calls isCompleted on the level object directly, so a level object must exist; the
            // trigger event fires only if the level is not already completed.
            if (!LevelObject.getLevelObject().isCompleted())
                GameContext.eventRouter.fireEvent(
                    new TriggerCompletedEvent(SystemStrings.str_levelCompleted, null));
        }

        /// <summary>
        /// Resource information is rebuilt before the shop data is reloaded.
        /// </summary>
        public static void updateGameData()
        {
            GameContext.GetBootManager().prepareGameResourcesInformation();
            ShopManager.loadShopData();
        }
        
    }
}
