/*
 * Boots and runs a Unity game from one MonoBehaviour. Start queues an ordered list of loading jobs
 * on GameContext.jobProcessor; they build registries, the data model, entity systems, listeners
 * and windows. Each Update frame measures FPS, advances any splash screen, ticks the shared
 * engines, and reapplies the display mode when the camera's visible world rectangle changes. The
 * started hook hides the preloader and walks splash1 to splash4 before loading the start level or
 * window. Entering a level can pass through a briefing, and forewords and afterwords chain comics
 * and dialogs through completion callbacks. Subclasses supply the level type, the data model,
 * windows and source constants through abstract and virtual members.
 */
using App;
using Animation2;
using App.Processing;
using Core;
using Components;
using Spots;
using App.Coloring;
using Events;
using Collections;
using ni.animation;
using ni.camera;
using ni.events;
using ni.game.achievements;
using ni.game.based;
using ni.game.based.text;
using ni.game.briefings;
using ni.game.logic;
using ni.game.logic.actions.animation;
using ni.game.logic.workqueue;
using ni.game.tutorial;
using ni.leveleditor;
using ni.manuscript;
using ni.serialization;
using ni.tween;
using ni.ui;
using ni.ui.levelui;
using ni.ui.panel;
using ni.ui.windows;
using ni.utils;
using ni.utils.debug;
using ni.utils.log.ui;
using ni.utils.math;
using ni.utils.str;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using UnityEngine;
using UnityEngine.EventSystems;
using Entity = Core.Entity;

namespace ni.core {
    /// <summary>
    /// Cannot be used directly: a subclass must supply the base name, the level type, data model
    /// creation and post-processing, and pause-menu opening.
    /// </summary>
    public abstract class BaseBootManager : MonoBehaviour {
        public static bool LowFPSDetected = false;

        /// <summary>
        /// These Win32 imports are used only by setWindowTitle. They bind to user32.dll, so that
        /// path only works on Windows.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern bool SetWindowText(IntPtr hwnd, String lpString);

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern IntPtr FindWindow(String className, String windowName);

        /// <summary>
        /// World-space corners of the main camera's view. start captures them first, and Update
        /// compares them every frame to detect a resize or a camera change.
        /// </summary>
        private Vector3 myRightTopPoint;
        private Vector3 myLeftBottomPoint;

        /// <summary>
        /// Milliseconds left for splash 1. Update subtracts Time.deltaTime * 1000 each frame, and a
        /// positive value is what keeps this splash active.
        /// </summary>
        private float splashTimer;
        /// <summary>
        /// Splashes 2 to 4 work the same way. Each initSplash step zeroes the previous timer, so
        /// Update's else-if chain moves on to the next positive one.
        /// </summary>
        private float splashTimer2;
        private float splashTimer3;
        private float splashTimer4;
        /// <summary>
        /// Click-to-skip threshold for the splash on screen, set to 90% of its timeout. With a 3000
        /// ms timeout it is 2700, so clicks count only after the first 300 ms.
        /// </summary>
        private float splashTimerMin;

        private bool myCheckSplashes = true;

        /// <summary>
        /// A new dialog finishes an unfinished previous one, and a level unload finishes and clears
        /// this one.
        /// </summary>
        private DialogControl myCurrentDialogControl;
        /// <summary>
        /// Set by processComics and read again in its completion callback to destroy the frame
        /// popup.
        /// </summary>
        private Comics myCurrentComics;

        /// <summary>
        /// Kept in a field so the single-instance mutex taken in start stays referenced for as long
        /// as this object lives.
        /// </summary>
        private Mutex myMutex;

        /// <summary>
        /// FPS sampling state shared by all instances. Frames counts Update calls since
        /// LastInterval; once real time passes FutureInterval (LastInterval plus UpdateInterval
        /// seconds), Fps is recomputed and the window restarts.
        /// </summary>
        private static int Frames;
        private static float UpdateInterval = 1.0f;
        public static float Fps;
        private static float LastInterval;
        private static float FutureInterval;

        private static DebugStats myDebugStats;
        private static BuildVersionStats myBuildVersionStats;

        /// <summary>
        /// Built in Start. It turns hover, removal, hide and check-mark events into selector
        /// changes, and it is registered with WindowManager as the parking place.
        /// </summary>
        private BaseObject myLandingPlace;
        /// <summary>
        /// Static, so showPreloader builds the loading label once and every later call reuses it.
        /// </summary>
        protected static TextObjectTMP myLoadingText;
        protected static readonly Str str_DataWindows_map = Str.create("Data/Windows/map");
        protected static readonly Str str_DataWindows_mapExtra = Str.create("Data/Windows/mapExtra");
        /// <summary>
        /// Start schedules these jobs together in insertion order. Jobs a subclass adds in
        /// onStartEndProcess therefore run after the base jobs.
        /// </summary>
        private readonly List<JobCallback> myLoadingJobs = new List<JobCallback>(100);
        private static readonly Str str_DataWindows_options = Str.create("Data/Windows/options");
        private static readonly Str str_DataWindows_changePlayerWindow = Str.create("Data/Windows/changePlayerWindow");
        private static readonly Str str_DataWindows_authors = Str.create("Data/Windows/authors");
        protected static readonly Str str_DataWindows_mainMenuStandard = Str.create("Data/Windows/mainMenuStandard");
        protected static readonly Str str_DataWindows_mainMenuCollector = Str.create("Data/Windows/mainMenuCollector");

        private static readonly Str StrWorkCompletedParticleName = Str.create("winstar");

        protected static readonly Str str_DataWindows_DialogScreen = Str.create("Data/Windows/DialogScreen");
        private static readonly Str PROFILE_ERROR = Str.create("%PROFILE_ERROR%");

        /// <summary>
        /// Shortcut action names and cheat key names; the shortcut names are registered in Start.
        /// </summary>
        private static readonly Str str_AppFPS = Str.create("app.fps");
        private static readonly Str strShortcutAppCameraFilter = Str.create("app.camera.filter");
        private static readonly Str str_logsShowInExplorer = Str.create("logs.show.in.explorer");
        private static readonly Str strCheatSaveLevelProgress = Str.create("cheat.savelevelprogress");
        /// <summary>
        /// On at launch, so the first press of the camera filter shortcut removes the HsbaEffect.
        /// </summary>
        private static bool myCameraFilterOn = true;

        /// <summary>
        /// Set by showPreloader and cleared by hidePreloader.
        /// </summary>
        public static bool isPreloaderShowingNow = true;

        public readonly FlyingResourcesManager myFlyingResourcesManager = new FlyingResourcesManager();

        public static readonly string levelsFolder = "Data/Levels/level";

        /// <summary>
        /// Rapid-reload state: how many reloads have started, whether more are due, the one-shot
        /// guard for tryFastRunLevel, and the LevelLoadedEvent listener that schedules the next
        /// reload.
        /// </summary>
        private int myRapidReloadCompletedCount;
        private bool myIsRapidReloadInProgress;
        private bool myFastRunTried;
        private IListenerHolder myRapidReloadRestartListener;

        /// <summary>
        /// loadAndRunBriefing stores the continuation here when a briefing with comics is shown.
        /// getBriefingCompletedDelegate and setBriefingCompletedDelegate expose it.
        /// </summary>
        protected JobCallback myBriefingCompletedDelegate;

        /// <summary>
        /// getGameDataModel builds this lazily through prepareGameResourcesInformation.
        /// </summary>
        private DataModel myDataModel;

        public abstract Str str_baseName {
            get;
        }

        protected BaseBootManager() {
        }

        /// <summary>
        /// A loading job passes getLevelType to levelManager.setLevelObjectType. createDataModel
        /// and then onProcessDataModel run, in that order, inside prepareGameResourcesInformation.
        /// </summary>
        protected abstract Type getLevelType();
        protected abstract DataModel createDataModel();
        protected abstract void onProcessDataModel(DataModel model);

        /// <summary>
        /// Subclasses decide how the pause menu opens; isCanOpenPauseMenu holds the default rule
        /// for when it may open.
        /// </summary>
        public abstract bool openPauseMenu();

        public virtual Str particleTexture {
            get {
                return StrWorkCompletedParticleName;
            }
        }

        public virtual Str particleSequence {
            get {
                return SystemStrings.str_idle0;
            }
        }

        public virtual Str productionFeatureName {
            get {
                return SystemStrings.str_productionFeature;
            }
        }

        public virtual int maxWorkerIconsToShow {
            get { return 5; }
        }

        public virtual int maxInventoryButtonsCount {
            get { return 5; }
        }

        /// <summary>
        /// Only jobs added before Start reaches its scheduling loop ever run. Jobs added later stay
        /// in the list and are never scheduled.
        /// </summary>
        public void addLoadingJob(JobCallback jobDelegate) {
            myLoadingJobs.Add(jobDelegate);
        }

        /// <summary>
        /// Static, so the mutex check happens at most once per process, even if start runs again.
        /// </summary>
        private static bool myMutexWasTested = false;

        /// <summary>
        /// Runs as the eighth loading job, not as a Unity message, because Unity only calls the
        /// capitalised Start. By then the boot manager is registered, the registries and data model
        /// are loaded, and the preloader is shown.
        /// </summary>
        private void start() {
            GameContext.init();

            // Caching the corners here means the first Update reapplies the display mode only if
            // the view has really changed since loading.
            myRightTopPoint = CameraUtils.getRightTopPoint();
            myLeftBottomPoint = CameraUtils.getLeftBottomPoint();

            // Outside debug mode, a named mutex keyed on the source folder plus the OS user name
            // allows one running instance per user and folder. If another process already owns it,
            // createdNew is false and this process quits.
            if(!myMutexWasTested && !ConfigConstants.DebugMode()) {
                bool createdNew;
                myMutex = new Mutex(true, ConfigConstants.SourceFolder()?.ToString() + Environment.UserName, out createdNew);
                if(!createdNew) {
                    // quit kills the process only outside the editor. The return stops the rest of
                    // start from running in the editor as well.
                    quit();
                    return;
                }
            }

            // Set even in debug mode, where no test happened, so later calls skip the check.
            myMutexWasTested = true;

            App.Logger console = GameContext.GetLogger(LogLevel.core);
            if(console != null) {
                console.Log("blue", "BaseBootManager.Awake");
            }

            // UI input needs an EventSystem with an input module. Parenting it to this object
            // means it is destroyed along with it.
            GameObject eventSystem = new GameObject("EventSystem") {
                transform = {
                    parent = transform
                }
            };
            eventSystem.AddComponent<EventSystem>();
            eventSystem.AddComponent<StandaloneInputModule>();
            eventSystem.AddComponent<BaseInput>();

            var bootManagerObject = new GameObject("BootManager");
            bootManagerObject.transform.SetParent(transform);

            // Checks by reflection whether the logger window class exists and logs an error if it
            // does not.
            Type logConsoleType = Type.GetType("ni.utils.log.ui.NILoggerAppWindow");
            if(logConsoleType == null) {
                App.Logger consoleError = GameContext.GetErrorLogger(LogLevel.core);
                if(consoleError != null) {
                    consoleError.Log("red", "Console class cannot be found");
                }
            }
            // The developer's setting shows the log window from the start.
            if(ConfigConstants.ShowLogger()) {
                GameContext.SetLogEnabled(true);
            }

            // The names come from the locale if one is already present. The listener below sets
            // them again on every locale change.
            if(GameContext.locale != null) {
                GameContext.COMPANY_NAME = GameContext.locale.GetString(SystemStrings.str_companyNameKey);
                GameContext.PRODUCT_NAME = GameContext.locale.GetString(SystemStrings.str_productNameKey);
            }

            LocaleChangedEvent.AddListener(delegate(LocaleChangedEvent evt) {
                GameContext.COMPANY_NAME = GameContext.locale.GetString(SystemStrings.str_companyNameKey);
                GameContext.PRODUCT_NAME = GameContext.locale.GetString(SystemStrings.str_productNameKey);
                App.Logger console2 = GameContext.GetLogger(LogLevel.core);
                if(console2 != null) {
                    console2.Log("blue", "LocaleChangedEvent(" + evt.locale + ") callback invoked");
                }
            });
            // On every level unload, achievements and the profile are saved before scripts and
            // gameplay tweens are removed. Any dialog still running is finished and cleared.
            // onLevelUnLoadedHandler is registered separately and also runs on this event.
            GameContext.eventRouter.registerListener<LevelUnLoadedEvent>(delegate(LevelUnLoadedEvent evt) {
                Entity.unbindHandlers();
                AchieveManager.save("achieve");
                GameContext.userProfile.SaveProfile(false);
                ManuscriptEngine.removeAll();
                TweenEngine.destroyGameplayTweens();
                if(myCurrentDialogControl != null) {
                    myCurrentDialogControl.finish();
                    myCurrentDialogControl = null;
                }
            });
            // Refreshes the cursor after every scene load.
            GameContext.eventRouter.registerListener<SceneLoadedEvent>(delegate {
                GameContext.cursorManager.refresh();
            });
            reportSystemInfo();
            RendererHolder.clearCache();
        }

        /// <summary>
        /// Adds a hover selector unless the entity is check-marked or still under construction. The
        /// leave path removes the selector without any condition.
        /// </summary>
        public static void processEnterHover(Entity entity) {
            if(!CheckMarks.isEntityMarked(entity) && !EntityUtils.isUnderConstruction(entity)) {
                ObjectSelector.addObjectSelector(entity, null);
            }
        }

        public static void processLeaveHover(Entity entity) {
            removeHoverSelector(entity);
        }

        private static void removeHoverSelector(Entity entity) {
            ObjectSelector.removeObjectSelector(entity);
        }

        /// <summary>
        /// Logs the build version and Unity SystemInfo values at core level, framed by star lines.
        /// Each line fetches the logger again and is skipped when it is null.
        /// </summary>
        public static void reportSystemInfo() {
            App.Logger console = GameContext.GetLogger(LogLevel.core);
            if(console != null) {
                console.Log("blue", "************************");
            }
            console = GameContext.GetLogger(LogLevel.core);
            if(console != null) {
                console.Log("blue", "build.version: " + GameContext.buildVersion);
            }
            console = GameContext.GetLogger(LogLevel.core);
            if(console != null) {
                console.Log("blue", "************************");
            }
            console = GameContext.GetLogger(LogLevel.core);
            if(console != null) {
                console.Log("blue", "System Info");
            }
            console = GameContext.GetLogger(LogLevel.core);
            if(console != null) {
                console.Log("blue", "deviceUniqueIdentifier = " + SystemInfo.deviceUniqueIdentifier);
            }
            console = GameContext.GetLogger(LogLevel.core);
            if(console != null) {
                console.Log("blue", "deviceName = " + SystemInfo.deviceName);
            }
            console = GameContext.GetLogger(LogLevel.core);
            if(console != null) {
                console.Log("blue", "deviceModel = " + SystemInfo.deviceModel);
            }
            console = GameContext.GetLogger(LogLevel.core);
            if(console != null) {
                console.Log("blue", "deviceType = " + SystemInfo.deviceType);
            }
            console = GameContext.GetLogger(LogLevel.core);
            if(console != null) {
                console.Log("blue", "graphicsDeviceVendor = " + SystemInfo.graphicsDeviceVendor);
            }
            console = GameContext.GetLogger(LogLevel.core);
            if(console != null) {
                console.Log("blue", "graphicsDeviceName = " + SystemInfo.graphicsDeviceName);
            }
            console = GameContext.GetLogger(LogLevel.core);
            if(console != null) {
                console.Log("blue", "graphicsDeviceType = " + SystemInfo.graphicsDeviceType);
            }
            console = GameContext.GetLogger(LogLevel.core);
            if(console != null) {
                console.Log("blue", "graphicsDeviceVersion = " + SystemInfo.graphicsDeviceVersion);
            }
            console = GameContext.GetLogger(LogLevel.core);
            if(console != null) {
                console.Log("blue", "graphicsMemorySize = " + SystemInfo.graphicsMemorySize);
            }
            console = GameContext.GetLogger(LogLevel.core);
            if(console != null) {
                console.Log("blue", "graphicsShaderLevel = " + SystemInfo.graphicsShaderLevel);
            }
            console = GameContext.GetLogger(LogLevel.core);
            if(console != null) {
                console.Log("blue", "graphicsMultiThreaded = " + SystemInfo.graphicsMultiThreaded);
            }
            console = GameContext.GetLogger(LogLevel.core);
            if(console != null) {
                console.Log("blue", "maxTextureSize = " + SystemInfo.maxTextureSize);
            }
            console = GameContext.GetLogger(LogLevel.core);
            if(console != null) {
                console.Log("blue", "operatingSystemFamily = " + SystemInfo.operatingSystemFamily);
            }
            console = GameContext.GetLogger(LogLevel.core);
            if(console != null) {
                console.Log("blue", "operatingSystem = " + SystemInfo.operatingSystem);
            }
            console = GameContext.GetLogger(LogLevel.core);
            if(console != null) {
                console.Log("blue", "processorType = " + SystemInfo.processorType);
            }
            console = GameContext.GetLogger(LogLevel.core);
            if(console != null) {
                console.Log("blue", "processorCount = " + SystemInfo.processorCount);
            }
            console = GameContext.GetLogger(LogLevel.core);
            if(console != null) {
                console.Log("blue", "processorFrequency = " + SystemInfo.processorFrequency);
            }
            console = GameContext.GetLogger(LogLevel.core);
            if(console != null) {
                console.Log("blue", "systemMemorySize = " + SystemInfo.systemMemorySize);
            }
            console = GameContext.GetLogger(LogLevel.core);
            if(console != null) {
                console.Log("blue", "************************");
            }
        }

        /// <summary>
        /// With no users, it schedules the change-player window with delay 100 instead of
        /// switching. Otherwise it switches users and runs complete. If the switch throws
        /// GameLoadException, complete is not called; an info window is scheduled instead.
        /// </summary>
        public static void tryToChangePlayer(int playerIndex, ActionHandler complete = null) {
            if(GameContext.userProfile.GetUserCount() == 0) {
                GameContext.jobProcessor.Schedule(100, delegate {
                    GameContext.GetBootManager().openChangePlayerWindow(false);
                }, "OpenCreatePlayerWindowJob");
            } else {
                try {
                    GameContext.userProfile.SetCurrentUser(playerIndex);
                    if(complete != null) {
                        complete();
                    }
                } catch(GameLoadException) {
                    // The info window shows the localized profile error with the user's name and
                    // deletes that user. Its action retries with index 0, which reaches the
                    // create-player path once no users remain.
                    GameContext.jobProcessor.Schedule(100, delegate {
                        ConfirmationWindowBase confirmationWindowBase = GameContext.GetBootManager().createInfoWindow();
                        // The name is read here, before DeleteUser on the next line, while the
                        // index still points at that user.
                        confirmationWindowBase.setDescription(string.Format(GameContext.locale.GetString(PROFILE_ERROR), GameContext.userProfile.GetUserName(playerIndex)));
                        GameContext.userProfile.DeleteUser(playerIndex);
                        confirmationWindowBase.setActionDelegate(delegate {
                            tryToChangePlayer(0);
                        });
                    }, "OpenCreatePlayerWindowJob");
                }
            }
        }

        /// <summary>
        /// In the editor this does nothing, so a caller that must stop has to return itself.
        /// </summary>
        public static void quit() {
            if(!Application.isEditor) {
                Process.GetCurrentProcess().Kill();
            }
        }

        public virtual void onSetupEnumerations() {
        }

        /// <summary>
        /// Renames the top-level window whose title exactly matches oldTitle. The success result of
        /// SetWindowText is ignored.
        /// </summary>
        public static void setWindowTitle(string oldTitle, string newTitle) {
            SetWindowText(FindWindow(null, oldTitle), newTitle);
        }

        protected virtual void onStartBeginProcess() {
        }

        protected virtual void registerAdditionalFabrics() {
        }

        protected virtual void onStartEndProcess() {
        }

        public virtual void addGlobalResource() {
        }

        /// <summary>
        /// Throws until a subclass overrides it.
        /// </summary>
        public virtual Type getTutorialWindowClass() {
            throw new GameLoadException("Please, override this method to provide right type.");
        }

        /// <summary>
        /// The default tutorial window and notification panel are the shared instances from their
        /// class helpers.
        /// </summary>
        public virtual BaseTutorialWindow createTutorialWindow() {
            return BaseTutorialWindowClass<BaseTutorialWindow>.getInstance();
        }

        public virtual NotificationPanel getNotificationPanel() {
            return NotificationPanelClass.getInstance();
        }

        /// <summary>
        /// Unity entry point. It registers shortcuts and hover listeners right away and queues the
        /// ordered loading jobs. It then runs onStartEndProcess and the optional cheat initializer
        /// synchronously, and finally schedules every queued job with zero delay.
        /// </summary>
        private void Start() {
            GameContext.shortcutManager.registerShortcutAction(strShortcutAppCameraFilter, delegate {
                myCameraFilterOn = !myCameraFilterOn;
                if(myCameraFilterOn) {
                    // Turning the filter back on reapplies the configured saturation. Turning it
                    // off destroys the HsbaEffect, but only when the camera is ready.
                    CameraUtils.setMainCameraSaturation(ConfigConstants.MainCameraSaturation());
                } else if(GameContext.isCameraReady()) {
                    HsbaEffect hsbaEffect =
                        GameContext.MainCamera.GetComponent<HsbaEffect>();
                    if(hsbaEffect != null) {
                        BaseObject.staticDestroy(hsbaEffect, 0f);
                    }
                }
            }, delegate {
                return true;
            }, false);
            // Toggles FpsStats on the main camera: it is added when absent and destroyed when
            // present.
            GameContext.shortcutManager.registerShortcutAction(str_AppFPS, delegate {
                FpsStats fpsStats = GameContext.MainCamera.GetComponent<FpsStats>();
                if(fpsStats == null) {
                    PositionUtils.addComponent<FpsStats>(GameContext.MainCamera);
                } else {
                    BaseObject.staticDestroy(fpsStats, 0f);
                }
            }, delegate {
                return true;
            }, false);
            // The shortcut is always registered, but it only opens the logs folder in debug mode.
            GameContext.shortcutManager.registerShortcutAction(str_logsShowInExplorer, delegate {
                if(ConfigConstants.DebugMode()) {
                    string logsDir = NILoggerAppWindow.getOrCreateLogsDir();
                    GameContext.GetLogger(LogLevel.core)?.Log("Logs folder: " + logsDir);
                    PathUtils.OpenFile(logsDir);
                }
            }, delegate {
                return true;
            }, false);
            GameContext.locale.SetKey(ConfigConstants.Locale());
            // The value read here is overwritten, so the background ends up opaque black.
            Color backgroundColor = GameContext.MainCamera.backgroundColor;
            backgroundColor = Color.black;
            backgroundColor.a = 1.0f;
            GameContext.MainCamera.backgroundColor = backgroundColor;

            // Removal, hide and check-mark events all take the leave path, so no selector stays on
            // an entity that disappears or becomes marked.
            myLandingPlace = BaseObjectClass.build("Landing Place", true);
            myLandingPlace.listenEvents<EntityEnterHoverEvent>(delegate(EntityEnterHoverEvent evt) {
                processEnterHover(evt.myEntity);
            });
            myLandingPlace.listenEvents<EntityLeaveHoverEvent>(delegate(EntityLeaveHoverEvent evt) {
                processLeaveHover(evt.myEntity);
            });
            myLandingPlace.listenEvents<EntityRemovedEvent>(delegate(EntityRemovedEvent evt) {
                processLeaveHover(evt.myEntity);
            });
            myLandingPlace.listenEvents<EntityShowHideEvent>(delegate(EntityShowHideEvent evt) {
                if(!evt.myIsShow) {
                    processLeaveHover(evt.myEntity.getEntity());
                }
            });
            myLandingPlace.listenEvents<CheckMarkEvent>(delegate(CheckMarkEvent evt) {
                processLeaveHover(evt.targetEntity);
            });
            // This must stay the first job, because later jobs call GameContext.GetBootManager().
            addLoadingJob(() => { GameContext.SetBootManager(this); });
            // The animator registry loads before the object data, in separate jobs.
            addLoadingJob(delegate {
                AnimatorRegistry.loadRegistry();
            });
            addLoadingJob(delegate {
                AnimatorRegistry.loadObjectsData();
            });
            addLoadingJob(delegate {
                // The parking place is registered before windowManager setup runs in the next job.
                WindowManager._system_registerParkingPlace(myLandingPlace);
            });
            addLoadingJob(delegate {
                GameContext.windowManager._sys_setup();
            });
            addLoadingJob(delegate {
                // Subclass fabrics are registered first. Then the data model is built unless an
                // earlier call already built it, and shop data is loaded.
                registerAdditionalFabrics();
                getGameDataModel();
                ShopManager.loadShopData();
            });
            addLoadingJob(delegate {
                // This goes through GetBootManager, which only works because the first job set it.
                GameContext.GetBootManager().showPreloader(false);
            });
            // Runs at once on the calling thread during Start rather than as a job, so
            // culture-dependent parsing and formatting use StringUtils' culture from here on.
            System.Threading.Thread.CurrentThread.CurrentCulture = StringUtils._cultureInfo;
            addLoadingJob(delegate {
                // Loading percentages rise from 0.05 to 0.27 across these jobs. The base
                // setLoadingPercent ignores them.
                start();
                setLoadingPercent(0.05f);
            });
            addLoadingJob(delegate {
                onStartBeginProcess();
                setLoadingPercent(0.07f);
            });
            addLoadingJob(delegate {
                // The AI, evaluation and animation systems are added in this order in one job. The
                // foreground animation system follows in a later job.
                GameContext.entityEngine.addSystem(new ni.ai.b3.ThoughtSystem());
                GameContext.entityEngine.addSystem(new ni.ai.b3.PathFollowSystem());
                GameContext.entityEngine.addSystem(new LiteBackgroundEvaluationSet());
                GameContext.entityEngine.addSystem(new LiteBackgroundAnimationSystem());
                GameContext.entityEngine.addSystem(new AnimationSystem());
                GameContext.entityEngine.addSystem(new BackgroundAnimationSystem());
                setLoadingPercent(0.1f);
            });
            addLoadingJob(delegate {
                EntityTransform.LoadTransformRegistry();
                setLoadingPercent(0.13f);
            });
            addLoadingJob(delegate {
                ObjectSelector.loadRegistry();
                setLoadingPercent(0.16f);
            });
            addLoadingJob(delegate {
                DotsComponent.LoadConfig();
                setLoadingPercent(0.2f);
            });
            addLoadingJob(delegate {
                ShopManager.loadShopData();
                setLoadingPercent(0.23f);
            });
            addLoadingJob(delegate {
                // Besides adding the foreground system, this job restarts the one-second FPS
                // window at this point of loading and sets the display mode and camera saturation
                // from config.
                GameContext.entityEngine.addSystem(new ForegroundAnimationSystem());

                // Restart profiling
                Frames = 0;
                LastInterval = Time.realtimeSinceStartup;
                FutureInterval = LastInterval + UpdateInterval;

                {
                    App.Logger console = GameContext.GetLogger(LogLevel.core);
                    if(console != null) {
                        console.Log("green", "BootManager Start");
                    }
                    // In debug mode, debug stats follow the ShowFps setting and the SHOW_LOGGER
                    // flag is turned off.
                    if(ConfigConstants.DebugMode()) {
                        showDebugStats(ConfigConstants.ShowFps());
                        GameContext.SHOW_LOGGER = false;
                    }
                }
                GameContext.screenManager.ApplyDisplayMode(Screen.fullScreen, false);

                CameraUtils.setMainCameraSaturation(ConfigConstants.MainCameraSaturation());

                setLoadingPercent(0.25f);
            });
            // Renames the OS window, found by Application.productName, to the localized product
            // name; the collector's edition uses its own key. All scenes are then unloaded before
            // any level load.
            addLoadingJob(delegate {
                if(ConfigConstants.CollectorsEdition()) {
                    setWindowTitle(Application.productName, GameContext.locale.GetString(SystemStrings.str_productNameCEKey));
                } else {
                    setWindowTitle(Application.productName, GameContext.locale.GetString(SystemStrings.str_productNameKey));
                }
                GameContext.levelManager.unloadAllScenes();
                setLoadingPercent(0.27f);
            });
            addLoadingJob(delegate {
                ManuscriptEngine.loadEngineScripts();
            });
            addLoadingJob(delegate {
                // The async and network processors start only after the scripts have loaded.
                GameContext.asyncProcessor.Start();
                GameContext.networkProcessor.Start();
            });
            // These handlers keep difficulty coefficients and tutorial permissions in sync with
            // the chosen player.
            addLoadingJob(delegate {
                GameContext.eventRouter.registerListener<DifficultyChangedEvent>(onSetGameplayModeHandler);
                GameContext.eventRouter.registerListener<PlayerChangedEvent>(onChangePlayerHandler);
            });
            // The level type is set before the level load and unload handlers are registered.
            addLoadingJob(delegate {
                GameContext.levelManager.setLevelObjectType(getLevelType());

                GameContext.eventRouter.registerListener<LevelLoadedEvent>(onLevelLoadedHandler);
                GameContext.eventRouter.registerListener<LevelUnLoadedEvent>(onLevelUnLoadedHandler);
            });
            addLoadingJob(delegate {
                GameContext.audioManager.Initialize();
            });
            addLoadingJob(delegate {
                GameContext.windowManager.initialize();
                myFlyingResourcesManager.initialize();
            });
            // Called synchronously before any job runs. A subclass can still append jobs here, but
            // it must not rely on work the queued jobs do.
            onStartEndProcess();

            // Each time an EntityLinker event fires, the current gameplay coefficients are
            // serialized into the profile under the key that applyGameplayCoefficients reads.
            GameContext.eventRouter.registerListener<EntityLinker>(delegate {
                JsonSerializer model = GameplayCoefficientsManager.serialize(null);
                GameContext.userProfile.AddObject("GameplayCoefficients", model);
            });
            // The cheat initializer is constructed only if its type exists in the running
            // assemblies.
            Type managerType = Type.GetType("ni.leveleditor.CheatManagerInitializer");
            if(managerType != null) {
                Activator.CreateInstance(managerType);
            }

            // Every job is scheduled in list order with zero delay under the name "loading".
            foreach(JobCallback job in myLoadingJobs) {
                GameContext.jobProcessor.Schedule(0, job, "loading");
            }
        }

        protected virtual void onMainMenuLoaded(UIWindowBaseObject windowObject) {
        }

        /// <summary>
        /// Builds the shared loading label only once, parks it and places it at (0, -2.6, -1).
        /// Because the flag is set just before the check, every call activates the label.
        /// </summary>
        public virtual void showPreloader(bool isSavingText = false) {
            isPreloaderShowingNow = true;
            if(myLoadingText == null) {
                myLoadingText = TextObjectTMPClass.build("LoadingText", "%loading%", Str.create("TextLoading"), "Center", 1f);
                myLoadingText.myIsDarkable = false;
                myLoadingText.setActive(false);
                WindowManager.park(myLoadingText, default(Vector3));
                myLoadingText.TransformDataComponent.SetPositionXYZ(0.0f, -2.6f, -1.0f);
                myLoadingText.TransformDataComponent.ApplyChanges();
            }
            if(isPreloaderShowingNow) {
                myLoadingText.setActive(true);
            }
        }

        /// <summary>
        /// Requires showPreloader to have built the label first. Outside editor mode it also starts
        /// a 0.5 unshading tween on the level manager.
        /// </summary>
        public virtual void hidePreloader() {
            myLoadingText.setActive(false);
            isPreloaderShowingNow = false;
            if(!GameContext.EditorMode) {
                LevelManager levelManager = GameContext.levelManager;
                levelManager.createUnshadingTween(0.5f);
            }
        }

        public virtual void setLoadingPercent(float value) {
        }

        /// <summary>
        /// Tutorial scripts are removed when DebugConfig sets RemoveTutorials or
        /// checkForTutorialRemoval agrees. Otherwise, tutorial permissions are refreshed once the
        /// tutorial scripts complete.
        /// </summary>
        protected virtual void onLevelLoadedHandler(LevelLoadedEvent anEvent) {
            if(DebugConfig.getBool("RemoveTutorials", false) || checkForTutorialRemoval(anEvent) == true) {
                ManuscriptEngine.removeScriptsByType(SystemStrings.str_tutorial);
            } else {
                ManuscriptEngine.addCompletedDelegateForScriptsByType(SystemStrings.str_tutorial, delegate {
                    LogicHelper.setTutorialsPermissions();
                });
            }

            // Aligns the progress bar holder with the loaded level object's x and y.
            ProgressBarWindowControl.setProgressBarControlsHolderPosition(anEvent.levelObject.TransformDataComponent.GetX(), anEvent.levelObject.TransformDataComponent.GetY());
        }

        /// <summary>
        /// True only outside debug mode for a level already completed. Replays then drop tutorials,
        /// while debug runs keep them unless RemoveTutorials is set.
        /// </summary>
        protected virtual bool checkForTutorialRemoval(LevelLoadedEvent anEvent) {
            return !ConfigConstants.DebugMode() && LogicHelper.isLevelWasCompleted(anEvent.levelObject.getLevelNum());
        }

        /// <summary>
        /// Clears every role descriptor when a level unloads.
        /// </summary>
        protected virtual void onLevelUnLoadedHandler(LevelUnLoadedEvent anEvent) {
            GameContext.gameObjectDescriptorManager.removeAllRoles();
        }

        protected virtual void onSetGameplayModeHandler(DifficultyChangedEvent evt) {
            applyGameplayCoefficients();
        }

        /// <summary>
        /// A player with no chosen mode gets newbie saved to the profile before the difficulty is
        /// updated and the coefficients are reapplied.
        /// </summary>
        protected virtual void onChangePlayerHandler(PlayerChangedEvent evt) {
            LogicHelper.setTutorialsPermissions();
            Str gameplayMode = GameContext.userProfile.GetChosenGameplayMode();
            if(Str.isNullOrEmpty(gameplayMode)) {
                gameplayMode = SystemStrings.str_newbie;
                GameContext.userProfile.SetChosenGameplayMode(gameplayMode);
            }
            GameContext.userProfile.updateCurrentDifficulty();
            applyGameplayCoefficients();
        }

        /// <summary>
        /// When users exist, the coefficients are reset and then overlaid with the object stored
        /// under GameplayCoefficients. If nothing is stored, the reset values stay. If there are no
        /// users, nothing changes.
        /// </summary>
        private void applyGameplayCoefficients() {
            if(GameContext.userProfile.HasUsers()) {
                GameplayCoefficientsManager.reset();
                JsonSerializer coefficients = GameContext.userProfile.GetObject("GameplayCoefficients");
                if(coefficients != null) {
                    GameplayCoefficientsManager.unserialize(coefficients);
                }
            }
        }

        /// <summary>
        /// Showing adds a new DebugStats component to this object; hiding destroys the current one
        /// if there is one.
        /// </summary>
        public void showDebugStats(bool isVisible) {
            if(isVisible) {
                myDebugStats = PositionUtils.addComponent<DebugStats>(gameObject);
            } else if(myDebugStats != null) {
                BaseObject.staticDestroy(myDebugStats, 0f);
            }
        }

        public bool isDebugStatsShown() {
            return myDebugStats != null;
        }

        /// <summary>
        /// Toggles BuildVersionStats: the component is destroyed when present and added to this
        /// object when absent.
        /// </summary>
        public void toggleShowBuildVersionStats() {
            if(myBuildVersionStats != null) {
                BaseObject.staticDestroy(myBuildVersionStats, 0f);
            } else {
                myBuildVersionStats = PositionUtils.addComponent<BuildVersionStats>(gameObject);
            }
        }

        /// <summary>
        /// Fires SerializerEventOne, hides the preloader and starts the splash chain, which ends in
        /// initStartLevel.
        /// </summary>
        protected virtual void started() {
            GameContext.eventRouter.fireEvent(new SerializerEventOne());
            hidePreloader();

            initSplash1();
        }

        /// <summary>
        /// Deletes the saved data for the current level number, then plays that level again,
        /// briefing included.
        /// </summary>
        public void replayLevel() {
            LevelObject levelObject = LevelObject.getLevelObject();
            if(levelObject != null) {
                int levelNum = levelObject.getLevelNum();
                GameContext.userProfile.DeleteLevelData(levelNum);
                playLevel(levelNum.ToString());
            }
        }

        /// <summary>
        /// Plays the current number plus one. From level 7 it asks for "8", which
        /// getFilePathForLevel turns into level008. Without a level object it does nothing.
        /// </summary>
        public void playNextLevel() {
            LevelObject levelObject = LevelObject.getLevelObject();
            if(levelObject != null) {
                int str = levelObject.getLevelNum();
                str++;
                playLevel(str.ToString());
            }
        }

        /// <summary>
        /// Pads the number to three digits under levelsFolder. "7" gives Data/Levels/level007 and
        /// "42" gives level042; "123" and longer strings are used as given, and an empty string
        /// gives Data/Levels/level.
        /// </summary>
        public static Str getFilePathForLevel(string levelNum) {
            Str filePath;
            if(levelNum.Length == 2) {
                filePath = Str.create(levelsFolder + "0" + levelNum);
            } else if(levelNum.Length == 1) {
                filePath = Str.create(levelsFolder + "00" + levelNum);
            } else {
                filePath = Str.create(levelsFolder + levelNum);
            }
            return filePath;
        }

        public void playLevel(string levelNum) {
            // In debug mode with ShowComicsAndDialogs off, the level loads straight away.
            // Otherwise any briefing runs first, and the load is its continuation.
            if(ConfigConstants.DebugMode() && !DebugConfig.getBool("ShowComicsAndDialogs", true)) {
                GameContext.levelManager.loadLevelAsync(getFilePathForLevel(levelNum), 0, true, false);
                return;
            }
            loadAndRunBriefing(Str.create(levelNum), delegate {
                GameContext.levelManager.loadLevelAsync(getFilePathForLevel(levelNum), 0, true, false);
            });
        }

        /// <summary>
        /// The three debug modes: open the level editor, repeated rapid reloads, or a single play
        /// of the fast-run level. All of them need debug mode and a level number above 0; called when
        /// the main menu has loaded, only its first load starts one.
        /// </summary>
        public void tryFastRunLevel() {
            if(myFastRunTried) {
                return;
            }
            myFastRunTried = true;
            if(ConfigConstants.DebugMode() && ConfigConstants.FastRunLevelNumber() > 0) {
                if(ConfigConstants.FastRunEditor()) {
                    CheatManager.openEditor(ConfigConstants.FastRunLevelNumber().ToString(), false);
                } else if(ConfigConstants.RapidReload()) {
                    // A negative configured delay is clamped to 0 before the first reload is
                    // scheduled; rapidReloadLevel clamps its own delay the same way.
                    int reloadDelay = ConfigConstants.RapidReloadEntryPointDelay();
                    if(reloadDelay < 0) {
                        reloadDelay = 0;
                    }
                    GameContext.jobProcessor.Schedule(reloadDelay, delegate {
                        myIsRapidReloadInProgress = true;
                        rapidReloadLevel();
                    }, "firstRapidReload");
                } else {
                    GameContext.GetBootManager().playLevel(ConfigConstants.FastRunLevelNumber().ToString());
                }
            }
        }

        /// <summary>
        /// Each call plays the fast-run level and re-arms a LevelLoadedEvent listener. When the
        /// level loads, that listener calls this method again after RapidReloadDelay on
        /// gameplayProcessor. With RapidReloadCount 3, calls one to three raise the count to 3, and
        /// the third clears myIsRapidReloadInProgress. The fourth call, after that load, finds the
        /// count reached, logs completion and removes the listener. A count of 0 or less never
        /// matches, so reloads continue without end.
        /// </summary>
        private void rapidReloadLevel() {
            if(ConfigConstants.RapidReloadCount() > 0 && ConfigConstants.RapidReloadCount() == myRapidReloadCompletedCount) {
                App.Logger rapidReload = GameContext.GetLogger(LogLevel.debug);
                if(rapidReload != null) {
                    rapidReload.Log("red", "RapidReload completed after " + myRapidReloadCompletedCount);
                }
                if(myRapidReloadRestartListener != null) {
                    myRapidReloadRestartListener.unlisten();
                    myRapidReloadRestartListener = null;
                }
            } else {
                myRapidReloadCompletedCount++;
                App.Logger console = GameContext.GetLogger(LogLevel.debug);
                if(console != null) {
                    console.Log("red", "RapidReload number " + myRapidReloadCompletedCount);
                }
                if(ConfigConstants.RapidReloadCount() == myRapidReloadCompletedCount) {
                    myIsRapidReloadInProgress = false;
                }
                GameContext.GetBootManager().playLevel(ConfigConstants.FastRunLevelNumber().ToString());

                int reloadDelay = ConfigConstants.RapidReloadDelay();
                if(reloadDelay < 0) {
                    reloadDelay = 0;
                }
                // The previous listener is removed first, so one level load schedules at most one
                // next reload.
                if(myRapidReloadRestartListener != null) {
                    myRapidReloadRestartListener.unlisten();
                    myRapidReloadRestartListener = null;
                }
                // The delay comes from this call, while the count in the job name is read when the
                // level-loaded event fires.
                myRapidReloadRestartListener = GameContext.eventRouter.registerListener<LevelLoadedEvent>(delegate {
                    GameContext.gameplayProcessor.Schedule(reloadDelay, delegate {
                        rapidReloadLevel();
                    }, "RapidReload number " + myRapidReloadCompletedCount);
                });
            }
        }

        public bool isRapidReloadInProgress() {
            return myIsRapidReloadInProgress;
        }

        public JobCallback getBriefingCompletedDelegate() {
            return myBriefingCompletedDelegate;
        }

        public void setBriefingCompletedDelegate(JobCallback briefingCompletedDelegate) {
            myBriefingCompletedDelegate = briefingCompletedDelegate;
        }

        /// <summary>
        /// Looks for foreword comics named "briefing" plus windowName, for example briefing12 or
        /// briefingMap. If they exist, completed is stored in myBriefingCompletedDelegate and
        /// UIWindowBriefing is loaded by a scheduled job. Otherwise completed runs at once, before
        /// this method returns.
        /// </summary>
        protected void loadAndRunBriefing(Str windowName, JobCallback completed) {
            Str briefingName = Str.create("briefing" + windowName);
            if(Comics.getForewordComics(briefingName) != null) {
                myBriefingCompletedDelegate = completed;
                GameContext.jobProcessor.Schedule(0, delegate {
                    UIWindowBriefing.setBriefingName(briefingName);
                    GameContext.levelManager.loadWindowAsync<UIWindowBriefing>(briefingName, 0, false);
                }, "Load briefing : " + briefingName);
            } else {
                completed();
            }
        }

        public virtual LevelInfoPopup getLevelInfoPopup() {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The pause menu may open only inside a level that is not already paused by the pause
        /// window.
        /// </summary>
        protected virtual bool isCanOpenPauseMenu() {
            return LevelManager.InLevel && !TimeManager.PauseByPauseWindow;
        }

        /// <summary>
        /// Shows splash1 when it is enabled and its png or jpg exists. The path is relative, so
        /// File.Exists resolves it against the process's current directory. A disabled or missing
        /// splash passes straight to the next step.
        /// </summary>
        private void initSplash1() {
            if(ConfigConstants.ShowSplash1()) {
                if(File.Exists("Assets/Resources/Common/splash1.png") || File.Exists("Assets/Resources/Common/splash1.jpg")) {
                    SplashWindow splashWindow = SplashWindowClass.build();
                    GameContext.windowManager.addWindow(splashWindow, WindowType.Form);
                    splashWindow.showSplash("splash1");
                    // SplashTimeout is counted in milliseconds, matching how Update counts down.
                    splashTimer = ConfigConstants.SplashTimeout();
                    splashTimerMin = splashTimer * 0.9f;
                    return;
                }
            }
            initSplash2();
        }

        private void initSplash2() {
            // Zeroing the previous timer is what moves Update off that splash's branch. This also
            // holds when the step was reached by a click rather than a timeout.
            splashTimer = 0;
            if(ConfigConstants.ShowSplash2()) {
                if(File.Exists("Assets/Resources/Common/splash2.png") || File.Exists("Assets/Resources/Common/splash2.jpg")) {
                    SplashWindow splashWindow = SplashWindowClass.build();
                    GameContext.windowManager.addWindow(splashWindow, WindowType.Form);
                    splashWindow.showSplash("splash2");
                    splashTimer2 = ConfigConstants.SplashTimeout();
                    splashTimerMin = splashTimer2 * 0.9f;
                    return;
                }
            }
            initSplash3();
        }

        private void initSplash3() {
            // Zeroing the previous timer here moves Update off splash 2's branch.
            splashTimer2 = 0;
            if(ConfigConstants.ShowSplash3()) {
                if(File.Exists("Assets/Resources/Common/splash3.png") || File.Exists("Assets/Resources/Common/splash3.jpg")) {
                    SplashWindow splashWindow = SplashWindowClass.build();
                    GameContext.windowManager.addWindow(splashWindow, WindowType.Form);
                    splashWindow.showSplash("splash3");
                    splashTimer3 = ConfigConstants.SplashTimeout();
                    splashTimerMin = splashTimer3 * 0.9f;
                    return;
                }
            }
            initSplash4();
        }

        private void initSplash4() {
            // Zeroing the previous timer here moves Update off splash 3's branch.
            splashTimer3 = 0;
            if(ConfigConstants.ShowSplash4()) {
                if(File.Exists("Assets/Resources/Common/splash4.png") || File.Exists("Assets/Resources/Common/splash4.jpg")) {
                    SplashWindow splashWindow = SplashWindowClass.build();
                    GameContext.windowManager.addWindow(splashWindow, WindowType.Form);
                    splashWindow.showSplash("splash4");
                    splashTimer4 = ConfigConstants.SplashTimeout();
                    splashTimerMin = splashTimer4 * 0.9f;
                    return;
                }
            }
            initStartLevel();
        }

        private void initStartLevel() {
            splashTimer4 = 0;
            // Stops with the given message when no start level is configured.
            Guard.NullLocalVariable(ConfigConstants.StartLevel(), "Please, setup startLevel scene in Assets/Resources/Common/Config/sysConfig.txt file");
            loadStartLevel();
        }

        /// <summary>
        /// The collector's edition loads its own start level and passes 1 instead of 0 as the
        /// second argument.
        /// </summary>
        protected virtual void loadStartLevel() {
            if(ConfigConstants.CollectorsEdition()) {
                GameContext.levelManager.loadLevelOrWindow(ConfigConstants.StartLevelCollectorsEdition(), 1);
            } else {
                GameContext.levelManager.loadLevelOrWindow(ConfigConstants.StartLevel(), 0);
            }
        }

        public virtual void Update() {
            // Counts this frame toward the current one-second FPS window.
            Frames++;

            if(Time.realtimeSinceStartup > FutureInterval) {
                // For example, 62 frames over 1.03 s of real time give Fps of about 60.2. The
                // counter and window then restart.
                Fps = Frames / (Time.realtimeSinceStartup - LastInterval);
                Frames = 0;
                LastInterval = Time.realtimeSinceStartup;
                FutureInterval = Time.realtimeSinceStartup + UpdateInterval;

                if(myDebugStats != null) {
                    myDebugStats.onFutureIntervalUpdated();
                }
            }

            Trigger.syncCheckTriggers();

            if(myCheckSplashes) {
                // Only the first splash with a positive timer advances each frame. It ends on
                // timeout, or on any click once its remaining time drops below splashTimerMin.
                if(splashTimer > 0) {
                    splashTimer -= Time.deltaTime * 1000;
                    if(splashTimer <= 0 || (splashTimer < splashTimerMin && GameContext.windowManager.isAnyClicked())) {
                        initSplash2();
                    }
                } else if(splashTimer2 > 0) {
                    splashTimer2 -= Time.deltaTime * 1000;
                    if(splashTimer2 <= 0 || (splashTimer2 < splashTimerMin && GameContext.windowManager.isAnyClicked())) {
                        initSplash3();
                    }
                } else if(splashTimer3 > 0) {
                    splashTimer3 -= Time.deltaTime * 1000;
                    if(splashTimer3 <= 0 || (splashTimer3 < splashTimerMin && GameContext.windowManager.isAnyClicked())) {
                        initSplash4();
                    }
                } else if(splashTimer4 > 0) {
                    splashTimer4 -= Time.deltaTime * 1000;
                    if(splashTimer4 <= 0 || (splashTimer4 < splashTimerMin && GameContext.windowManager.isAnyClicked())) {
                        initStartLevel();
                    }
                }
            }

            // The shared engines tick every frame after splash handling: game context, hover
            // state, tweens, then scripts.
            GameContext.Tick();
            EntityHoverState.update();

            // Update the tweener
            TweenEngine.update();
            ManuscriptEngine.update();

            // When the visible rectangle changes, for example through a window resize or a camera
            // move or zoom, the new corners are cached and the display mode is reapplied.
            Vector3 rightTop = GameContext.MainCamera.ScreenToWorldPoint(new Vector3(Screen.width, Screen.height));
            Vector3 leftBottom = GameContext.MainCamera.ScreenToWorldPoint(Vector3.zero);
            if(rightTop != myRightTopPoint || leftBottom != myLeftBottomPoint) {
                myRightTopPoint = rightTop;
                myLeftBottomPoint = leftBottom;
                GameContext.screenManager.ApplyDisplayMode(Screen.fullScreen, true);
            }
        }

        public void HandleException(string condition, string stackTrace, LogType type) {
        }

        /// <summary>
        /// Forwards application pause to TimeManager.
        /// </summary>
        void OnApplicationPause(bool pause) {
            TimeManager.SetPauseByApplicationPause(pause);
        }

        /// <summary>
        /// Losing focus pauses game time and audio; regaining focus resumes both.
        /// </summary>
        void OnApplicationFocus(bool hasFocus) {
            TimeManager.SetPauseByApplicationFocus(!hasFocus);
            GameContext.audioManager.SetGlobalPause(!hasFocus);
        }

        /// <summary>
        /// The first call builds the model; later calls return the same instance.
        /// </summary>
        public DataModel getGameDataModel() {
            if(myDataModel == null) {
                prepareGameResourcesInformation();
            }
            return myDataModel;
        }

        /// <summary>
        /// The cast throws InvalidCastException when the model is not a T.
        /// </summary>
        public T getGameDataModel<T>() where T : DataModel {
            return (T)getGameDataModel();
        }

        public virtual bool openCraftWindow() {
            return false;
        }

        /// <summary>
        /// Order matters: balance coefficients load first, then the subclass creates the model, the
        /// model reads its files, and the subclass post-processes it.
        /// </summary>
        public void prepareGameResourcesInformation() {
            GameplayCoefficientsManager.loadBalanceCoefficients();
            myDataModel = createDataModel();
            myDataModel.loadFromFiles();
            onProcessDataModel(myDataModel);
        }

        /// <summary>
        /// Plays the comics unless debug mode has ShowComicsAndDialogs off or the comics is null;
        /// in those cases completed runs at once. With isFinal, the frame popup is destroyed before
        /// completed runs.
        /// </summary>
        protected void processComics(Comics comics, bool isFinal, JobCallback completed) {
            myCurrentComics = comics;
            if(!ConfigConstants.DebugMode() || DebugConfig.getBool("ShowComicsAndDialogs", true)) {
                if(myCurrentComics != null) {
                    myCurrentComics.onComplete(delegate {
                        if(isFinal) {
                            myCurrentComics.destroyFramePopup();
                        }
                        completed();
                    });
                    myCurrentComics.start();
                    return;
                }
            }
            completed();
        }

        /// <summary>
        /// Skips dialogs already seen in the current level. Normally any seen dialog completes at
        /// once. In a TimeManagerLevel, a seen dialog is skipped only when the level was loaded
        /// from a snapshot.
        /// </summary>
        public void processDialog(DialogControl dialogControl, JobCallback completed) {
            LevelObject levelObject = LevelObject.getLevelObject();
            if(levelObject != null) {
                Str levelName = levelObject.getWindowName();

                // The cast below requires a TimeManagerLevel to be an EELevelObject.
                bool isDebugLoadRules = levelObject is TimeManagerLevel;

                if(dialogControl != null) {
                    Str dialogName = dialogControl.getName();
                    UserProfileManager userProfile = GameContext.userProfile;

                    bool wasWatched = userProfile.HasSeenDialog(levelName, dialogName);

                    if(isDebugLoadRules) {
                        if(((EELevelObject)levelObject).IsLoadedFromSnapshot && wasWatched) {
                            App.Logger debug = GameContext.GetLogger(LogLevel.debug);
                            if(debug != null) {
                                debug.Log("red", "Диалог был просмотрен.Имя диалога=" + dialogName);
                            }
                            completed();
                            return;
                        }
                    } else if(wasWatched) {
                        App.Logger debug = GameContext.GetLogger(LogLevel.debug);
                        if(debug != null) {
                            debug.Log("red", "Диалог был просмотрен.Имя диалога=" + dialogName);
                        }
                        completed();
                        return;
                    }

                    // The dialog is marked seen before it starts, so an interrupted dialog still
                    // counts as seen.
                    userProfile.MarkDialogSeen(levelName, dialogName);
                }
            }
            // An unfinished previous dialog is finished before the new one takes its place.
            if(myCurrentDialogControl != null && !myCurrentDialogControl.myIsFinished) {
                myCurrentDialogControl.finish();
                myCurrentDialogControl = null;
            }
            myCurrentDialogControl = dialogControl;
            if(myCurrentDialogControl != null) {
                // completed is attached as a finish delegate, so it runs when this dialog
                // finishes.
                myCurrentDialogControl.addFinishDelegate(delegate {
                    completed();
                });
                // In debug mode with ShowComicsAndDialogs off, the dialog is finished at once and
                // cleared instead of played. A null dialog goes straight to completed.
                if(!ConfigConstants.DebugMode() || DebugConfig.getBool("ShowComicsAndDialogs", true)) {
                    myCurrentDialogControl.resetCurrentFrame();
                    myCurrentDialogControl.start(true);
                } else {
                    myCurrentDialogControl.finish();
                    myCurrentDialogControl = null;
                }
            } else {
                completed();
            }
        }

        /// <summary>
        /// Editor mode skips the comics. Otherwise they play as final, so their frame popup is
        /// removed.
        /// </summary>
        public void processComics(Comics comics, JobCallback completed) {
            if(GameContext.EditorMode) {
                completed();
            } else {
                processComics(comics, true, completed);
            }
        }

        /// <summary>
        /// A foreword plays the comics first, then the dialog. Since isFinal is false, the comics
        /// frame popup is not destroyed before the dialog starts.
        /// </summary>
        public void processForeword(Str levelName, JobCallback completed) {
            if(GameContext.EditorMode) {
                completed();
            } else {
                Comics comics = Comics.getForewordComics(levelName);
                DialogControl forewordDialogControl = DialogControl.getForewordDialog(levelName);
                processComics(comics, false, delegate {
                    processDialog(forewordDialogControl, delegate {
                        completed();
                    });
                });
            }
        }

        /// <summary>
        /// An afterword reverses the order: the dialog plays first, then the comics with isFinal
        /// true, so the frame popup is removed before completed runs.
        /// </summary>
        public void processAfterword(Str levelName, JobCallback completed) {
            if(GameContext.EditorMode) {
                completed();
            } else {
                Comics comics = Comics.getAfterwordComics(levelName);
                DialogControl afterwordDialog = DialogControl.getAfterwordDialog(levelName);
                processDialog(afterwordDialog, delegate {
                    processComics(comics, true, delegate {
                        completed();
                    });
                });
            }
        }

        /// <summary>
        /// These source constant getters throw until a subclass overrides them.
        /// </summary>
        public virtual int getIntSourceConstant(string key) {
            throw new NotImplementedException("Please, override method");
        }

        public virtual float getFloatSourceConstant(string key) {
            throw new NotImplementedException("Please, override method");
        }

        public virtual bool getBoolSourceConstant(string key) {
            throw new NotImplementedException("Please, override method");
        }

        public virtual Str getStrSourceConstant(string key) {
            throw new NotImplementedException("Please, override method");
        }

        /// <summary>
        /// By default work time is not scaled for any entity.
        /// </summary>
        public virtual float getWorkTimeCoeff(Entity targetEntity) {
            return 1;
        }

        /// <summary>
        /// Opens the main menu for the running edition.
        /// </summary>
        public virtual void openMainMenuWindow() {
            GameContext.levelManager.loadLevelOrWindow(ConfigConstants.CollectorsEdition() ? str_DataWindows_mainMenuCollector : str_DataWindows_mainMenuStandard, 0);
        }

        public virtual ConfirmationWindowBase createConfirmationWindow() {
            return ConfirmationWindowClass<ConfirmationWindowBase>.create(null);
        }

        /// <summary>
        /// tryToChangePlayer uses this info window to report a profile that failed to load.
        /// </summary>
        public virtual ConfirmationWindowBase createInfoWindow() {
            return ConfirmationWindowClass<InfoWindow>.create(SystemStrings.str_sysConfirmationWindow);
        }

        public virtual INotificationMessageWindow createNotificationWindow() {
            return null;
        }

        public virtual void openChangePlayerWindow(bool hasPlayers) {
        }

        public virtual void openOptionsWindow() {
            throw new NotImplementedException("openOptionsWindow");
        }

        /// <summary>
        /// Records this map as the last one entered, for returnToMap. On the first visit per
        /// profile, briefingMap plays and MAP_COMICS_PLAYED is set only once it completes. Later
        /// visits, or debug mode with comics off, load the map directly.
        /// </summary>
        public void openMap() {
            GameContext.userProfile.SetString(SystemStrings.str_lastMapEntered.String, str_DataWindows_map.String);
            if(GameContext.userProfile.GetBoolOrDefault("MAP_COMICS_PLAYED", false) || ConfigConstants.DebugMode() && !DebugConfig.getBool("ShowComicsAndDialogs", true)) {
                GameContext.levelManager.loadLevelOrWindow(str_DataWindows_map, 0);
                return;
            }
            loadAndRunBriefing(Str.create("Map"), delegate {
                GameContext.userProfile.SetBool("MAP_COMICS_PLAYED", true);
                GameContext.levelManager.loadLevelOrWindow(str_DataWindows_map, 0);
            });
        }

        /// <summary>
        /// Works like openMap, using mapExtra, briefingMapExtra and EXTRA_MAP_COMICS_PLAYED.
        /// </summary>
        public void openExtraMap() {
            GameContext.userProfile.SetString(SystemStrings.str_lastMapEntered.String, str_DataWindows_mapExtra.String);
            if(GameContext.userProfile.GetBoolOrDefault("EXTRA_MAP_COMICS_PLAYED", false) || ConfigConstants.DebugMode() && !DebugConfig.getBool("ShowComicsAndDialogs", true)) {
                GameContext.levelManager.loadLevelOrWindow(str_DataWindows_mapExtra, 0);
                return;
            }
            loadAndRunBriefing(Str.create("MapExtra"), delegate {
                GameContext.userProfile.SetBool("EXTRA_MAP_COMICS_PLAYED", true);
                GameContext.levelManager.loadLevelOrWindow(str_DataWindows_mapExtra, 0);
            });
        }

        public static void openDebugMap() {
            DebugWindowProvider.GetWindow().showWindow();
        }

        /// <summary>
        /// Reopens the last map entered, or the standard map if none was recorded.
        /// </summary>
        public static void returnToMap() {
            GameContext.levelManager.loadLevelOrWindow(GameContext.userProfile.GetStrOrDefault(SystemStrings.str_lastMapEntered.String, str_DataWindows_map), 0);
        }

        public virtual void openAchievesWindow() {
        }

        public virtual void openExtraBoxWindow() {
        }

        public virtual BaseDialogWindow createDialogWindow() {
            throw new NotImplementedException("BaseDialogWindow not implemented");
        }

        /// <summary>
        /// Adds an HsbaEffect only when the camera is ready and the current user's saved saturation
        /// is non-zero. The saturation goes into the vector's second component, and the fourth is
        /// 1.
        /// </summary>
        public static void loadCameraFilterIfNecessary() {
            if(GameContext.isCameraReady()) {
                float saturation = GameContext.userProfile.GetUserFloat(GameContext.userProfile.GetCurrentUserIndex(), "HSBA.saturation", 0.0f);
                if(NIMathUtils.notZero(saturation)) {
                    HsbaEffect filter = PositionUtils.addComponent<HsbaEffect>(GameContext.MainCamera.gameObject);
                    filter._HSLAAdjust = new Vector4(0, saturation, 0, 1);
                    filter.enabled = true;
                    filter.updateCameraShader();
                }
            }
        }

        /// <summary>
        /// Removes every selector for the entity, the left-click bubble listeners on its base
        /// object and its description text. The EntityTransform component must exist, because it is
        /// used without a null check.
        /// </summary>
        public static void unbindHandler(Entity entity) {
            ObjectSelector.removeAllSelectsForEntity(entity);
            entity.getComponent<EntityTransform>(EntityTransform.index).GetBaseObject().clearBubbleListeners(EventDispatcher._leftClickEvent);

            BlackboardComponent blackboard = entity.getComponent<BlackboardComponent>(BlackboardComponent.index);
            if(blackboard != null) {
                blackboard.RemoveValue(SystemStrings.str_descriptionText);
            }
        }

        /// <summary>
        /// The base version logs an error and returns null.
        /// </summary>
        public virtual SpeedProvider getSpeed(Str role) {
            GameContext.GetErrorLogger(LogLevel.error)?.Log("getSpeed not implemented");
            return null;
        }

        public virtual SpeedProvider myJobSpeedCoeff(Str role) {
            GameContext.GetErrorLogger(LogLevel.error)?.Log("myJobSpeedCoeff not implemented");
            return null;
        }

        /// <summary>
        /// For each character of this role type, the registered callback sets its job speed
        /// coefficient from the boot manager and its role on SpeedComponent. Missing components are
        /// skipped.
        /// </summary>
        public static void registerCharacterRoleTypeHandler(Str roleType) {
            GameContext.gameObjectDescriptorManager.registerRoleTypeHandler(roleType, delegate(Entity character, Str role) {
                setJobSpeedCoeff(character, role);
                setSpeed(character, role);
            });
        }

        private static void setJobSpeedCoeff(Entity character, Str role) {
            UnitWorkComponent component = character.getComponent<UnitWorkComponent>(UnitWorkComponent.index);
            if(component != null) {
                // Uses the current boot manager's override; the base myJobSpeedCoeff logs an error
                // and returns null.
                component.myJobSpeedCoeff = GameContext.GetBootManager().myJobSpeedCoeff(role);
            }
        }

        private static void setSpeed(Entity character, Str role) {
            SpeedComponent component = character.getComponent<SpeedComponent>(SpeedComponent.index);
            if(component != null) {
                component.SetRole(role);
            }
        }

        public virtual int getNewbieMode3StarsExtraTime() {
            return 35000;
        }

        public virtual LevelUIBase getLevelMainUIWindow() {
            throw new NotImplementedException();
        }

        public virtual LevelUIBase getBaseLevelMainUIWindow() {
            throw new NotImplementedException();
        }
    }
}
