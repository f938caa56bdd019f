/*
 * Moves the game between levels and windows behind a full-screen shade. loadLevelAsync,
 * loadWindowAsync and loadMAWindowAsync each fire BeforeLevelUnLoadedEvent and clear gameplay
 * tweens and the gameplay processor. They then wait for the shade to fade in, fire
 * LevelUnLoadedEvent, and after the given timeout call unloadAllScenes before building the new
 * content in scheduled jobs. Loaded level and window paths are pushed onto a stack that
 * getPreviousStatePath pops. The shade state (myFog, myShadingTween, myShadingOut, myFading) is
 * shared by the shading and unshading tweens, and the static InLevel flag follows the loaded and
 * unloaded events.
 */
using System;
using System.Collections.Generic;
using App;
using Collections;
using ni.animation;
using ni.animation.mesh;
using ni.tween;
using ni.tween.ease;
using ni.events;
using ni.serialization;
using ni.utils.calc;
using ni.utils.str;
using ni.algo.graph;
using ni.game.gameresources;
using ni.game.logic;
using ni.ui;
using ni.utils.math;
using UnityEngine;

namespace ni.game.based
{
	public class StartDemolishModeEvent : AbstractEvent
	{
		public StartDemolishModeEvent()
		{
		}
	}

	public class StopDemolishModeEvent : AbstractEvent
	{
		public StopDemolishModeEvent()
		{
		}
	}

	public class LevelPreLoadEvent : AbstractEvent
	{
		public LevelPreLoadEvent()
		{
		}
	}

	/// <summary>
	/// Fired at the end of __system_loadLevel; LevelManager listens for it to set InLevel.
	/// </summary>
	public class LevelLoadedEvent : AbstractEvent
	{
		public readonly LevelObject levelObject;

		public LevelLoadedEvent(LevelObject levelObject)
		{
			this.levelObject = levelObject;
		}
	}

	public class LevelInitializedEvent : AbstractEvent
	{
		/// <summary>
		/// One static instance is reused for every fire, so only levelObject changes between calls
		/// and a listener that keeps the event sees the most recent level.
		/// </summary>
		public static void fire(LevelObject levelObject)
		{
			_event.levelObject = levelObject;
			GameContext.eventRouter.fireEvent(_event);
		}

		public LevelInitializedEvent()
		{
		}

		public LevelObject levelObject;

		private static readonly LevelInitializedEvent _event = new LevelInitializedEvent();
	}

	public class LevelSetActiveEvent : AbstractEvent
	{
		public LevelObject levelObject;
		public bool isActive;

		public LevelSetActiveEvent(LevelObject levelObject, bool isActive)
		{
			this.levelObject = levelObject;
			this.isActive = isActive;
		}
	}

	/// <summary>
	/// Fired before scenes are unloaded; LevelManager clears InLevel when it arrives.
	/// </summary>
	public class LevelUnLoadedEvent : AbstractEvent
	{
		public LevelUnLoadedEvent()
		{
		}
	}

	public class LevelManager
	{
		/// <summary>
		/// Used as a stack of loaded paths: loadWindow and __system_loadLevel push,
		/// getPreviousStatePath pops.
		/// </summary>
		readonly ObjectPool<Str> myStates = new ObjectPool<Str>(100);
		System.Type myLevelObjectType = typeof(LevelObject);
		/// <summary>
		/// Per-path LevelObject subtype; __system_loadLevel treats a null lookup result as no
		/// override and uses myLevelObjectType.
		/// </summary>
		readonly HashMap<Str, System.Type> myLevelTypes = new HashMap<Str, System.Type>(false, "");
		/// <summary>
		/// A single instance is fired after every level or window load.
		/// </summary>
		readonly SceneLoadedEvent sceneLoadedEvent = new SceneLoadedEvent();

		MeshAnimator myFog;
		/// <summary>
		/// False until fadingOn; while false, both shading methods skip their tweens and only show
		/// or hide the shade.
		/// </summary>
		bool myFading = false;
		
		Tween myShadingTween = null;
		/// <summary>
		/// True while an unshade is running; it blocks a second unshade and stops the shade tween's
		/// updater from writing alpha.
		/// </summary>
		bool myShadingOut = false;

		public LevelManager()
		{
			GameContext.GetLogger(LogLevel.core)?.Log("blue", "LevelManager is up");

			GameContext.eventRouter.registerListener<LevelLoadedEvent>(onLevelLoadedHandler);
			GameContext.eventRouter.registerListener<LevelUnLoadedEvent>(onLevelUnLoadedHandler);
		}

		public void addState(Str newState)
		{
			myStates.push(newState);
		}

		public void clearStates()
		{
			myStates.clear();
		}
		
		void onLevelLoadedHandler(LevelLoadedEvent anEvent)
		{
			// InLevel turns true 500 ms after the load event, not at once.
			GameContext.jobProcessor.Schedule(500, () => InLevel = true, "test");
		}
		
		void onLevelUnLoadedHandler(LevelUnLoadedEvent anEvent)
		{
			InLevel = false;
		}
		
		public static bool InLevel { get; set; }

		public Str getPreviousStatePath()
		{
			return myStates.pop();
		}
		
		public void setLevelObjectType(System.Type levelObjectType)
		{
			myLevelObjectType = levelObjectType;
		}

		public void setLevelObjectType(Str levelPath, System.Type levelObjectType)
		{
			myLevelTypes.Put(levelPath, levelObjectType);
		}
		
		public void fadingOn()
		{
			myFading = true;
		}

		/// <summary>
		/// Built lazily on first use and then reused; it is a dark quad stretched 100 times on each
		/// axis, starts inactive and is parked with WindowManager.
		/// </summary>
		public MeshAnimator getShadeWindow()
		{
			if (myFog == null)
			{
				myFog = AnimatorRegistry.createFromJson
					<MeshAnimator> (SystemStrings.strsyswhitepixel);
				myFog.name = "ShadeWindow";
				myFog.isBlockDarken = true;
				
				myFog.RGBT = new Vector4(0.1f, 0.1f, 0.1f, 1.0f);
				myFog.updateShader();
				myFog.TransformDataComponent.SetScale(100,100);
				myFog.TransformDataComponent.ApplyChanges();
				myFog.registerForUpdates();
				myFog.registerHoverCollider(myFog.getCollider());
				myFog.setActive(false);
				WindowManager.park(myFog);
			}
			return myFog;
		}
		
		/// <summary>
		/// Strips every non-digit and parses what is left, so "levels/level12" gives 12 and "a1/b2"
		/// gives 12 too. With no digits the result is whatever NIMathUtils.TryParse leaves in num;
		/// __system_loadLevel only uses values above zero.
		/// </summary>
		public static int getLevelNumFromPath(string path)
		{
			int num;
			NIMathUtils.TryParse(
				System.Text.RegularExpressions.Regex.Replace(path, "[^0-9]", ""), out num);
			return num;
		}
		
		/// <summary>
		/// Also called from both completion delegates, so a finished tween leaves the field null.
		/// </summary>
		void destroyTween()
		{
			if (myShadingTween != null)
			{
				myShadingTween.destroy();
				myShadingTween = null;
			}
		}
		
		/// <summary>
		/// Fades the shade from 0 to 1 over 0.5 s and then calls tweenCompleted. When fading is
		/// off, the callback runs at once with the shade shown opaque. A running unshade is
		/// cancelled first so the two fades do not fight over the alpha.
		/// </summary>
		public void createShadingTween(TweenCompleted tweenCompleted = null)
		{
			getShadeWindow().setActive(true);
			destroyTween();
			myShadingOut = false;
			if (!myFading)
			{
				if (tweenCompleted != null)
					tweenCompleted();
				return;
			}
			
			if (!myShadingOut)
			{
				myFog.setAlpha(0.0f);
				myFog.updateShader();
			}
			
			myShadingTween = new Tween(0.5f, 0f, 1f, EaseLinear.easeNone,
				(value) =>
			{
				// Once an unshade has begun, this fade-in stops touching the alpha.
				if (myShadingOut)
					return;
				myFog.setAlpha(value);
				myFog.updateShader();
			});
			// The caller's callback runs before the tween is dropped; the shade stays active and
			// opaque until createUnshadingTween hides it.
			myShadingTween.setTweenCompletedDelegate(() =>
			{
				if (tweenCompleted != null)
					tweenCompleted();
				destroyTween();
			});
			TweenEngine.addTween(myShadingTween);
		}

		/// <summary>
		/// Fades alpha from 1 to 0 over shadingTime with an exponential ease-in, so the shade stays
		/// nearly opaque at first and clears quickly near the end. At completion the shade is
		/// hidden and myShadingOut is reset so a later unshade can run.
		/// </summary>
		public void createUnshadingTween(float shadingTime = 0.5f)
		{
			if (myShadingOut)
				return;
			myShadingOut = true;
			
			if (!myFading)
			{
				getShadeWindow().setActive(false);
				myShadingOut = false;
				return;
			}
			
			getShadeWindow().setActive(true);
			// Alpha is forced to 1 so the fade starts fully opaque even if the shade-in tween had
			// not finished.
			myFog.setAlpha(1.0f);
			myFog.updateShader();
			destroyTween();
			
			myShadingTween = new Tween(shadingTime, 1f, 0f, EaseExponential.easeIn,
				(value) =>
				{
					myFog.setAlpha(value);
					myFog.updateShader();
				});
			myShadingTween.setTweenCompletedDelegate(() =>
			{
				destroyTween();
				getShadeWindow().setActive(false);
				myShadingOut = false;
			});
			TweenEngine.addTween(myShadingTween);
		}
	
		void _loadLevelAsync(Str levelPath, int timeoutInMilliSeconds, bool directFile)
		{
			// Clears InLevel through the listener and shows the preloader before the delayed
			// teardown.
			GameContext.eventRouter.fireEvent(new LevelUnLoadedEvent());
			GameContext.GetBootManager().showPreloader(false);

			GameContext.jobProcessor.Schedule(timeoutInMilliSeconds, () =>
			{
				GameContext.levelManager.unloadAllScenes();
				__system_loadLevel(levelPath, directFile);
			}, "Load level : " + levelPath);
		}
		
		/// <summary>
		/// With shading, the load waits first for the fade-in and then for pathfinding to finish.
		/// Without it, the load waits only for pathfinding. When fading is off, the shading
		/// callback runs at once.
		/// </summary>
		public void loadLevelAsync(Str levelPath, int timeoutInMilliSeconds, bool withShading = true, bool directFile = false)
		{
			GameContext.eventRouter.fireEvent(new BeforeLevelUnLoadedEvent());
			TweenEngine.destroyGameplayTweens();
			GameContext.gameplayProcessor.Clear();
			if (withShading)
			{
				createShadingTween(() =>
				{
					PathFindingJob.waitForFinish(() =>
					{
						_loadLevelAsync(levelPath, timeoutInMilliSeconds, directFile);
					});
				});
			}
			else
			{
				PathFindingJob.waitForFinish(() =>
				{	
					_loadLevelAsync(levelPath, timeoutInMilliSeconds, directFile);
				});
			}
		}

		/// <summary>
		/// The shade is hidden inside the delayed job just before unloading, with no unshade tween.
		/// </summary>
		public void loadWindowAsync<T>(Str windowPath, int timeoutInMilliSeconds, bool loadFromFile = true)
			where T : UIWindowBaseObject
		{
			GameContext.eventRouter.fireEvent(new BeforeLevelUnLoadedEvent());
			TweenEngine.destroyGameplayTweens();
			GameContext.gameplayProcessor.Clear();
			createShadingTween(() =>
			{
				PathFindingJob.waitForFinish(() =>
				{
					GameContext.eventRouter.fireEvent(new LevelUnLoadedEvent());
					GameContext.GetBootManager().showPreloader(false);

					GameContext.jobProcessor.Schedule(timeoutInMilliSeconds, () =>
					{
						getShadeWindow().setActive(false);
						GameContext.levelManager.unloadAllScenes();
						loadWindow<T>(windowPath, loadFromFile);
					}, "Load window : " + windowPath);
				});
			});
		}
		
		/// <summary>
		/// Pushes the path, builds the window either from file or through onObjectCreated, adds it
		/// as the main window and hides the preloader.
		/// </summary>
		void loadWindow<T>(Str windowPath, bool loadFromFile = true)
			where T : UIWindowBaseObject
		{
			myStates.push(windowPath);
			UIWindowBaseObject node = GameContext.windowManager.addWindowAsComponent(windowPath, typeof(T));
			// This name lets unloadAllScenes find and destroy the object on the next load.
			node.name = "LevelObjects";
			if (loadFromFile)
				node.loadFromFile(windowPath);
			else
				node.onObjectCreated();
			
			// Z is set on both the Unity transform and TransformDataComponent so the two agree.
			PositionUtils.SetZ(node.transform, 900f);
			node.TransformDataComponent.SetZ(900f);
			
			GameContext.windowManager.addWindow(node, WindowType.Main);
			GameContext.GetLogger(LogLevel.debug)?.Log("blue", "Window loaded: " + windowPath);
			GameContext.eventRouter.fireEvent(new UIWindowLoadedEvent(windowPath, node));
			GameContext.eventRouter.fireEvent(sceneLoadedEvent);
			GameContext.GetBootManager().hidePreloader();
		}

		public void loadMAWindowAsync<T>(Str windowName, int timeoutInMilliSeconds = 0)
			where T : MeshAnimator
		{
			// Unlike the other loaders, this one does not wait for pathfinding.
			GameContext.eventRouter.fireEvent(new BeforeLevelUnLoadedEvent());
			TweenEngine.destroyGameplayTweens();
			GameContext.gameplayProcessor.Clear();
			createShadingTween(() =>
			{
				GameContext.eventRouter.fireEvent(new LevelUnLoadedEvent());
				GameContext.GetBootManager().showPreloader(false);

				GameContext.jobProcessor.Schedule(timeoutInMilliSeconds, () =>
				{
					getShadeWindow().setActive(false);
					GameContext.levelManager.unloadAllScenes();
					loadMAWindow<T>(windowName);
				}, "Load window : " + windowName);
			});
		}
		
		/// <summary>
		/// The window is created from JSON by name; nothing is pushed onto myStates, and
		/// UIWindowLoadedEvent carries a null node.
		/// </summary>
		void loadMAWindow<T>(Str windowName)
			where T : MeshAnimator
		{
			T mesh_animator = AnimatorRegistry.createFromJson
				<T> (windowName);
			
			GameContext.windowManager.addWindow(mesh_animator, WindowType.Main);
			GameContext.GetLogger(LogLevel.debug)?.Log("blue", "Window loaded: " + windowName);
			GameContext.eventRouter.fireEvent(new UIWindowLoadedEvent(windowName, null));
			GameContext.eventRouter.fireEvent(sceneLoadedEvent);
			GameContext.GetBootManager().hidePreloader();
		}

		/// <summary>
		/// Pauses level time and then tears down in order: spots, level children, windows, sounds
		/// and sound tweens, and the "LevelObjects" object. Unused resources are unloaded last,
		/// after those references are gone.
		/// </summary>
		public void unloadAllScenes()
		{
			TimeManager.SetPauseByLevelLogic(true);
			SpotManager.clear();
			LevelObject level = LevelObject.getLevelObject();
			if (level != null)
				level.destroyChildren();

			GameContext.windowManager.removeAllWindows();
			GameContext.audioManager.StopAllSounds();
			GameContext.audioManager.killSoundTweens();

			GameObject levelObjectsObject = GameObject.Find("LevelObjects");
			if (levelObjectsObject != null)
			{
				// The object is renamed before destruction so a Find for "LevelObjects" no longer
				// matches it while it is being destroyed.
				levelObjectsObject.name = String.Empty;
				BaseObject.staticDestroy(levelObjectsObject, 0);
			}

			GameContext.resourceManager.UnloadUnused();
		}
		
		/// <summary>
		/// Last positive number read from a non-temp level path; -1 until one is read. Temp levels
		/// reuse it.
		/// </summary>
		int myPrevLevelNum = -1;
		
		/// <summary>
		/// The path is pushed at once, and the work runs in a zero-delay job that later schedules
		/// two more. The first job resets variables, creates the level object, sets its number,
		/// fires LevelPreLoadEvent and loads parameters. The second calls onPreLoaded, and the
		/// third deserializes the level and announces it.
		/// </summary>
		public void __system_loadLevel(Str levelPath, bool directFile)
		{
			myStates.push(levelPath);
			GameContext.jobProcessor.Schedule(0, () =>
			{
				PerfTimer timeWatcher = new PerfTimer("Parking windows timed");
				timeWatcher.Start();

				List<CalcVar> variables = GameContext.logicManager.getVariables();
				for (int i = 0; i < variables.Count; i++)
					variables[i].setDefaultValue();

				System.Type levelObjectType = myLevelTypes[levelPath];
				if (levelObjectType == null)
					levelObjectType = myLevelObjectType;
				LevelObject levelObject = LevelObject.createLevelObject(levelObjectType);
                
				GameContext.windowManager.CenterPlaceHolder.addChild(levelObject);
				// Example: "levels/level3" sets 3 and stores it; a path containing "tempLevel"
				// ignores its own digits and gets the stored number.
				if (!levelPath.String.Contains("tempLevel"))
				{
					int num = getLevelNumFromPath(levelPath.String);
					if (num > 0)
					{
						myPrevLevelNum = num;
						levelObject.setLevelNum(num);
					}
				}
				else
				{
					levelObject.setLevelNum(myPrevLevelNum);
				}
				GameContext.ResetLevelTime();

				GameContext.eventRouter.fireEvent(new LevelPreLoadEvent());
				GameContext.GetLogger(LogLevel.debug)?.Log("stamp1=" + timeWatcher.StopAndLog("stamp1"));

				levelObject.loadLevelParameters();
				GameContext.GetLogger(LogLevel.debug)?.Log("stamp2=" + timeWatcher.StopAndLog("stamp2"));

				GameContext.jobProcessor.Schedule(0, () =>
				{
					levelObject.onPreLoaded();
					GameContext.GetBootManager().setLoadingPercent(0.2f);
					GameContext.GetLogger(LogLevel.debug)?.Log("Создание окон на уровне(onPreLoaded)=" + timeWatcher.StopAndLog("stamp3"));
				}, "createWindows");
				
				GameContext.jobProcessor.Schedule(0, () => 
				{
					// A load exception is registered and loading continues, so onLoaded, the
					// window add and LevelLoadedEvent still run with whatever was deserialized.
					try
					{
						if (directFile)
							levelObject.loadFromDirectFile(levelPath);
						else
							levelObject.loadFromFile(levelPath);
					}
					catch(Exception e)
					{
						GameContext.errorManager.registerException(e);
					}					

					PositionUtils.SetZ(levelObject.transform, 900f);
					levelObject.TransformDataComponent.SetZ(900f);

					GameContext.GetLogger(LogLevel.debug)?.Log("Десериализация объектов на уровне=" + timeWatcher.StopAndLog("stamp4"));
					
					levelObject.onLoaded();
					GameContext.GetBootManager().setLoadingPercent(0.5f);
					// A second reset, after onLoaded, returns variables in this group to their
					// defaults even if the load changed them.
					variables = GameContext.logicManager.getVariables(GameResource.str_clearAfterLevelLoading);
					for (int i = 0; i < variables.Count; i++)
						variables[i].setDefaultValue();

					GameContext.windowManager.addWindow(levelObject, WindowType.Main);
					GameContext.eventRouter.fireEvent(new LevelLoadedEvent(levelObject));
					GameContext.eventRouter.fireEvent(sceneLoadedEvent);
					GameContext.GetLogger(LogLevel.debug)?.Log("stamp6=" + timeWatcher.StopAndLog("stamp6"));
					GameContext.GetLogger(LogLevel.debug)?.Log("blue", "Level loaded: " + levelPath);
				}, "createObject");
			}, "__system_loadLevel");
		}
		
		/// <summary>
		/// Any path containing "Windows" (ordinal, case-sensitive) loads from file as a
		/// UIWindowBaseObject; every other path loads as a level with shading.
		/// </summary>
		public void loadLevelOrWindow(Str startLevel, int timeout = 0)
		{
			if (startLevel.String.IndexOf("Windows", StringComparison.Ordinal) != -1)
			{
				loadWindowAsync<UIWindowBaseObject>(startLevel, timeout, true);
			}
			else
			{
				loadLevelAsync(startLevel, timeout);
			}
		}
	}

	public class SceneLoadedEvent : AbstractEvent
	{
	}

	public class LoadSceneEvent : AbstractEvent
	{
		public readonly bool isStarted;

		public LoadSceneEvent(bool isStarted)
		{
			this.isStarted = isStarted;
		}
	}

	/// <summary>
	/// Fired first by each async loader, before gameplay tweens and the gameplay processor are
	/// cleared.
	/// </summary>
	public class BeforeLevelUnLoadedEvent : AbstractEvent
	{
		public BeforeLevelUnLoadedEvent()
		{
		}
	}
}
