/*
 * Holds the game's process-wide services as static fields. They are built in declaration order
 * when the class is first touched, after which the static constructor loads the logger config and
 * registers the level-time and tutorial variables. Per-frame work goes through Tick, which runs
 * tick listeners, advances time and level time, then updates the window manager, both job
 * processors, the entity engine and the display checks in that order. Channel loggers are created
 * lazily, shared, and null while logging is off. Save paths, the main camera and font styles are
 * computed on first use and cached.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Animation2;
using App.Processing;
using Collections;
using Components;
using Core;
using Events;
using Spots;
using UnityEngine;
using ni.animation;
using ni.events;
using ni.utils.calc;
using ni.ai.b3;
using ni.utils.log;
using ni.utils.log.ui;
using ni.algo.graph;
using ni.game.based;
using ni.game.logic;
using ni.core;
using ni.terrain;
using ni.ui;
using ni.ui.cursor;
using ni.ui.shortcuts;
using ni.serialization;
using ni.utils.str;

namespace App
{
    public static class GameContext
    {
        /// <summary>
        /// Starts true so loggers work inside the static constructor; SetLogEnabled changes it
        /// together with Unity's logger flag.
        /// </summary>
        private static bool myLogEnabled = true;
        private static readonly LoggerSet myCommonLogger = new LoggerSet(Str.Empty);
        /// <summary>
        /// Channel loggers made on demand and keyed by channel; GetLoggerSet guards every access
        /// with a lock on this dictionary.
        /// </summary>
        private static readonly Dictionary<Str, LoggerSet> myChannelLoggers = new Dictionary<Str, LoggerSet>();
        /// <summary>
        /// Each channel has one LoggerSet, made on first use; a null channel is the common one.
        /// While logging is off they return null, so callers' ?. skip building the message.
        /// </summary>
        public static Logger GetLogger(Str channel = null) {return myLogEnabled ? GetLoggerSet(channel).GetMessageLogger() : null;}
        /// <summary>
        /// Gives the same result as GetLogger: the channel's message-severity logger.
        /// </summary>
        public static Logger GetChannelLogger(Str channel = null) {return myLogEnabled ? GetLoggerSet(channel).GetMessageLogger() : null;}
        public static Logger GetWarningLogger(Str channel = null) {return myLogEnabled ? GetLoggerSet(channel).GetWarningLogger() : null;}
        public static Logger GetErrorLogger(Str channel = null) {return myLogEnabled ? GetLoggerSet(channel).GetErrorLogger() : null;}

        /// <summary>
        /// The check and the add both run under the lock, so two first callers cannot both add a
        /// channel, which would make Dictionary.Add throw on the duplicate key.
        /// </summary>
        private static LoggerSet GetLoggerSet(Str channel)
        {
            if (channel == null)
            {
                return myCommonLogger;
            }
            lock (myChannelLoggers)
            {
                LoggerSet loggers;
                if (!myChannelLoggers.TryGetValue(channel, out loggers))
                {
                    loggers = new LoggerSet(channel);
                    myChannelLoggers.Add(channel, loggers);
                }
                return loggers;
            }
        }
        /// <summary>
        /// Cleared by DisablePostProcessing and never set back in this class.
        /// </summary>
        private static bool USE_POST_PROCESSING = true;
        /// <summary>
        /// Assigned in the static constructor once logicManager exists. It holds milliseconds,
        /// since Tick adds delta seconds times 1000.
        /// </summary>
        private static readonly CalcVar levelTime;
        /// <summary>
        /// Read once, during type initialization; ReadBuildVersion supplies the fallback strings.
        /// </summary>
        public static readonly string buildVersion = ReadBuildVersion();
        public static bool TEXT_INPUT_MODE = false;
        public static bool SHOW_LOGGER = false;
        public static string COMPANY_NAME = "COMPANY_NAME";
        public static string PRODUCT_NAME = "PRODUCT_NAME";
        /// <summary>
        /// Null means not yet computed. ApplicationSavesPath fills it, SetApplicationSavesPath
        /// overrides it, and setting it to null makes the getter rebuild it.
        /// </summary>
        private static string _APPLICATION_SAVES_PATH;
        public static readonly EventRouter eventRouter = new EventRouter();
        /// <summary>
        /// Initializers run in textual order, so eventRouter above already exists when
        /// CreateEntityEngine registers its listener.
        /// </summary>
        public static readonly EntityEngine entityEngine = CreateEntityEngine();
        /// <summary>
        /// ReportException reads errorManager only when called, so passing it here works even
        /// though errorManager is initialized further down.
        /// </summary>
        public static readonly JobProcessor jobProcessor = new JobProcessor(false, ReportException);
        public static readonly JobProcessor gameplayProcessor = new JobProcessor(true, ReportException);
        public static readonly AsyncProcessor asyncProcessor = new AsyncProcessor(ReportException);
        public static readonly AsyncProcessor networkProcessor = new AsyncProcessor(ReportException);
        public static readonly AudioManager audioManager = new AudioManager();
        public static readonly ResourceManager resourceManager = new ResourceManager();
        public static readonly LevelManager levelManager = new LevelManager();
        public static readonly IPropertyStore locale = CreateLocale();
        public static readonly LogicManager logicManager = new LogicManager();
        public static readonly LogicManager globalLogicManager = new LogicManager();
        public static readonly ShortcutManager shortcutManager = new ShortcutManager();
        public static readonly WindowManager windowManager = new WindowManager();
        public static readonly UserProfileManager userProfile = new UserProfileManager();
        public static readonly ErrorManager errorManager = new ErrorManager();
        public static readonly DisplayManager screenManager = new DisplayManager();
        public static readonly CursorManager cursorManager = new CursorManager();
        public static readonly GameObjectDescriptorManager gameObjectDescriptorManager = new GameObjectDescriptorManager();
        public static readonly PathFinderServer pathFinder = new PathFinderServer(ReportException);
        public static readonly AIEngine aiEngine = new AIEngine();
        public static readonly TerrainManager terrainManager = new TerrainManager();
        private static BaseBootManager myBootManager;
        /// <summary>
        /// Initial capacity is 8; Tick walks the list from the end.
        /// </summary>
        private static readonly ItemList<ActionHandler> myTickListeners = new ItemList<ActionHandler>(8);
        private static Camera myMainCamera;
        private static bool myEditorMode;
        private static bool myDebugMode;
        private static bool myClickDebug;
        private static bool myMeshAnimatorEditor;
        private static bool myInitTutorial;
        private static FontStyleRegistry fontStyles;

        /// <summary>
        /// Runs after all the field initializers above, so logicManager and the loggers are ready.
        /// </summary>
        static GameContext()
        {
            // Any exception from CheatMode is swallowed and startup continues.
            try
            {
                ConfigConstants.CheatMode();
                ConfigConstants.CheatMode();
            }
            catch (System.Exception)
            {
            }

            try
            {
                TextAsset configAsset = Resources.Load<TextAsset>("Common/Config/loggerConfig");
                // A missing asset is turned into FileNotFoundException so it reaches the same
                // handler as a missing file; other exceptions are not caught here.
                if (configAsset == null) throw new System.IO.FileNotFoundException();
                JsonSerializer serializer = new JsonSerializer();
                serializer.unSerialize(configAsset.text);
                Events.LoggerConfig loggerConfig = new Events.LoggerConfig();
                loggerConfig.unSerialize(serializer);
                NILogger.setConfig(loggerConfig);
            }
            catch (System.IO.DirectoryNotFoundException)
            {
                // Logging works here because myLogEnabled starts true and the logger fields were
                // initialized first.
                GetChannelLogger(LogLevel.core)?.Log("red", "Directory for configs not found: " + ProjectPaths.LoggerConfigPath());
            }
            catch (System.IO.FileNotFoundException)
            {
                GetChannelLogger(LogLevel.core)?.Log("red", "Logger config file not found: " + ProjectPaths.LoggerConfigPath());
            }
            // Level time and both tutorial flags start at 0.
            levelTime = logicManager.addVariableFloat(Str.create("levelTime"), Str.create("time"), 0);
            logicManager.addVariableInt(SystemStrings.str_IsTutorialActive, Str.create("tutorial"), 0);
            logicManager.addVariableInt(SystemStrings.str_IsGamePlayStarted, Str.create("tutorial"), 0);
        }

        public static void DisablePostProcessing()
        {
            // The flag is cleared before the effect is removed, so IsPostProcessingEnabled reports
            // false even when the camera has no effect.
            USE_POST_PROCESSING = false;
            // Going through MainCamera fetches and sets up the camera if it is not cached yet.
            Coloring.HsbaEffect componentInChildren = MainCamera.GetComponent<Coloring.HsbaEffect>();
            if (componentInChildren != null)
            {
                BaseObject.staticDestroy(componentInChildren);
            }
        }

        public static bool IsPostProcessingEnabled()
        {
            return USE_POST_PROCESSING;
        }

        private static string ReadBuildVersion()
        {
            // There are two fallbacks: "no info" when the file is missing or fails validation, and
            // "<no info>" when it lacks the build.version key.
            JsonSerializer versionInfo = JsonSerializer.createFromCommonTextFile(Str.create("Config/build.version"), false);
            if (versionInfo != null && versionInfo.validate())
            {
                return versionInfo.getString("build.version", "<no info>");
            }

            return "no info";
        }
        
        public static string ApplicationSavesPath
        {
            get
            {
                // Built once from AppData (created if absent, with backslashes turned into
                // slashes), then publisher, developer, project and an edition folder. For AppData
                // C:\Data outside the collectors edition this gives
                // C:/Data/<publisher>/<developer>/<project>/SE.
                if (_APPLICATION_SAVES_PATH == null)
                {
                    string relativePath = "/" + ConfigConstants.PublisherName().String + "/" + ConfigConstants.DeveloperName().String + "/" + ConfigConstants.ProjectName().String;
                    relativePath += ConfigConstants.CollectorsEdition() ? "/CE" : "/SE";
                    _APPLICATION_SAVES_PATH = Environment
                        .GetFolderPath(Environment.SpecialFolder.ApplicationData, Environment.SpecialFolderOption.Create)
                        .Replace("\\", "/");
                    _APPLICATION_SAVES_PATH += relativePath;
                }

                return _APPLICATION_SAVES_PATH;
            }
        }

        public static void SetApplicationSavesPath(string path)
        {
            _APPLICATION_SAVES_PATH = path;
        }

        /// <summary>
        /// This and the other directory helpers re-read ApplicationSavesPath on each call, so an
        /// override through SetApplicationSavesPath reaches all of them.
        /// </summary>
        public static string GetCheckPointsSavesPath()
        {
            return ApplicationSavesPath + "/" + "checkPointsSaves";
        }

        public static string GetDebugReportsPath()
        {
            return ApplicationSavesPath + "/" + "debug_reports";
        }

        private static GameWorld CreateEntityEngine()
        {
            GameWorld world = new GameWorld(2048, 4096);
            // When an entity is removed, its scene object goes too. Any missing piece (not a
            // Core.Entity, no transform, no BaseObject) stops the cleanup before anything is
            // destroyed.
            eventRouter.registerListener<EntityRemovedEvent>(delegate(EntityRemovedEvent releaseEvent)
            {
                Core.Entity entity;

                if ((entity = releaseEvent.myEntity as Core.Entity) == null) return;

                EntityTransform entityTransform = entity.getComponent<EntityTransform>(EntityTransform.index);
                if (entityTransform == null) return;

                BaseObject baseObject = entityTransform.GetBaseObject();
                if (baseObject == null) return;

                GameObjectDescriptorComponent descriptor = entity.getComponent<GameObjectDescriptorComponent>(GameObjectDescriptorComponent.index);
                // Pending unit work on the entity is cancelled and its descriptor binding dropped
                // before the object is destroyed.
                if (descriptor != null)
                {
                    ni.game.logic.workqueue.UnitWorkQueue.tryCancelWorkOnItem(entity);
                    descriptor.GetGameObjectDescriptor().unbind(entity);
                }

                BlackboardComponent blackboard = entity.getComponent<BlackboardComponent>(BlackboardComponent.index);
                if (blackboard != null)
                {
                    // Unregisters the entity's blackboard name so that lookups by that name stop
                    // finding it.
                    BlackboardComponent.RemoveNamedEntity(blackboard.GetName(), entity);
                }

                baseObject.destroy();
            });
            return world;
        }

        public static Camera MainCamera
        {
            get
            {
                // Unity's == null is also true for a destroyed camera, so a replaced main camera
                // is fetched again. If Camera.main is null here, the next line throws;
                // isCameraReady lets callers check first.
                if (myMainCamera == null)
                {
                    myMainCamera = Camera.main;
                    // The colour is parsed from a hex string, and the solid-colour clear makes it
                    // the background.
                    myMainCamera.backgroundColor = StringUtils.fromHex("314D79");
                    myMainCamera.clearFlags = CameraClearFlags.SolidColor;
                }

                return myMainCamera;
            }
        }
        
        /// <summary>
        /// One instance is reused for every post, so a listener that keeps the event sees its
        /// message overwritten by the next post; read myMessage during the callback.
        /// </summary>
        public class StatusMessageEvent : AbstractEvent
        {
            private static readonly StatusMessageEvent myInstance = new StatusMessageEvent();
            public string myMessage;

            public static void Post(string message)
            {
                myInstance.myMessage = message;
                eventRouter.fireEvent(myInstance);
            }
        }

        public static void BreakIntoDebugger()
        {
            Debugger.Break();
        }

        public static bool EditorMode
        {
            get { return myEditorMode; }
        }

        public static void SetEditorMode(bool value)
        {
            bool previous = myEditorMode;
            myEditorMode = value;
            // Listeners hear only real changes; setting the same value fires nothing.
            if (value != previous)
            {
                eventRouter.fireEvent(new WindowStateEvent());
            }
        }

        public static bool DebugMode
        {
            get { return myDebugMode; }
        }

        public static void SetDebugMode(bool value)
        {
            bool previous = myDebugMode;
            myDebugMode = value;
            // As with editor mode, the event fires only when the value changes.
            if (value != previous)
            {
                eventRouter.fireEvent(new DebugModeChangedEvent());
            }
        }

        public static void PostStatusMessage(string message)
        {
            StatusMessageEvent.Post(message);
        }

        /// <summary>
        /// Touching any member runs the static constructor, which makes every manager; the boot
        /// calls this first so that this happens at a known point.
        /// </summary>
        public static void init()
        {
        }

        /// <summary>
        /// The first line of the log: the product and its build.
        /// </summary>
        public static string getStartupMessage()
        {
            // Reads buildVersion, which was already set during type initialization.
            return PRODUCT_NAME + " " + buildVersion;
        }

        /// <summary>
        /// True while the loading screen shows: from showPreloader until hidePreloader.
        /// </summary>
        public static bool IsLoading()
        {
            return BaseBootManager.isPreloaderShowingNow;
        }

        /// <summary>
        /// Running with no graphics device, as in batch mode.
        /// </summary>
        public static bool nogui()
        {
            return Application.isBatchMode;
        }

        public static bool isMobilePlatform()
        {
            return Application.isMobilePlatform;
        }

        public static bool isCameraReady()
        {
            return Camera.main != null;
        }

        /// <summary>
        /// Click debugging: the debug menu's probe checkbox sets it.
        /// </summary>
        public static bool isClickDebug()
        {
            return myClickDebug;
        }

        public static void setClickDebug(bool clickDebug)
        {
            myClickDebug = clickDebug;
        }

        public static bool isMeshAnimatorEditor()
        {
            return myMeshAnimatorEditor;
        }

        public static void setMeshAnimatorEditor(bool value)
        {
            myMeshAnimatorEditor = value;
        }

        /// <summary>
        /// Set when the level editor opens, so the tutorial starts afresh.
        /// </summary>
        public static void setInitTutorial(bool value)
        {
            myInitTutorial = value;
        }

        /// <summary>
        /// The home base level is the current level.
        /// </summary>
        public static bool isMainBase()
        {
            return LevelObject.getLevelObject() is rescueteam.RescueTeamBaseLevel;
        }

        /// <summary>
        /// Whether terrain is gathered from the entity engine alone instead of from the level's
        /// layers. No mode of this game sets it: levels always have their layers.
        /// </summary>
        public static bool isEcs()
        {
            return false;
        }

        /// <summary>
        /// The level editor's panel, while the level editor is open; null otherwise.
        /// </summary>
        public static AnimatorPartsEditor.LevelEditorWindow getCurrentLevelEditorWindow(Str name)
        {
            return AnimatorPartsEditor.LevelEditorMainWindow.myMainPanel;
        }

        public static string GetProfilesDirectory()
        {
            return ApplicationSavesPath + "/" + "profiles";
        }

        public static string GetLevelDataDirectory()
        {
            return ApplicationSavesPath + "/" + "levels";
        }

        public static void AddTickListener(ActionHandler listener)
        {
            // Listeners run at the start of every Tick, last added first.
            myTickListeners.add(listener);
        }

        public static void RemoveTickListener(ActionHandler listener)
        {
            myTickListeners.Remove(listener);
        }

        private static IPropertyStore CreateLocale()
        {
            return new LocaleManager();
        }

        public static void SetBootManager(BaseBootManager bootManager)
        {
            myBootManager = bootManager;
        }

        public static BaseBootManager GetBootManager()
        {
            return myBootManager;
        }

        /// <summary>
        /// Casts the stored boot manager. A null one comes back as null; a boot manager of another
        /// type throws InvalidCastException.
        /// </summary>
        public static T GetBootManager<T>() where T : BaseBootManager { return (T) myBootManager; }

        /// <summary>
        /// Loaded on first access and cached until ResetFontStyles clears it.
        /// </summary>
        public static FontStyleRegistry FontStyles {get {if (fontStyles == null){fontStyles = LoadFontStyles();}return fontStyles;}}

        public static void ResetFontStyles()
        {
            fontStyles = null;
        }

        private static FontStyleRegistry LoadFontStyles()
        {
            var registry = new FontStyleRegistry();

            // Both files feed the same registry, fontStyles first and then engineFontStyles. A
            // file that cannot be loaded is skipped; with neither, the registry is returned as
            // constructed.
            var res = JsonSerializer.createFromCommonTextFile(Str.create("Config/fontStyles"), false);
            if (res != null)
            {
                registry.unSerialize(res);
            }

            res = JsonSerializer.createFromCommonTextFile(Str.create("Config/engineFontStyles"), false);
            if (res != null)
            {
                registry.unSerialize(res);
            }

            return registry;
        }

        private static void ReportException(System.Exception exception)
        {
            errorManager.registerException(exception);
        }

        public static long GetNanoseconds()
        {
            // Unix seconds times 1e9, so 2.5 s gives 2,500,000,000; Convert.ToInt64 rounds to the
            // nearest whole value.
            return System.Convert.ToInt64(TimeManager.GetUnixSeconds() * 1e9);
        }

        public static float GetLevelTime()
        {
            return levelTime.getValue();
        }

        public static void SetLevelTime(float time)
        {
            levelTime.setValue(time);
        }

        public static void ResetLevelTime()
        {
            levelTime.setValue(0);
        }

        public static void Tick()
        {
            // Runs backwards: a listener that removes itself only moves entries at or after its
            // own index, which the loop has already passed.
            for (int index = myTickListeners.GetCount() - 1; index >= 0; index--)
            {
                myTickListeners.get(index).Invoke();
            }

            // Delta time must be updated before anything below reads it.
            TimeManager.UpdateDeltaTime(UnityEngine.Time.realtimeSinceStartup);
            // Level time advances in milliseconds: a 0.02 s frame adds 20.
            levelTime.inc(TimeManager.GetDeltaTime(true) * 1000f);
            windowManager._tick();
            jobProcessor.Update();
            gameplayProcessor.Update();
            entityEngine.update(TimeManager.DeltaTime);
            screenManager.CheckDisplayChanges();
        }

        /// <summary>
        /// Animator registries load only when asked; the dot, transform and selector configs load
        /// on every call.
        /// </summary>
        public static void LoadData(bool loadAnimators = true)
        {
            if (loadAnimators)
            {
                AnimatorRegistry.loadRegistry();
                AnimatorRegistry.loadObjectsData();
            }

            DotsComponent.LoadConfig();
            EntityTransform.LoadTransformRegistry();
            ObjectSelector.loadRegistry();
        }

        /// <summary>
        /// Unity's logger flag and myLogEnabled move together, so IsLogEnabled matches whether
        /// GetLogger returns loggers.
        /// </summary>
        public static void SetLogEnabled(bool enabled)
        {
            UnityEngine.Debug.unityLogger.logEnabled = enabled;
            myLogEnabled = enabled;
            if (enabled)
            {
                // myLoggerJob is 0 when no write job is scheduled, so enabling twice adds the
                // component and the job only once. A boot manager must already be set.
                if (myLoggerJob == 0)
                {
                    ni.utils.log.ui.NILoggerAppWindow appLogger = GetBootManager().gameObject.AddComponent<NILoggerAppWindow>();

                    // Hands asyncWriteLogsToFile to the async processor and keeps the returned id
                    // so it can be cancelled later.
                    myLoggerJob = asyncProcessor.Schedule(1000, delegate { appLogger.asyncWriteLogsToFile(); },
                        "logs writing");
                }
            }
            else
            {
                if (myLoggerJob > 0)
                {
                    asyncProcessor.Cancel(myLoggerJob);
                    myLoggerJob = 0;
                }
                
                // The logger window is stopped and destroyed even when no job was running.
                NILoggerAppWindow prevLoggerApp = GetBootManager().gameObject.GetComponent<NILoggerAppWindow>();
                if (prevLoggerApp != null)
                {
                    prevLoggerApp.stopStream();
                    BaseObject.staticDestroy(prevLoggerApp);
                }
            }
        }

        public static bool IsLogEnabled()
        {
            // Reads Unity's flag, which SetLogEnabled keeps equal to myLogEnabled.
            return UnityEngine.Debug.unityLogger.logEnabled;
        }
        /// <summary>
        /// Id of the log-writing job; 0 means none.
        /// </summary>
        static int myLoggerJob = 0;
    }
}
