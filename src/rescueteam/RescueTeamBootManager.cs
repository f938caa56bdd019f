/*
 * Configures the rescue-team game on top of BaseBootManager by supplying game strings, the data
 * model, level types, factories for features, actions and indicators, and the game's windows.
 * onStartEndProcess queues loading jobs that load cursors, park the main UI, wire the game-logic
 * listeners, set the quality level, and register unit thresholds and base-to-unit links, moving
 * the loading bar to 0.65, 0.75 and 0.85. The level-completed trigger runs a fixed sequence: fog
 * screen, looping fireworks, profile writes, one-time worker-limit grants from a static per-level
 * table, then a delayed win popup. Static tables give per-role speed and work-time providers, and
 * event listeners mark numbered achievements complete from level, task, hire and craft events.
 */
using System;
using System.Collections.Generic;
using App;
using Collections;
using Components;
using Core;
using Events;
using Spots;
using ni.ai;
using ni.animation;
using ni.animation.mesh;
using ni.camera;
using ni.core;
using ni.events;
using ni.game.achievements;
using ni.game.based;
using ni.game.briefings;
using ni.game.gameresources.events;
using ni.game.logic;
using ni.game.logic.actions;
using ni.game.logic.craft;
using ni.game.logic.features;
using ni.game.logic.Indicators;
using ni.game.logic.workqueue;
using ni.game.tutorial;
using ni.game.units;
using ni.manuscript;
using ni.tween;
using ni.ui;
using ni.ui.levelui;
using ni.ui.window.tasks;
using ni.ui.windows;
using ni.ui.windows.notification;
using ni.utils;
using ni.utils.calc;
using ni.utils.debug;
using ni.utils.material;
using ni.utils.mesh;
using ni.utils.str;
using rescueteam.ai;
using rescueteam.events;
using rescueteam.logic;
using rescueteam.logic.actions;
using rescueteam.logic.features;
using rescueteam.logic.indicators;
using rescueteam.ui;
using rescueteam.ui.achieveWindow;
using rescueteam.ui.extra;
using UnityEngine;
using Entity = Core.Entity;

namespace rescueteam
{
    /// <summary>
    /// Static fields (the rocket, its particle system, the border holder and the lookup tables) are
    /// shared across instances. Windows are held per instance and stay null until parkMainUI fills
    /// them.
    /// </summary>
    public class RescueTeamBootManager : BaseBootManager
    {
        /// <summary>
        /// Returns the same name that registerAdditionalFabrics binds to ProductionOnAreaFeature,
        /// so a feature requested by this name is built as that class.
        /// </summary>
        public override Str productionFeatureName
        {
            get { return SystemStrings.str_productionOnAreaFeature; }
        }

        public override Str particleTexture
        {
            get { return RescueTeamStrings.str_particlestar; }
        }

        /// <summary>
        /// Read from GameConfig on every access rather than cached, so a changed config value
        /// applies the next time it is read.
        /// </summary>
        public override int maxWorkerIconsToShow
        {
            get { return GameConfig.MaxWorkerIconsToShow(); }
        }

        public override int maxInventoryButtonsCount
        {
            get { return GameConfig.MaxInventoryButtonsCount(); }
        }

        public override Str str_baseName
        {
            get { return RescueTeamStrings.str_mainbase; }
        }


        protected override void onProcessDataModel(DataModel model)
        {
        }

        protected override DataModel createDataModel()
        {
            return new RescueTeamGameDataModel();
        }

        /// <summary>
        /// Binds string names to factory delegates and shared action objects. Data that names one
        /// of these strings gets the matching rescue-team class. Each feature delegate passes its
        /// name, value and key chain straight to the constructor.
        /// </summary>
        protected override void registerAdditionalFabrics()
        {
            FeatureFabric.registerFeatureFabric(SystemStrings.str_workCompleted,
                delegate(Str aName, int namedValue, FeatureBindKeyChain chain)
                {
                    return new WorkCompletedFeature(aName, namedValue, chain);
                });

            FeatureFabric.registerFeatureFabric(SystemStrings.str_productionOnAreaFeature,
                delegate(Str aName, int namedValue, FeatureBindKeyChain chain)
                {
                    return new ProductionOnAreaFeature(aName, namedValue, chain);
                });

            // The name is built inline with Str.create, unlike the two feature names above, which
            // come from SystemStrings.
            FeatureFabric.registerFeatureFabric(Str.create("transportLauncher"),
                delegate(Str aName, int namedValue, FeatureBindKeyChain chain)
                {
                    return new TransportLauncherFeature(aName, namedValue, chain);
                });

            // Each action name maps to one instance created here, so every use of that name goes
            // to the same object.
            ActionFabric.registerAction(Str.create("setSelectorByName"), new SetSelectorByObjName());
            ActionFabric.registerAction(Str.create("createIconsCarousel"), new CreateIconsCarouselAction());
            ActionFabric.registerAction(Str.create("createFaithInGodsEffect"), new CreateFaithInGodsEffectAction());
            ActionFabric.registerAction(Str.create("harvestEffect"), new HarvestEffectAction());
            ActionFabric.registerAction(Str.create("openFailedMenu"), new OpenFailedMenuAction());
            ActionFabric.registerAction(Str.create("createHelicopter"), new CreateHelicopterAction());
            ActionFabric.registerAction(Str.create("addProductionArea"), new AddProductionAreaAction());
            ActionFabric.registerAction(Str.create("meteorImpactAction"), new MeteorImpactAction());
            // One action class serves both names. The constructor flag picks the mode: true for
            // showProductionArea, false for hideProductionArea.
            ActionFabric.registerAction(Str.create("showProductionArea"), new ShowProductionAreaAction(true));
            ActionFabric.registerAction(Str.create("hideProductionArea"), new ShowProductionAreaAction(false));
            ActionFabric.registerAction(Str.create("requestBirdAction"), new RequestBirdAction());
            ActionFabric.registerAction(Str.create("helicopterArrivedAction"), new HelicopterArrivedAction());

            // The indicator delegate uses only the entity, the feature and the dot string. The
            // indicator name and worker role it receives are not passed on.
            IndicatorFabric.addIndicator(RescueTeamStrings.str_electricindicator,
                delegate(Entity entity, FeatureBase featureBase, Str indicatorName, Str indicatorDot, Str workerRole)
                {
                    return new ElectricityIndicator(entity, featureBase, indicatorDot);
                });
        }

        /// <summary>
        /// Applies the configured vSync count to Unity's QualitySettings and then sets the target
        /// frame rate depending on whether vSync is off.
        /// </summary>
        protected override void onStartBeginProcess()
        {
            QualitySettings.vSyncCount = ConfigConstants.VSyncCount();
            if (ConfigConstants.VSyncCount() == 0)
            {
                Application.targetFrameRate = ConfigConstants.LogLevel();
            }
            else
            {
                // With vSync on, -1 leaves Unity's targetFrameRate at its platform default, and
                // vSync paces the frames.
                Application.targetFrameRate = -1;
            }
            // Game AI setup runs here at the start of boot, ahead of the loading jobs queued in
            // onStartEndProcess.
            RescueTeamAI.initAI();
        }

        public override Type getTutorialWindowClass()
        {
            return typeof(RescueTeamTutorialWindow);
        }

        /// <summary>
        /// Returns the shared instance. parkMainUI calls this early so the window exists before any
        /// tutorial needs it.
        /// </summary>
        public override BaseTutorialWindow createTutorialWindow()
        {
            return BaseTutorialWindowClass<RescueTeamTutorialWindow>.getInstance();
        }


        protected override Type getLevelType()
        {
            return typeof(RescueTeamLevel);
        }


        /// <summary>
        /// Queues five loading jobs in order. Later jobs depend on earlier ones: initGameLogic
        /// registers a level-completed handler that uses the rocket and the win popup created by
        /// parkMainUI. The two setLevelObjectType calls at the end sit outside the jobs and run
        /// directly in this method.
        /// </summary>
        protected override void onStartEndProcess()
        {
            addLoadingJob(delegate()
            {
                // Cursor textures are read from the URL list in CursorSettings before any UI is
                // parked.
                GameContext.cursorManager.readCursorTextures(CursorSettings.GetCursorUrls());
            });
            addLoadingJob(delegate()
            {
                // Must run before a level can complete, because startFireworks and the win
                // callback use myRocket, myRocketParticleSystem and myLevelWinPopup, which are
                // assigned only here.
                parkMainUI();
                setLoadingPercent(0.65f);
            });
            addLoadingJob(delegate()
            {
                initGameLogic();
                setLoadingPercent(0.75f);
            });
            // Passed as a method group. Unlike the neighbouring jobs, it does not move the loading
            // bar.
            addLoadingJob(initGUI);
            addLoadingJob(delegate()
            {
                // Calls started() first, then fills SpotManager with unit thresholds and
                // base-to-unit links before the loading bar reaches 0.85.
                started();

#region Registration of unit thresholds
                // Each unit role name gets one threshold registration. The names must match the
                // role strings used elsewhere, character for character, including the spelling
                // "buldozer".
                SpotManager.registerUnitThreshold(Str.create("worker"));
                SpotManager.registerUnitThreshold(Str.create("doglifeguard"));
                SpotManager.registerUnitThreshold(Str.create("veterinarian"));
                SpotManager.registerUnitThreshold(Str.create("patrol"));
                SpotManager.registerUnitThreshold(Str.create("sapper"));
                SpotManager.registerUnitThreshold(Str.create("ranger"));
                SpotManager.registerUnitThreshold(Str.create("policecar"));
                SpotManager.registerUnitThreshold(Str.create("fireman"));
                SpotManager.registerUnitThreshold(Str.create("firehotshot"));
                SpotManager.registerUnitThreshold(Str.create("firemantrainee"));
                SpotManager.registerUnitThreshold(Str.create("firemachine"));
                SpotManager.registerUnitThreshold(Str.create("cranemachine"));
                SpotManager.registerUnitThreshold(Str.create("buldozer"));
                SpotManager.registerUnitThreshold(Str.create("therapist"));
                SpotManager.registerUnitThreshold(Str.create("mediccar"));
                SpotManager.registerUnitThreshold(Str.create("virologist"));
                SpotManager.registerUnitThreshold(Str.create("heli"));
                SpotManager.registerUnitThreshold(Str.create("diver"));
                SpotManager.registerUnitThreshold(Str.create("boat"));
#endregion

#region Registration of base -> unit relations
                // One base name can link to several units, for example policedepartment to patrol,
                // sapper, ranger and policecar. Two base names, base and mainbaseplace, both link
                // to worker.
                SpotManager.registerUnitBaseName(Str.create("base"), Str.create("worker"));
                SpotManager.registerUnitBaseName(Str.create("mainbaseplace"), Str.create("worker")); 
                SpotManager.registerUnitBaseName(Str.create("medicbase"), Str.create("therapist"));
                SpotManager.registerUnitBaseName(Str.create("medicbase"), Str.create("resuscitator"));
                SpotManager.registerUnitBaseName(Str.create("medicbase"), Str.create("mediccar"));
                SpotManager.registerUnitBaseName(Str.create("medicbase"), Str.create("virologist"));
                SpotManager.registerUnitBaseName(Str.create("veterinarianbase"), Str.create("doglifeguard"));
                SpotManager.registerUnitBaseName(Str.create("veterinarianbase"), Str.create("veterinarian"));
                SpotManager.registerUnitBaseName(Str.create("firedepartment"), Str.create("firemantrainee"));
                SpotManager.registerUnitBaseName(Str.create("firedepartment"), Str.create("firemachine"));
                SpotManager.registerUnitBaseName(Str.create("firedepartment"), Str.create("firehotshot"));
                SpotManager.registerUnitBaseName(Str.create("firedepartment"), Str.create("fireman"));
                SpotManager.registerUnitBaseName(Str.create("policedepartment"), Str.create("patrol"));
                SpotManager.registerUnitBaseName(Str.create("policedepartment"), Str.create("sapper"));
                SpotManager.registerUnitBaseName(Str.create("policedepartment"), Str.create("ranger"));
                SpotManager.registerUnitBaseName(Str.create("policedepartment"), Str.create("policecar"));
                SpotManager.registerUnitBaseName(Str.create("garagecrane"), Str.create("cranemachine"));
                SpotManager.registerUnitBaseName(Str.create("garagebulldozer"), Str.create("buldozer"));
                SpotManager.registerUnitBaseName(Str.create("boatstation"), Str.create("diver"));
                SpotManager.registerUnitBaseName(Str.create("boatstation"), Str.create("boat"));
#endregion

                setLoadingPercent(0.85f);
            });

            // Makes RescueTeamLevel the default level object type. The next call overrides that
            // for the one base-level path.
            GameContext.levelManager.setLevelObjectType(typeof(RescueTeamLevel));

            GameContext.levelManager.setLevelObjectType(str_BaseLevelPath, typeof(RescueTeamBaseLevel));
        }

        /// <summary>
        /// The one path is used both for the type mapping in onStartEndProcess and for
        /// openBaseLevel, so the two always refer to the same level.
        /// </summary>
        protected static readonly Str str_BaseLevelPath = Str.create("Data/Levels/level071");

        public static void openBaseLevel()
        {
            // Because it uses the same path that was mapped to RescueTeamBaseLevel, the loaded
            // level comes up as that type, which the achievement listeners check for.
            GameContext.levelManager.loadLevelAsync(str_BaseLevelPath, 0, true, false);
        }

        public void initGUI()
        {
            // Sets Unity's quality level to index 0. The second argument asks Unity to apply
            // expensive changes as well.
            QualitySettings.SetQualityLevel(0, true);
        }

        /// <summary>
        /// Assigned in parkMainUI. isCanOpenPauseMenu returns false while it is still null.
        /// </summary>
        private RescueTeamPauseWindow myPauseWindow;
        /// <summary>
        /// Assigned only when ConfigConstants.CollectorsEdition() is true, in parkMainUI.
        /// openExtraBoxWindow uses it without a null check.
        /// </summary>
        private ExtraWindow myExtraWindow;
        /// <summary>
        /// Static, so setOuterBordersVisible can reach it. It stays null until createOuterBorders
        /// runs, and setOuterBordersVisible checks for that.
        /// </summary>
        private static BaseObject myScreenBordersHolder;
        public LevelWinPopup myLevelWinPopup;

        public LevelMenuPopup myLevelMenuPopup;

        /// <summary>
        /// Title keys for the loading screen. showPreloader chooses one of them from its
        /// isSavingText flag.
        /// </summary>
        private static readonly Str str_loading = Str.create("%loading%");
        private static readonly Str str_saving = Str.create("%saving%");

        /// <summary>
        /// Created on the first showPreloader call. setLoadingPercent and hidePreloader dereference
        /// it, so showPreloader must run before either of them.
        /// </summary>
        private RescueTeamLoadingScreen myLoadingScreen;

        /// <summary>
        /// Static rocket prefab and its particle system, built once in parkMainUI and reused by
        /// startFireworks and stopAndHideFireworks for every completed level.
        /// </summary>
        private static PrefabObject myRocket;
        private static ParticleSystem myRocketParticleSystem;

        /// <summary>
        /// The base-level UI is built once in parkMainUI. The level UI is built lazily in
        /// getLevelMainUIWindow and rebuilt after it dies.
        /// </summary>
        private LevelUIBase myBaseLevelMainUIWindow;
        private LevelUIBase myLevelMainUIWindow;

        /// <summary>
        /// On the first call, builds the loading screen, leaves it inactive and parks it at z -1.
        /// Every call then sets the title (saving or loading text) and shows the screen at once.
        /// </summary>
        public override void showPreloader(bool isSavingText = false)
        {
            isPreloaderShowingNow = true;
            if (myLoadingScreen == null)
            {
                myLoadingScreen = RescueTeamLoadingScreenClass.getInstance();
                myLoadingScreen.setActive(false);
                WindowManager.park(myLoadingScreen, new Vector3(0, 0, -1f));
            }
            if (isSavingText)
            {
                myLoadingScreen.setTitleText(str_saving);
            }
            else
            {
                myLoadingScreen.setTitleText(str_loading);
            }
            if (isPreloaderShowingNow)
            {
                myLoadingScreen.showNow();
            }
        }

        /// <summary>
        /// Hides the screen and clears the showing flag. Outside editor mode it also starts a 0.5
        /// unshading tween through the level manager.
        /// </summary>
        public override void hidePreloader()
        {
            myLoadingScreen.hideNow();
            isPreloaderShowingNow = false;

            if (!GameContext.EditorMode)
            {
                GameContext.levelManager.createUnshadingTween(0.5f);
            }
        }

        /// <summary>
        /// Always returns false, so LevelLoadedEvent never triggers tutorial removal in this game.
        /// </summary>
        protected override bool checkForTutorialRemoval(LevelLoadedEvent anEvent)
        {
            return false;
        }


        /// <summary>
        /// Passes the value straight to the loading screen. onStartEndProcess sends 0.65, 0.75 and
        /// 0.85 as the jobs finish.
        /// </summary>
        public override void setLoadingPercent(float value)
        {
            myLoadingScreen.setProgressStatus(value);
        }

        public override LevelInfoPopup getLevelInfoPopup()
        {
            return LevelInfoPopupClass<RescueTeamLevelInfoPopup>.getInstance();
        }

        /// <summary>
        /// Creates the HUD objects and singleton windows once during loading. Later code reuses
        /// them rather than building its own.
        /// </summary>
        private void parkMainUI()
        {
            // The rocket is parked, placed at (0, -5, 510), deactivated, and its particle system
            // is stopped. It stays hidden until startFireworks turns it on.
            myRocket = PrefabObjectClass.build(Str.create("Prefabs/Rocket"));
            WindowManager.park(myRocket, new Vector3());
            myRocket.transform.localPosition = new Vector3(0, -5, 510f);
            myRocket.setActive(false);
            myRocketParticleSystem = myRocket.getPrefabInstance().GetComponent<ParticleSystem>();
            myRocketParticleSystem.Stop();

            // The level menu popup is opened as a HUD window and hidden at once, and the instance
            // is kept in myLevelMenuPopup.
            myLevelMenuPopup = GameContext.windowManager.openWindow<LevelMenuPopup>(Str.create("Data/Windows/LevelMenuPopup"), WindowType.HUD, null, false);
            myLevelMenuPopup.hideNow();
            // The craft popup is made once the same way; hidden, it waits for a craft action
            // (CheckCraftActionEvent) to show itself.
            GameContext.windowManager.openWindow<CraftCompleteWindow>(Str.create("Data/Windows/CraftCompleteWindow"), WindowType.PopupModal, null, false).hideNow();

            // Also registers a WindowStateEvent listener, so this method is called once to avoid
            // duplicate listeners.
            createOuterBorders();

            // Each getInstance or build call here creates its singleton now, during loading,
            // instead of on first use.
            getNotificationPanel();
            NotificationTipWindowClass.getInstance();
            RescueTeamLeftTopPanelClass.getInstance();
            RescueTeamMiniMapClass.getInstance();
            createTutorialWindow();
            createDialogWindow();
            MapWindowNewClass.getInstance();
            ResearchWindowClass.getInstance();
            RescueTeamScienceWindowClass.getInstance();
            RescueTeamRecruitWindowClass.getInstance();
            RescueTeamBuyTechnicWindowClass.getInstance();
            RescueTeamMainBaseBuildingWindowClass.getInstance();
            // Kept in myBaseLevelMainUIWindow, which getBaseLevelMainUIWindow returns without
            // rebuilding.
            myBaseLevelMainUIWindow = LevelUIBaseClass<RescueTeamBaseLevelMainUIWindow>.build();
            RescueTeamCreateBuildingWindowClass.getInstance();
            AchieveFoundWindowClass.getInstance();
            myLevelWinPopup = LevelWinPopupClass.getInstance();
            // The pause window's flag is true only when it is the collector's edition and level
            // guides are enabled in GameConfig.
            myPauseWindow = RescueTeamPauseWindowClass.getInstance(ConfigConstants.CollectorsEdition() && GameConfig.ShowLevelGuides());
            // The extra window and the base guide window exist only in the collector's edition.
            if (ConfigConstants.CollectorsEdition())
            {
                myExtraWindow = ExtraWindowClass.getInstance();
                GuideForBaseWindowClass.getInstance();
            }
        }

        /// <summary>
        /// Wires the global game-logic listeners and role factories. They stay registered for the
        /// rest of the session.
        /// </summary>
        private void initGameLogic()
        {
            BaseObject fogScreen = null;

            // The unbind hook is handed to the descriptor manager here so it is in place before
            // any level logic runs.
            GameObjectDescriptorManager.unbindHook = unbindHandler;
            // The trigger's action name is compared as a plain string. Names other than the three
            // cases are ignored.
            GameContext.eventRouter.registerListener<TriggerCompletedEvent>(delegate(TriggerCompletedEvent action)
            {
                switch (action.TRIGGER_ACTION.ToString())
                {
                    case "levelCompleted":
                    {
                        // fogScreen is captured by the delayed job below, which destroys it. It is
                        // declared outside the listener so the closure can reach it.
                        // The completion delay counts from here: the profile writes below take
                        // part of it.
                        float curTime = Time.realtimeSinceStartup;
                        fogScreen = GameContext.windowManager.createFogScreen(WindowType.SystemTopModal);
                        fogScreen.name = "fog: levelCompleted";
                        // Guard.NullLocalVariable checks levelObject before anything is written
                        // for this completion.
                        LevelObject levelObject = LevelObject.getLevelObject();
                        Guard.NullLocalVariable(levelObject, "levelObject");
                        // The level is marked completed before the profile and logic-variable
                        // updates below.
                        levelObject.setCompleted(true);
                        int levelTime = 0;
                        int levelNum = levelObject.getLevelNum();
                        levelTime = (int) GameContext.GetLevelTime();
                        GameContext.userProfile.increasePlayedLevelsCount(LevelObject.getLevelObject().getLevelNum());
                        GameContext.eventRouter.fireEvent(new ActionEvent("levelCompleted", null));
                        // Loop is true, so the rocket keeps emitting until the scheduled job calls
                        // stopAndHideFireworks.
                        startFireworks(true);
                        // The sound name ends in the star count for this time and level. For
                        // example, 3 stars plays level_finish_joy_3.
                        GameContext.audioManager.PlaySoundByName("level_finish_joy_" + RescueTeamLogicHelper.getLevelStarsAmount(levelTime, levelObject), false);
                        // Two bursts: the first at 0 plays sounds at 0, 1500, 2250 and 2500; the
                        // second at 3000 plays them at 3000, 4500, 5250 and 5500.
                        playFireworksSound(0);
                        playFireworksSound(3000);
                        GameContext.logicManager.setVariableValue(SystemStrings.str_lastLevelTime, levelTime);
                        // Called before LogicHelper.writeLevelInfoToProfile, so the completion
                        // check inside tryIncreasingWorkerLimits reads the profile as it was
                        // before this run's write.
                        tryIncreasingWorkerLimits(levelNum);
                        LogicHelper.writeLevelInfoToProfile(levelNum, levelTime);
                        // The logic variable is in seconds; elapsed time is truncated to whole
                        // seconds; the difference is scaled by 1000 for the scheduler. For
                        // example, a delay of 3 with 0.4 s spent gives passedTime 0 and
                        // remainingTime 3000. A delay of 0 with 1.2 s spent gives -1000, which is
                        // clamped to 0.
                        int levelCompletedDelay = GameContext.logicManager.getVariableValueAsInt(SystemStrings.str_levelCompletedDelay, 0);
                        int passedTime = (int)(Time.realtimeSinceStartup - curTime);
                        int remainingTime = (levelCompletedDelay - passedTime) * 1000;
                        if (remainingTime < 0)
                        {
                            remainingTime = 0;
                        }
                        // The completion job goes through gameplayProcessor. Its id is kept so the
                        // destroy handler below can cancel it.
                        int jobLevelCompleted = GameContext.gameplayProcessor.Schedule(remainingTime, delegate()
                        {
                            // When the job fires, level logic is paused, the fog screen is
                            // removed, the fireworks stop, and the afterword for the level's
                            // window name runs before the win popup.
                            TimeManager.SetPauseByLevelLogic(true);
                            if (fogScreen != null)
                            {
                                fogScreen.destroy();
                            }
                            stopAndHideFireworks();
                            processAfterword(levelObject.getWindowName(), delegate()
                            {
                                GameContext.GetLogger(LogLevel.core)
                                ?.Log("red", "LEVEL COMPLETED FOR: " + levelTime);
                                // Achievement listening stops before the win popup is set up and
                                // shown, and all music and sounds stop before the win sound plays.
                                AchieveManager.stopListen();
                                myLevelWinPopup.initialize();
                                myLevelWinPopup.showWindow();
                                GameContext.audioManager.StopMusic(false);
                                GameContext.audioManager.StopAllSounds();
                                GameContext.audioManager.PlaySoundByName("win_window");
                            });
                        }, "LevelCompletedJob", false);

                        // If the level object is destroyed before the delay ends, the pending job
                        // is cancelled. The popup then never opens over a level that is gone.
                        levelObject.addDestroyHandler(new HookHandler(delegate()
                        {
                            GameContext.gameplayProcessor.Cancel(jobLevelCompleted);
                        }));
                        break;
                    }
                    // myParameter is cast to string here. A parameter of another type throws
                    // InvalidCastException. The recipe is marked opened by the user and a
                    // CraftRecipeOpenEvent with the same name is fired.
                    case "craft.open":
                        GameContext.gameObjectDescriptorManager.getCraftRecipeByName(Str.create((string) action.myParameter)).setIsOpenByUser(true);
                        GameContext.eventRouter.fireEvent(new CraftRecipeOpenEvent((string) action.myParameter));
                        break;
                    // myParameter is unboxed to int as the achievement id, so it must be a boxed
                    // int.
                    case "achieveCompleted":
                        AchieveManager.setAchieveCompleted((int) action.myParameter, true);
                        break;
                }
            });
            // Copies the event amount into the logic variable of the same name only if that
            // variable already exists. Unknown resource names are ignored.
            GameContext.eventRouter.registerListener<ResourceSetEvent>(delegate(ResourceSetEvent evt)
            {
                CalcVar var = GameContext.logicManager.tryGetVariable(evt.RESOURCE_NAME);
                if (var != null)
                {
                    var.setValue(evt.AMOUNT);
                }
            });
            // Worker, character and heli roles get the shared character role-type handler.
            registerCharacterRoleTypeHandler(SystemStrings.str_worker);
            registerCharacterRoleTypeHandler(SystemStrings.str_character);
            registerCharacterRoleTypeHandler(RescueTeamStrings.str_heli);
            // Builds each worker entity from the configured animator, starting in run0. It inserts
            // a brain in the idle state for the worker role, then sets run0 on the mesh animator
            // again.
            GameContext.gameObjectDescriptorManager.registerRoleFabric(SystemStrings.str_worker, delegate(int layer)
            {
                Str animName = GameConfig.WorkerMAName();
                Entity entity = EntityUtils.createEntityForAnimator(animName, layer, SystemStrings.str_run0, null, SequenceSwitchType.Normal, null);
                UnitsManager.insertBrain(entity, SystemStrings.str_idle, SystemStrings.str_worker);
                MeshAnimatorComponent meshAnimatorComponent = entity.getComponent<MeshAnimatorComponent>(MeshAnimatorComponent.index);
                meshAnimatorComponent.GetMeshAnimator().setSequence(SystemStrings.str_run0, SequenceSwitchType.Normal);
                return entity;
            });
            // Achievement, sound and highlight listeners are registered last, after the role
            // factories.
            registerAchievementListeners();
            registerSoundsListeners();
            HighlightManager.registerListeners();
        }

        /// <summary>
        /// Grants the per-level limit increases only on the first completion. A level already
        /// marked completed, or one with no table entry, changes nothing.
        /// </summary>
        private void tryIncreasingWorkerLimits(int levelNum)
        {
            if (LogicHelper.isLevelWasCompleted(levelNum))
            {
                return;
            }
            if (myTrainLimitIncreasesByLevel.ContainsKey(levelNum))
            {
                List<ChildAlphaPair<Str, int>> list = myTrainLimitIncreasesByLevel[levelNum];
                for (int x = 0; x < list.Count; x++)
                {
                    // Each pair adds its count to the profile integer named by its key. For
                    // example, finishing level 1 adds 1 to worker_LIMIT and 1 to
                    // firemantrainee_LIMIT.
                    GameContext.userProfile.IncrementInt(list[x].getFirst().String, list[x].getSecond());
                }
            }
        }

        /// <summary>
        /// Maps UI and gameplay events to fixed sound names. A CheckMarkEvent that is neither added
        /// nor canceled plays nothing.
        /// </summary>
        private void registerSoundsListeners()
        {
            GameContext.eventRouter.registerListener<CheckMarkEvent>(delegate(CheckMarkEvent evt)
            {
                if (evt.isAdded)
                {
                    GameContext.audioManager.PlaySoundByName("queue_add");
                }
                else if (evt.isCanceled)
                {
                    GameContext.audioManager.PlaySoundByName("queue_remove");
                }
            });
            GameContext.eventRouter.registerListener<WindowSoundEvent>(delegate(WindowSoundEvent evt)
            {
                GameContext.audioManager.PlaySoundByName("open_close_window");
            });
            GameContext.eventRouter.registerListener<CraftCompleteEvent>(delegate(CraftCompleteEvent evt)
            {
                GameContext.audioManager.PlaySoundByName("store_item_bought");
            });
            GameContext.eventRouter.registerListener<MissionUnavailableEvent>(delegate(MissionUnavailableEvent evt)
            {
                GameContext.audioManager.PlaySound(Str.create("mission_unavailable"));
            });
            GameContext.eventRouter.registerListener<PopupSwitchSoundEvent>(delegate(PopupSwitchSoundEvent evt)
            {
                GameContext.audioManager.PlaySound(Str.create("popup_switch"));
            });
            GameContext.eventRouter.registerListener<NotificationSwitchSoundEvent>(delegate(NotificationSwitchSoundEvent evt)
            {
                GameContext.audioManager.PlaySound(Str.create("notification_switch"));
            });
            GameContext.eventRouter.registerListener<DialogSwitchSoundEvent>(delegate(DialogSwitchSoundEvent evt)
            {
                GameContext.audioManager.PlaySound(Str.create("dialog_switch"));
            });
        }

        /// <summary>
        /// Each listener returns early when its achievement is missing or already completed, so a
        /// finished achievement is never set again.
        /// </summary>
        private void registerAchievementListeners()
        {
            GameContext.eventRouter.registerListener<LevelLoadedEvent>(delegate(LevelLoadedEvent evt)
            {
                // Runs only when the loaded level is a RescueTeamBaseLevel.
                if (LevelObject.getLevelObject() as RescueTeamBaseLevel == null)return;
                int achieveId = 4;
                if (AchieveManager.getAchieve(achieveId) == null || AchieveManager.getAchieve(achieveId).getCompleted()) return;
                // Levels 1 to 30 inclusive must all be completed. The loop returns at the first
                // one that is not.
                for (int i = 1; i <= 30; i++)
                {
                    if (!LogicHelper.isLevelWasCompleted(i)) return;
                }
                AchieveManager.setAchieveCompleted(achieveId, true);
            });
            GameContext.eventRouter.registerListener<LevelLoadedEvent>(delegate(LevelLoadedEvent evt)
            {
                if (LevelObject.getLevelObject() as RescueTeamBaseLevel == null)return;
                int achieveId = 7;
                if (AchieveManager.getAchieve(achieveId) == null || AchieveManager.getAchieve(achieveId).getCompleted()) return;
                for (int i = 1; i <= 30; i++)
                {
                    if (!LogicHelper.isLevelWasCompleted(i)) return;
                    // Besides completion, each of levels 1 to 30 needs at least 5 received stars.
                    if (LogicHelper.getLevelReceivedStarsCount(i) < 5) return;
                }
                AchieveManager.setAchieveCompleted(achieveId, true);
            });
            // Counts completed tasks of type collect while achievement 20 is open. This listener
            // only raises the counter and never calls setAchieveCompleted.
            GameContext.eventRouter.registerListener<TaskCompletedEvent>(delegate(TaskCompletedEvent evt)
            {
                int achieveId = 20;
                if (AchieveManager.getAchieve(achieveId) == null || AchieveManager.getAchieve(achieveId).getCompleted() ||
                    evt.Task.TaskType != TaskType.collect) return;
                GameContext.logicManager.getVariable(RescueTeamStrings.str_bonusTasksCompleted, 0f).inc(1);
            });
            // Completes achievement 23 only when every People worker role, across all groups from
            // getTrainWorkersData, has a bought count above zero.
            GameContext.eventRouter.registerListener<SpecialistHiredEvent>(delegate(SpecialistHiredEvent evt)
            {
                int achieveId = 23;
                if (AchieveManager.getAchieve(achieveId) == null || AchieveManager.getAchieve(achieveId).getCompleted()) return;
                IReadOnlyList<TrainWorkersData> workersTypes = TrainWorkersData.getTrainWorkersData(WorkerType.People);
                for (int i = 0; i < workersTypes.Count; i++)
                {
                    IReadOnlyList<TrainWorkersData> workers = workersTypes[i].getWorkers();
                    for (int j = 0; j < workers.Count; j++)
                    {
                        if (LogicHelper.getBoughtWorkersCount(workers[j].WorkerRole) == 0) return;
                    }
                }
                AchieveManager.setAchieveCompleted(achieveId, true);
            });
            // A motorpump craft completes achievement 21 and a vaccine3 craft completes
            // achievement 22. Other items are ignored.
            GameContext.eventRouter.registerListener<CraftItemCompletedEvent>(delegate(CraftItemCompletedEvent evt)
            {
                if (evt.myItemName == RescueTeamStrings.str_motorpump)
                {
                    int achieveId = 21;
                    if (AchieveManager.getAchieve(achieveId) == null || AchieveManager.getAchieve(achieveId).getCompleted()) return;
                    AchieveManager.setAchieveCompleted(achieveId, true);
                }
                else if (evt.myItemName == RescueTeamStrings.str_vaccine3)
                {
                    int achieveId = 22;
                    if (AchieveManager.getAchieve(achieveId) == null || AchieveManager.getAchieve(achieveId).getCompleted()) return;
                    AchieveManager.setAchieveCompleted(achieveId, true);
                }
            });
        }

        /// <summary>
        /// Returns the table provider for worker and heli. Any other role gets a new delegate
        /// combining the general character speed, the run coefficient and that role's coefficient.
        /// All factors are read when the delegate is called, not when it is created.
        /// </summary>
        public override SpeedProvider getSpeed(Str role)
        {
            if (speeds[role] == null)
            {
                return delegate()
                       {
                           return GameConfig.CharacterSpeed() * EELevelObject.myCharacterRunSpeedCoeff * GameplayCoefficientsManager.getCharacterSpeedCoefficient(role);
                       };
            }
            return speeds[role];
        }

        /// <summary>
        /// Worker speed = WorkerSpeed × worker run coefficient × worker coefficient. For example, 2
        /// × 1.5 × 0.5 = 1.5. Heli uses HelicopterSpeed with the character run coefficient instead.
        /// </summary>
        private static readonly HashMap<Str, SpeedProvider> speeds = createSpeeds();

        private static HashMap<Str, SpeedProvider> createSpeeds()
        {
            HashMap<Str, SpeedProvider> map = new HashMap<Str, SpeedProvider>(false, "");
            map.Put(SystemStrings.str_worker, delegate()
                                              {
                                                  return GameConfig.WorkerSpeed() * EELevelObject.myWorkerRunSpeedCoeff * GameplayCoefficientsManager.getCharacterSpeedCoefficient(SystemStrings.str_worker);
                                              });
            map.Put(RescueTeamStrings.str_heli, delegate()
                                                {
                                                    return GameConfig.HelicopterSpeed() * EELevelObject.myCharacterRunSpeedCoeff * GameplayCoefficientsManager.getCharacterSpeedCoefficient(RescueTeamStrings.str_heli);
                                                });
            return map;
        }

        /// <summary>
        /// Work-time providers for worker and heli. Both multiply the shared job-speed coefficient
        /// by the role's work-time coefficient, the same formula as the fallback in
        /// myJobSpeedCoeff.
        /// </summary>
        private static readonly HashMap<Str, SpeedProvider> jobSpeedCoeff = createJobSpeedCoeff();

        private static HashMap<Str, SpeedProvider> createJobSpeedCoeff()
        {
            HashMap<Str, SpeedProvider> map = new HashMap<Str, SpeedProvider>(false, "");
            map.Put(SystemStrings.str_worker, delegate()
                                              {
                                                  return EELevelObject.myCharacterJobSpeedCoeff * GameplayCoefficientsManager.getCharacterWorkTimeCoefficient(SystemStrings.str_worker);
                                              });
            map.Put(RescueTeamStrings.str_heli, delegate()
                                                {
                                                    return EELevelObject.myCharacterJobSpeedCoeff * GameplayCoefficientsManager.getCharacterWorkTimeCoefficient(RescueTeamStrings.str_heli);
                                                });
            return map;
        }

        /// <summary>
        /// Roles without a table entry get a new delegate on each call, built the same way as the
        /// table entries.
        /// </summary>
        public override SpeedProvider myJobSpeedCoeff(Str role)
        {
            if (jobSpeedCoeff[role] == null)
            {
                return delegate()
                       {
                           return EELevelObject.myCharacterJobSpeedCoeff * GameplayCoefficientsManager.getCharacterWorkTimeCoefficient(role);
                       };
            }
            return jobSpeedCoeff[role];
        }

        private static readonly Str str_setttingsWindowName = Str.create("settings.window");

        /// <summary>
        /// Maps level number to profile limit keys and increments, used once per level by
        /// tryIncreasingWorkerLimits. Levels with no entry, such as 9 or anything above 22, grant
        /// nothing.
        /// </summary>
        private static HashMap<int, List<ChildAlphaPair<Str, int>>> myTrainLimitIncreasesByLevel = createTrainLimitIncreases();

        private static HashMap<int, List<ChildAlphaPair<Str, int>>> createTrainLimitIncreases()
        {
            HashMap<int, List<ChildAlphaPair<Str, int>>> map = new HashMap<int, List<ChildAlphaPair<Str, int>>>(false, "");
            map.Put(1, new List<ChildAlphaPair<Str, int>>
                       {
                           new ChildAlphaPair<Str, int>(Str.create("worker_LIMIT"), 1),
                           new ChildAlphaPair<Str, int>(Str.create("firemantrainee_LIMIT"), 1)
                       });
            map.Put(2, new List<ChildAlphaPair<Str, int>>
                       {
                           new ChildAlphaPair<Str, int>(Str.create("therapist_LIMIT"), 1)
                       });
            map.Put(3, new List<ChildAlphaPair<Str, int>>
                       {
                           new ChildAlphaPair<Str, int>(Str.create("dispatcher_LIMIT"), 2)
                       });
            map.Put(4, new List<ChildAlphaPair<Str, int>>
                       {
                           new ChildAlphaPair<Str, int>(Str.create("cynologist_LIMIT"), 1)
                       });
            map.Put(5, new List<ChildAlphaPair<Str, int>>
                       {
                           new ChildAlphaPair<Str, int>(Str.create("therapist_LIMIT"), 1),
                           new ChildAlphaPair<Str, int>(Str.create("pilot_LIMIT"), 1)
                       });
            map.Put(6, new List<ChildAlphaPair<Str, int>>
                       {
                           new ChildAlphaPair<Str, int>(Str.create("worker_LIMIT"), 2),
                           new ChildAlphaPair<Str, int>(Str.create("engineer_LIMIT"), 1)
                       });
            map.Put(7, new List<ChildAlphaPair<Str, int>>
                       {
                           new ChildAlphaPair<Str, int>(Str.create("worker_LIMIT"), 1),
                           new ChildAlphaPair<Str, int>(Str.create("fireman_LIMIT"), 2)
                       });
            // Level 8 has the largest grant: 3 worker, 1 therapist, 2 patrol, 1 firemantrainee and
            // 1 veterinarian.
            map.Put(8, new List<ChildAlphaPair<Str, int>>
                       {
                           new ChildAlphaPair<Str, int>(Str.create("worker_LIMIT"), 3),
                           new ChildAlphaPair<Str, int>(Str.create("therapist_LIMIT"), 1),
                           new ChildAlphaPair<Str, int>(Str.create("patrol_LIMIT"), 2),
                           new ChildAlphaPair<Str, int>(Str.create("firemantrainee_LIMIT"), 1),
                           new ChildAlphaPair<Str, int>(Str.create("veterinarian_LIMIT"), 1)
                       });
            map.Put(10, new List<ChildAlphaPair<Str, int>>
                        {
                            new ChildAlphaPair<Str, int>(Str.create("veterinarian_LIMIT"), 1)
                        });
            map.Put(11, new List<ChildAlphaPair<Str, int>>
                        {
                            new ChildAlphaPair<Str, int>(Str.create("worker_LIMIT"), 1),
                            new ChildAlphaPair<Str, int>(Str.create("resuscitator_LIMIT"), 1),
                            new ChildAlphaPair<Str, int>(Str.create("firemantrainee_LIMIT"), 1),
                            new ChildAlphaPair<Str, int>(Str.create("engineer_LIMIT"), 1),
                            new ChildAlphaPair<Str, int>(Str.create("cynologist_LIMIT"), 1)
                        });
            map.Put(12, new List<ChildAlphaPair<Str, int>>
                        {
                            new ChildAlphaPair<Str, int>(Str.create("patrol_LIMIT"), 1),
                            new ChildAlphaPair<Str, int>(Str.create("fireman_LIMIT"), 2)
                        });
            map.Put(13, new List<ChildAlphaPair<Str, int>>
                        {
                            new ChildAlphaPair<Str, int>(Str.create("worker_LIMIT"), 3)
                        });
            map.Put(14, new List<ChildAlphaPair<Str, int>>
                        {
                            new ChildAlphaPair<Str, int>(Str.create("resuscitator_LIMIT"), 1)
                        });
            map.Put(15, new List<ChildAlphaPair<Str, int>>
                        {
                            new ChildAlphaPair<Str, int>(Str.create("worker_LIMIT"), 3),
                            new ChildAlphaPair<Str, int>(Str.create("therapist_LIMIT"), 2),
                            new ChildAlphaPair<Str, int>(Str.create("sapper_LIMIT"), 1),
                            new ChildAlphaPair<Str, int>(Str.create("firemantrainee_LIMIT"), 1),
                            new ChildAlphaPair<Str, int>(Str.create("engineer_LIMIT"), 1)
                        });
            map.Put(16, new List<ChildAlphaPair<Str, int>>
                        {
                            new ChildAlphaPair<Str, int>(Str.create("worker_LIMIT"), 1),
                            new ChildAlphaPair<Str, int>(Str.create("resuscitator_LIMIT"), 2)
                        });
            map.Put(17, new List<ChildAlphaPair<Str, int>>
                        {
                            new ChildAlphaPair<Str, int>(Str.create("virologist_LIMIT"), 2)
                        });
            map.Put(18, new List<ChildAlphaPair<Str, int>>
                        {
                            new ChildAlphaPair<Str, int>(Str.create("worker_LIMIT"), 2),
                            new ChildAlphaPair<Str, int>(Str.create("sapper_LIMIT"), 1),
                            new ChildAlphaPair<Str, int>(Str.create("diver_LIMIT"), 1)
                        });
            map.Put(19, new List<ChildAlphaPair<Str, int>>
                        {
                            new ChildAlphaPair<Str, int>(Str.create("worker_LIMIT"), 2),
                            new ChildAlphaPair<Str, int>(Str.create("firehotshot_LIMIT"), 2),
                            new ChildAlphaPair<Str, int>(Str.create("diver_LIMIT"), 1),
                            new ChildAlphaPair<Str, int>(Str.create("engineer_LIMIT"), 1),
                            new ChildAlphaPair<Str, int>(Str.create("cynologist_LIMIT"), 1)
                        });
            map.Put(20, new List<ChildAlphaPair<Str, int>>
                        {
                            new ChildAlphaPair<Str, int>(Str.create("firehotshot_LIMIT"), 2),
                            new ChildAlphaPair<Str, int>(Str.create("engineer_LIMIT"), 2)
                        });
            map.Put(21, new List<ChildAlphaPair<Str, int>>
                        {
                            new ChildAlphaPair<Str, int>(Str.create("worker_LIMIT"), 2),
                            new ChildAlphaPair<Str, int>(Str.create("virologist_LIMIT"), 1),
                            new ChildAlphaPair<Str, int>(Str.create("ranger_LIMIT"), 3)
                        });
            map.Put(22, new List<ChildAlphaPair<Str, int>>
                        {
                            new ChildAlphaPair<Str, int>(Str.create("virologist_LIMIT"), 2),
                            new ChildAlphaPair<Str, int>(Str.create("ranger_LIMIT"), 3)
                        });
            return map;
        }

        /// <summary>
        /// Fires WindowSoundEvent, which registerSoundsListeners turns into the open_close_window
        /// sound, then opens the achievements window.
        /// </summary>
        public override void openAchievesWindow()
        {
            AchievesWindow window = AchievesWindowClass.getInstance();
            GameContext.eventRouter.fireEvent(new WindowSoundEvent());
            window.openWindow();
        }

        /// <summary>
        /// Uses myExtraWindow, which is assigned only in the collector's edition.
        /// </summary>
        public override void openExtraBoxWindow()
        {
            GameContext.eventRouter.fireEvent(new WindowSoundEvent());
            myExtraWindow.showWindow();
        }

        /// <summary>
        /// Under the same conditions as the pause menu, this turns off tutorial scripts and returns
        /// true. Otherwise it returns false and changes nothing.
        /// </summary>
        public override bool openCraftWindow()
        {
            if (isCanOpenPauseMenu())
            {
                ManuscriptEngine.enableScriptsForType(SystemStrings.str_tutorial, false);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Tutorial scripts are switched off first. The pause window is then added as SystemModal,
        /// activated, given a hide screen and shown, in that order.
        /// </summary>
        public override bool openPauseMenu()
        {
            if (isCanOpenPauseMenu())
            {
                ManuscriptEngine.enableScriptsForType(SystemStrings.str_tutorial, false);
                GameContext.eventRouter.fireEvent(new WindowSoundEvent());
                GameContext.windowManager.addWindow(myPauseWindow, WindowType.SystemModal);
                myPauseWindow.setActive(true);
                GameContext.windowManager.createHideScreen(myPauseWindow, null, null);
                myPauseWindow.showWindow();
                return true;
            }
            return false;
        }

        public override void openChangePlayerWindow(bool hasPlayers)
        {
            RescueTeamProfileWindowClass.getInstance(hasPlayers);
        }

        /// <summary>
        /// The confirmation window is built with a null name, while the info window below takes its
        /// name from ConfigConstants.
        /// </summary>
        public override ConfirmationWindowBase createConfirmationWindow()
        {
            return ConfirmationWindowClass<RescueTeamConfirmationWindow>.create(null);
        }

        public override ConfirmationWindowBase createInfoWindow()
        {
            return ConfirmationWindowClass<RescueTeamInfoWindow>.create(ConfigConstants.InfoWindowName());
        }

        public override INotificationMessageWindow createNotificationWindow()
        {
            return RescueTeamNotificationWindowClass.build();
        }

        /// <summary>
        /// The options window is built from the JSON named by str_setttingsWindowName each time it
        /// is opened.
        /// </summary>
        public override void openOptionsWindow()
        {
            GameContext.eventRouter.fireEvent(new WindowSoundEvent());
            AnimatorRegistry.createFromJson<RescueTeamOptionsWindow>(str_setttingsWindowName);
        }

        /// <summary>
        /// All of these must hold: the pause window exists, the base check passes, and no tutorial,
        /// comic or dialog is active.
        /// </summary>
        protected override bool isCanOpenPauseMenu()
        {
            return myPauseWindow != null && base.isCanOpenPauseMenu() && !TutorialManager.isTutorialActive() && !Comics.isActive && !DialogControl.isActive;
        }

        /// <summary>
        /// Sets the loop flag through the particle system's main module before Play, then shows the
        /// rocket.
        /// </summary>
        private static void startFireworks(bool loop = false)
        {
            var main = myRocketParticleSystem.main;
            main.loop = loop;
            myRocketParticleSystem.Play();
            myRocket.setActive(true);
        }

        private static void stopAndHideFireworks()
        {
            myRocketParticleSystem.Stop();
            myRocket.setActive(false);
        }

        /// <summary>
        /// Schedules four sounds relative to delay: Fireworks1 at +0, Fireworks2 at +1500, and
        /// Fireworks3 at +2250 and +2500. These go through jobProcessor and are not cancelled by
        /// the level's destroy handler.
        /// </summary>
        private void playFireworksSound(int delay)
        {
            GameContext.jobProcessor.Schedule(delay, delegate()
            {
                GameContext.audioManager.PlaySoundByName("Fireworks1", false);
            }, "FireLaunch", false);

            GameContext.jobProcessor.Schedule(delay + 1500, delegate()
            {
                GameContext.audioManager.PlaySoundByName("Fireworks2", false);
            }, "FireBoom1", false);

            GameContext.jobProcessor.Schedule(delay + 2250, delegate()
            {
                GameContext.audioManager.PlaySoundByName("Fireworks3", false);
            }, "FireBoom2", false);

            GameContext.jobProcessor.Schedule(delay + 2500, delegate()
            {
                GameContext.audioManager.PlaySoundByName("Fireworks3", false);
            }, "FireAfter", false);
        }

        /// <summary>
        /// Builds two 25.6 × 7.4 planes under one parked holder, one at y 12.8 and one at y -12.8.
        /// Each gets its own HSBA material, set to the same values.
        /// </summary>
        private void createOuterBorders()
        {
            myScreenBordersHolder = BaseObjectClass.build("ScreenBordersHolder", true);
            WindowManager.park(myScreenBordersHolder, new Vector3());
            BaseObject topBlur = BaseObjectClass.build("screenBorderObjectTop", true);
            MeshUtils.createPlaneMesh(topBlur, 25.6f, 7.4f);
            topBlur.initializeRendererHolder();
            myScreenBordersHolder.addChild(topBlur, new Vector3(0, 12.8f, 0), false);
            topBlur.rendererHolder.allocMaterial("top", MaterialUtils.shaderHSBA);
            topBlur.HSBA = new Vector4(0, 0, -100, 1);
            topBlur.updateShader();
            BaseObject bottomblur = BaseObjectClass.build("screenBorderObjectBottom", true);
            MeshUtils.createPlaneMesh(bottomblur, 25.6f, 7.4f);
            myScreenBordersHolder.addChild(bottomblur, new Vector3(0, -12.8f, 0), false);
            bottomblur.initializeRendererHolder();
            bottomblur.rendererHolder.allocMaterial("bottom", MaterialUtils.shaderHSBA);
            bottomblur.HSBA = new Vector4(0, 0, -100, 1f);
            bottomblur.updateShader();
            // On every window state change, the borders are shown outside editor mode and hidden
            // in it.
            GameContext.eventRouter.registerListener<WindowStateEvent>(delegate(WindowStateEvent evt)
            {
                setOuterBordersVisible(!GameContext.EditorMode);
            });
        }

        public void setOuterBordersVisible(bool isVisible)
        {
            if (myScreenBordersHolder != null) myScreenBordersHolder.setActive(isVisible);
        }

        /// <summary>
        /// Adds 2000 to each of research points, global coins and honor points, saves the profile,
        /// then fires one update event per resource so listeners refresh.
        /// </summary>
        public override void addGlobalResource()
        {
            int playerResearchCoins = GameContext.userProfile.GetInt(SpecialResource.RESEARCH_POINTS.ToString());
            GameContext.userProfile.SetInt(SpecialResource.RESEARCH_POINTS.ToString(), playerResearchCoins + 2000);
            int playerGlobalCoins = GameContext.userProfile.GetInt(SpecialResource.GLOBAL_COINS.ToString());
            GameContext.userProfile.SetInt(SpecialResource.GLOBAL_COINS.ToString(), playerGlobalCoins + 2000);
            int playerHonorCoins = GameContext.userProfile.GetInt(SpecialResource.HONOR_POINTS.ToString());
            GameContext.userProfile.SetInt(SpecialResource.HONOR_POINTS.ToString(), playerHonorCoins + 2000);
            GameContext.userProfile.SaveProfile(false);
            GameContext.eventRouter.fireEvent(new GlobalResourceUpdateEvent(SpecialResource.GLOBAL_COINS));
            GameContext.eventRouter.fireEvent(new GlobalResourceUpdateEvent(SpecialResource.RESEARCH_POINTS));
            GameContext.eventRouter.fireEvent(new GlobalResourceUpdateEvent(SpecialResource.HONOR_POINTS));
        }

        public override void onSetupEnumerations()
        {
        }

        public override void Update()
        {
            base.Update();

            // Every frame, unless in editor mode, the main camera is adjusted between 21:9 and 4:3
            // using 5.4 when the config flag is on.
            if (ConfigConstants.AdjustCamera() && !GameContext.EditorMode)
            {
                CameraUtils.adjustBetween_21x9_And_4x3(GameContext.MainCamera, 5.4f);
            }
        }

        /// <summary>
        /// A failure loading the achievement config is reported to the error manager and does not
        /// stop the handler. The achievement reset runs in either case.
        /// </summary>
        protected override void onChangePlayerHandler(PlayerChangedEvent evt)
        {
            base.onChangePlayerHandler(evt);
            try
            {
                AchieveManager.loadConfig("achieve");
            }
            catch (Exception ex)
            {
                GameContext.errorManager.registerException(ex, "");
            }
            AchieveManager.reset("achieve");
            
        }

        /// <summary>
        /// These four lookups fall back to 0, 0f, false and null when GameConfig has no value for
        /// the key.
        /// </summary>
        public override int getIntSourceConstant(string key)
        {
            return GameConfig.GetInt(key, 0);
        }

        public override float getFloatSourceConstant(string key)
        {
            return GameConfig.GetFloat(key, 0f);
        }

        public override bool getBoolSourceConstant(string key)
        {
            return GameConfig.GetBool(key, false);
        }

        public override Str getStrSourceConstant(string key)
        {
            return GameConfig.GetStr(key, null);
        }

        /// <summary>
        /// The start screen and the main menu use the same level choice: the collector's edition
        /// start level or the standard one.
        /// </summary>
        protected override void loadStartLevel()
        {
            GameContext.levelManager.loadMAWindowAsync<MainMenuWindow>(ConfigConstants.CollectorsEdition() ? ConfigConstants.StartLevelCollectorsEdition() : ConfigConstants.StartLevel(), 0);
        }

        public override void openMainMenuWindow()
        {
            GameContext.levelManager.loadMAWindowAsync<MainMenuWindow>(ConfigConstants.CollectorsEdition() ? ConfigConstants.StartLevelCollectorsEdition() : ConfigConstants.StartLevel(), 0);
        }

        public override BaseDialogWindow createDialogWindow()
        {
            return BaseDialogWindowClass<RescueTeamDialogWindow>.getInstance(ConfigConstants.DialogWindowName());
        }


        /// <summary>
        /// Rebuilds the level UI when it is null or no longer alive, parents it to the boot manager
        /// and leaves it inactive for the caller to show.
        /// </summary>
        public override ni.ui.levelui.LevelUIBase getLevelMainUIWindow()
        {
            if (myLevelMainUIWindow == null || !myLevelMainUIWindow.isAlive())
            {
                myLevelMainUIWindow = LevelUIBaseClass<RescueTeamLevelMainUIWindow>.build();
                myLevelMainUIWindow.transform.parent = GameContext.GetBootManager().transform;
                myLevelMainUIWindow.setActive(false);
            }
            return myLevelMainUIWindow;
        }

        /// <summary>
        /// Returns null until parkMainUI has built the base-level UI.
        /// </summary>
        public override ni.ui.levelui.LevelUIBase getBaseLevelMainUIWindow()
        {
            return myBaseLevelMainUIWindow;
        }

        private static readonly Str str_workerTempBaseLabel = Str.create("warehouseTempBaseLabel");

        /// <summary>
        /// Each entity with the temporary-base label counts as six. The worker logic variable is
        /// added, and the workers counted by UnitWorkComponent are subtracted. For example, 2
        /// labelled entities, a variable of 3 and 4 counted workers give 12 + 3 - 4 = 11.
        /// </summary>
        public static int getAvailableWorkersCount()
        {
            List<Entity> availableWorkers = BlackboardComponent.GetLabeledEntities(str_workerTempBaseLabel);
            CalcVar existingWorkersCounter = GameContext.logicManager.getVariable(SystemStrings.str_worker, 0f);
            return availableWorkers.Count * 6 + (int) existingWorkersCounter.getValue() - UnitWorkComponent.CountAllWorkers(SystemStrings.str_worker);
        }
    }
}
