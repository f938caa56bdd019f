/*
 * Keeps a level's entities in per-layer lists and loads them from level JSON, which a saved
 * checkpoint replaces outside the editor. It then builds the spot navigation graph, sets up scroll
 * bounds and the start position, and holds the level paused behind a fog screen until the first
 * click. _unSerializeImpl creates the entities and queues them in a static list for binding.
 * onLoaded then schedules initAfterLoading, which builds terrain and graph before camera setup,
 * and a later job hides the preloader and fires LevelInitializedEvent. saveCheckPoint writes the
 * same state back. A demolish mode highlights registered entities and demolishes the next one
 * clicked. The first-click flag, fog screen, selector animator and binding list are static and
 * shared across instances.
 */
using System;
using System.Collections.Generic;
using System.Text;
using App;
using App.Processing;
using Collections;
using Components;
using Events;
using Spots;
using UnityEngine;
using ni.algo.graph;
using ni.animation;
using ni.animation.mesh;
using ni.events;
using ni.game.logic;
using ni.game.logic.actions;
using ni.game.logic.features;
using ni.game.logic.workqueue;
using ni.game.spots;
using ni.game.tutorial;
using ni.game.units;
using ni.manuscript;
using ni.serialization;
using ni.tween;
using ni.tween.ease;
using ni.ui;
using ni.ui.window.tasks;
using ni.utils;
using ni.utils.calc;
using ni.utils.math;
using ni.utils.str;
using Entity = Core.Entity;
using TweenRegistry = Components.TweenRegistry;

namespace ni.game.based
{
	
	public class EELevelObject : LevelObject
	{
		/// <summary>
		/// Per-layer entity store; the layer, ordering and decor-index methods below all delegate
		/// to it.
		/// </summary>
		private readonly LevelObjectsManager myLevelObjects = new LevelObjectsManager();
		private readonly List<Task> myTasks = new List<Task>();
		/// <summary>
		/// Registry hook: adding an entity does nothing, while removing one clears its name
		/// registration and labels in BlackboardComponent's shared tables.
		/// </summary>
		private class NamedObjects : Animation2.SpecialEntityHolder
		{
			public void entityAdded(Core.Entity entity)
			{
			}

			public void entityRemoved(Core.Entity entity)
			{
				// The entity must carry a BlackboardComponent, because the result is used without
				// a null check.
				BlackboardComponent blackboard = entity.getComponent<BlackboardComponent>(BlackboardComponent.index);
				if (!Str.isNullOrEmpty(blackboard.GetName()))
				{
					BlackboardComponent.RemoveNamedEntity(blackboard.GetName(), entity.getCoreEntity());
				}
				BlackboardComponent.RemoveEntityLabels(entity.getCoreEntity());
			}
		}
		/// <summary>
		/// One event instance is reused for every loaded entity, and its entity field is
		/// overwritten before each fire.
		/// </summary>
		private static readonly EntityLoadedEvent _entityLoaded = new EntityLoadedEvent();
		/// <summary>
		/// Records every guid read from the layers in file order, including duplicates and empty
		/// guids that are not loaded again.
		/// </summary>
		private readonly PooledList<string> myOriginalObjects = new PooledList<string>(4, false, "");
		/// <summary>
		/// Static, so shared by all levels: true while the level waits for the first click, cleared
		/// by removeLevelLoadedBlock.
		/// </summary>
		public static bool myWaitForFirstClick = true;
		/// <summary>
		/// Stores the unclamped position given to setStartLevelPosition, not the clamped one that
		/// is applied.
		/// </summary>
		private Vector2 myStartPosition = Vector2.zero;
		public static float myCharacterRunSpeedCoeff = 1;
		public static float myCharacterJobSpeedCoeff = 1;
		public static float myWorkerRunSpeedCoeff = 1;
		public static float myWorkerJobSpeedCoeff = 1;
		/// <summary>
		/// Half a unit below SpotManager.MINIMAL_COST; buildGraph passes it as the minimal cost for
		/// NotBlocker entities.
		/// </summary>
		private static float notBlockerMinCost = SpotManager.MINIMAL_COST - 0.5f;

		/// <summary>
		/// Kept in step with myDemolishFeatureMap by registerDemolishable and
		/// unregisterDemolishable, which update both together.
		/// </summary>
		private List<Core.Entity> myDemolishableEntitites = new List<Core.Entity>();
		private HashMap<Core.Entity, FeatureBase> myDemolishFeatureMap = new HashMap<Core.Entity, FeatureBase>(false, "");

		public bool isDemolishMode;
		/// <summary>
		/// Non-null only while the demolish-mode click hook is registered, which lets
		/// startDemolishMode avoid registering it twice.
		/// </summary>
		private IListenerHolder myDemolishModeEntityClickListener;

		/// <summary>
		/// Rebuilds the navigation graph from scratch: SpotManager adds the spots, and then each
		/// entity with a non-empty descriptor spreads a cost gradient from every spot it occupies.
		/// Layers are walked from the highest index down, with entities in reverse order.
		/// Navigation maps are created only after all costs are set.
		/// </summary>
		public void buildGraph()
		{
			myGraph.clear();
			SpotManager.buildGraph(myGraph);

			for (int i = ConfigConstants.LayersNumber() - 1; i >= 0; --i)
			{
				LayerEntityList<Core.Entity> layerEntities = myLevelObjects.getLayerEntities(i);
				for (int j = layerEntities.GetCount() - 1; j >= 0; --j)
				{
					Core.Entity entity = layerEntities.GetItem(j);
					GameObjectDescriptorComponent graphDataComponent = entity.getComponent<GameObjectDescriptorComponent>(GameObjectDescriptorComponent.index);
					if (graphDataComponent == null || graphDataComponent.IsEmptyDescriptor())
					{
						continue;
					}

					IIndexedCollection<SpotNode> spotNodeArray = new PooledList<SpotNode>(graphDataComponent.GetBusySpots(), false, "");

					float cost;
					float minCost;
					// NotBlocker entities start at SpotManager.MINIMAL_COST, and every other
					// blocker type starts at 100. The higher start lets a blocker's influence
					// reach more distant spots before it falls to the threshold.
					if (graphDataComponent.GetBlockerType() == BlockerType.NotBlocker)
					{
						cost = SpotManager.MINIMAL_COST;
						minCost = notBlockerMinCost;
					}
					else
					{
						cost = 100f;
						minCost = SpotManager.getMinimalThreshold();
					}

					for (int k = 0; k < spotNodeArray.GetCount(); ++k)
					{
						// Each occupied spot is a separate seed, and processSpotGradient keeps the
						// higher cost wherever the spreads from two seeds overlap.
						processSpotGradient(spotNodeArray.GetItem(k).myGraphNode, entity, graphDataComponent, cost, minCost);
					}
				}
			}
			// Must run last, because the maps are built from the costs that the loop above has
			// just applied.
			SpotManager.createNavigationMaps(myGraph);
		}



		public LayerEntityList<Core.Entity> getEntities(int layer)
		{
			return myLevelObjects.getLayerEntities(layer);
		}

		public List<Core.Entity>[] getAllGameObjects()
		{
			return myLevelObjects.getAllGameObjects();
		}

		public void addEntity(int layer, Core.Entity entity)
		{
			EntityTransform transformComponent = myLevelObjects.addEntity(layer, entity);
			addChild(transformComponent.GetBaseObject(), transformComponent.GetPosition(), false);
		}

		public void removeEntity(Core.Entity entity)
		{
			myLevelObjects.removeEntity(entity);
		}

		public void changeEntityLayer(int layer, Core.Entity entity)
		{
			myLevelObjects.changeEntityLayer(layer, entity);
		}

		public void moveEntityUpOnLayer(Core.Entity entity)
		{
			myLevelObjects.moveEntityUpOnLayerInContext(entity);
		}

		public void moveEntityDownOnLayer(Core.Entity entity)
		{
			myLevelObjects.moveEntityDownOnLayerInContext(entity);
		}

		public void moveEntityTopOnLayer(List<Core.Entity> entities)
		{
			myLevelObjects.moveEntityTopOnLayer(entities);
		}

		public void moveEntityBottomOnLayer(List<Core.Entity> entities)
		{
			myLevelObjects.moveEntityBottomOnLayer(entities);
		}

		public void swapLayers(int layer, int anotherLayer)
		{
			myLevelObjects.swapLayers(layer, anotherLayer);
		}

		public void changeIsDecorFlag(EntityTransform transformDataComponent)
		{
			myLevelObjects.changeIsDecorFlag(transformDataComponent);
		}

		/// <summary>
		/// Recursive flood from parent outward. Each child gets the parent cost minus their
		/// Euclidean distance, is blocked for the entity at that cost, and then spreads further.
		/// For example, start 100, a child 2 units away gets 98, and its child 1.5 units on gets
		/// 96.5. Spreading stops once a cost falls to SpotManager.getMinimalThreshold() or lower.
		/// </summary>
		private void processSpotGradient(Node<SpotNode> parent, Core.Entity entity, GameObjectDescriptorComponent gdc, float cost, float minimalCost)
		{
			Vector2 parentPosition = parent.getValue().Position;
			IIndexedCollection<Node<SpotNode>> children = parent.getChildren();
			for (int k = 0; k < children.GetCount(); ++k)
			{
				Node<SpotNode> childNode = children.GetItem(k);
				SpotNode child = childNode.getValue();
				// Disabled spots and spots that already have cost providers are left alone, and
				// the flood does not pass through them.
				if (!child.Enabled || child.getCostProviders().GetCount() != 0)
				{
					continue;
				}

				Vector2 childPosition = child.Position;
				float distanceBetweenParentAndChild = (parentPosition - childPosition).magnitude;
				float newCost = (cost - distanceBetweenParentAndChild);
				if (newCost <= SpotManager.getMinimalThreshold())
				{
					continue;
				}

				float costForEntity = child.getCostForEntity(entity);
				// A spot is re-blocked only when this path gives it a higher cost than it already
				// holds for the entity, or when that cost is zero. Because distances reduce the
				// cost, this check is what stops the recursion from cycling.
				if (costForEntity < newCost || NIMathUtils.zero(costForEntity))
				{
					gdc.BlockSpot(child, entity, newCost);
					processSpotGradient(childNode, entity, gdc, newCost, minimalCost);
				}
			}
		}

		/// <summary>
		/// Post-load setup, with a fixed order: terrain, then the navigation graph and deferred
		/// links, then up-part positions. Next come the click pulse listener and one animation
		/// update; the camera bounds, start position and weather run last, outside the editor only.
		/// Loading progress is reported as 0.7 after terrain and 0.8 after the graph.
		/// </summary>
		protected virtual void initAfterLoading()
		{
			PerfTimer timeCounter = new PerfTimer("checkTimes");
			timeCounter.Start();
			GameContext.terrainManager.initTerrain(this, myLevelObjects);
			GameContext.GetBootManager().setLoadingPercent(0.7f);
			GameContext.GetLogger(LogLevel.debug)?.Log("terrainTime=" + timeCounter.StopAndLog("terrainTime"));
			buildGraph();
			processDeferredNavigationLinks();
			GameContext.GetBootManager().setLoadingPercent(0.8f);
			GameContext.GetLogger(LogLevel.debug)?.Log("GraphTime=" + timeCounter.StopAndLog("GraphTime"));
			updateUpPositions();


			// Clicks are handled on the gameplay processor. The pulse tween is stored in the
			// entity's TweenRegistry under str_click and reused: an existing one is finalised and
			// rewound, so repeated clicks restart one pulse instead of stacking new ones. Entities
			// without a TweenRegistry get no pulse.
			listenEvents<EntityClickEvent>((EntityClickEvent evt) =>
			{
				GameContext.gameplayProcessor.Schedule(0, new JobCallback(() =>
				{
					TweenRegistry tweenRegistry = evt.myEntity.getComponent<TweenRegistry>(TweenRegistry.index);
					if (tweenRegistry != null)
					{
						ITween clickedTween = tweenRegistry.FindTween(SystemStrings.str_click);
						if (clickedTween != null)
						{
							clickedTween.finalise(false);
						}
						else
						{
							clickedTween = TweenEffects.pulseScaleForClickedEntityEffect(evt.myEntity, true);
							tweenRegistry.AddTween(SystemStrings.str_click, clickedTween);
						}

						clickedTween.rewind();
						TweenEngine.addTween(clickedTween);
					}
				}), "EntityClickEvent", false, 0);
			});
			// Every entity with an AnimationComponent receives one update(0, 1) call here, before
			// the level is shown.
			IIndexedCollection<Core.Entity> animatedEntities = GameContext.entityEngine.collectEntities(GameContext.entityEngine.createFetcher(new Type[] { typeof(AnimationComponent) }).build());
			for (int i = animatedEntities.GetCount() - 1; i >= 0; --i)
			{
				animatedEntities.GetItem(i).getComponent<AnimationComponent>(AnimationComponent.index).update(0, 1);
			}
			// In the editor no scroll zone, start position or weather is set up.
			if (GameContext.EditorMode)
			{
				return;
			}
			Vector2 centerOfBounds;
			// Without a bounds entity, createTempBounds derives a scroll zone from the terrain.
			if (sysLevelBounds == null)
			{ // if there is no sysLevelBound -> calculate temp bounds
				centerOfBounds = createTempBounds();
			}
			else
			{
				// Bounds-entity path: its transform changes are applied first, so the AABB and
				// centre read below are current. The box is shrunk by the margin, used as the
				// scroll zone, and the bounds entity is then hidden.
				setScrollLocked(true);
				sysLevelBounds.TransformDataComponent.ApplyChanges();
				centerOfBounds = sysLevelBounds.transform.localPosition;
				myLevelBounds = sysLevelBounds.calculateMaxAABB();
				applyMarginToBounds();
				initializeScrollZone(myLevelBounds.min.x, myLevelBounds.min.y, myLevelBounds.max.x, myLevelBounds.max.y, centerOfBounds);
				if (!GameContext.EditorMode)
				{
					sysLevelBounds.setActive(false);
				}
			}

			// The level is shifted by the negative of the focus point, which is the worker base if
			// present and otherwise the bounds centre, subject to clamping.
			if (myWorkerBase != null)
			{
				Vector2 centerPos = myWorkerBase.getComponent<EntityTransform>(EntityTransform.index).GetPosition2D();
				setStartLevelPosition(-centerPos);
			}
			else
			{
				setStartLevelPosition(-centerOfBounds);
			}

			createWeatherEffects();
		}

		/// <summary>
		/// Shrinks each side by 3 on x and 2 on y: bounds (0,0)-(20,10) become (3,2)-(17,8). Boxes
		/// narrower than 6 or shorter than 4 end up with min above max.
		/// </summary>
		private void applyMarginToBounds()
		{
			myLevelBounds.min += new Vector3(3, 2);
			myLevelBounds.max -= new Vector3(3, 2);
		}

		public Bounds getLevelBounds()
		{
			return myLevelBounds;
		}

		// for levels without bounds
		private Vector2 createTempBounds()
		{
			// Unlike the bounds-entity path, the scroll zone here is passed as symmetric
			// half-extents widened by 20%. Example: min (-10,-5), max (30,15) give centre (10,5),
			// half-widths 24 and 12, and a zone from (-24,-12) to (24,12).
			myLevelBounds = GameContext.terrainManager.calculateTempLevelBounds(myLevelObjects);

			float minX = myLevelBounds.min.x;
			float minY = myLevelBounds.min.y;
			float maxX = myLevelBounds.max.x;
			float maxY = myLevelBounds.max.y;

			Vector2 centerOfBounds = new Vector2((minX + maxX), (minY + maxY)) / 2;

			float maxDeltaX = ((maxX - minX) / 2) * 1.2f;
			float maxDeltaY = ((maxY - minY) / 2) * 1.2f;

			initializeScrollZone(-maxDeltaX, -maxDeltaY, maxDeltaX, maxDeltaY, centerOfBounds);
			return centerOfBounds;
		}

		/// <summary>
		/// Outside the editor, layer changes are forwarded to the entity store. Workers are created
		/// only on a fresh load, because a snapshot restores them through UnitWorkQueue. The level
		/// then pauses for the first click and runs initAfterLoading as a job. A second job,
		/// scheduled with a delay of 500, hides the preloader, sets isLevelLoaded and fires
		/// LevelInitializedEvent.
		/// </summary>
		public override void onLoaded()
		{
			if (!GameContext.EditorMode)
			{
				listenEvents<Core.LayerChangedEvent>((Core.LayerChangedEvent evt) =>
				{
					myLevelObjects.processLayerChangedEvent(evt);
				});
				if (!isLoadedFromSnapshot)
				{
					registerWorkers();
				}
			}
			base.onLoaded();

			// Destroying the level leaves demolish mode, so highlights and the click hook are
			// removed with it.
			addDestroyHandler(new HookHandler(stopDemolishMode));

			waitFirstClick();

			GameContext.jobProcessor.Schedule(0, new JobCallback(() =>
			{
				initAfterLoading();

				GameContext.GetBootManager().setLoadingPercent(1.0f);
				GameContext.jobProcessor.Schedule(500, new JobCallback(() =>
				{
					GameContext.GetBootManager().hidePreloader();
					isLevelLoaded = true;
					LevelInitializedEvent.fire(this);
				}), "showLevel", false, 0);
			}), "initAfterLoading", false, 0);
		}

		/// <summary>
		/// The worker count comes from the worker calc variable, and the cast to int drops any
		/// fraction.
		/// </summary>
		protected virtual void registerWorkers()
		{
			CalcVar workersVar = GameContext.logicManager.getVariable(SystemStrings.str_worker);
			UnitWorkQueue.createWorkersInMainBase(SystemStrings.str_worker, (int) workersVar.getValue());
		}

		/// <summary>
		/// Pauses level logic until removeLevelLoadedBlock runs on a valid first click.
		/// </summary>
		protected virtual void waitFirstClick()
		{
			myWaitForFirstClick = true;
			TimeManager.SetPauseByLevelLogic(true);
		}

		private static BaseObject fogScreen;

		/// <summary>
		/// Shows a fog overlay whose click tries to lift the level-loaded block. During a rapid
		/// reload the block is lifted on the next job without a click. Destroying the fog always
		/// unlistens the click handler.
		/// </summary>
		protected static void addFog()
		{
			fogScreen = TutorialManager.createFogScreen();
			fogScreen.name = "fog: levelLoaded";
			// Declared before the lambda so the lambda captures the variable and later sees the
			// holder returned by listenEvents.
			IListenerHolder mouseClickEventHolder = null;
			LevelObject level = LevelObject.getLevelObject();
			mouseClickEventHolder = fogScreen.listenEvents<MouseClickEvent>((evt) =>
			{
				removeLevelLoadedBlock(level, mouseClickEventHolder);
			});
			if (ConfigConstants.RapidReload() && GameContext.GetBootManager().isRapidReloadInProgress())
			{
				GameContext.jobProcessor.Schedule(0, new JobCallback(() => { removeLevelLoadedBlock(level,mouseClickEventHolder); }), "remove levelLoaded Block");
			}
			fogScreen.addDestroyHandler(new HookHandler(mouseClickEventHolder.unlisten));
		}

		/// <summary>
		/// With no level, the listener and fog are just torn down. Clicks are ignored while the fog
		/// cannot take events, or when the pause listener is gone, and the listener then stays
		/// active. The first valid click removes the fog and unpauses after a delay of 100.
		/// </summary>
		private static void removeLevelLoadedBlock(LevelObject level, IListenerHolder mouseClickEventHolder)
		{
			if (level == null)
			{
				mouseClickEventHolder.unlisten();
				removeFog();
				return;
			}
			if (!GameContext.windowManager.isWindowAccessibleForEvents(fogScreen))
			{
				return;
			}

			if (myWaitForFirstClick && level.isPauseListenerAlive())
			{
				mouseClickEventHolder.unlisten();
				myWaitForFirstClick = false;
				removeFog();

				GameContext.jobProcessor.Schedule(100, new JobCallback(() =>
				{
					TimeManager.SetPauseByLevelLogic(false);
				}), "unpause");
			}
		}

		/// <summary>
		/// Safe to call repeatedly, because the static field is cleared after the first destroy.
		/// </summary>
		protected static void removeFog()
		{
			if (fogScreen != null)
			{
				fogScreen.destroy();
				fogScreen = null;
			}
		}

		/// <summary>
		/// Refreshes up-part positions from each entity's layer and Y, for entities gathered by a
		/// combined fetcher over MeshAnimatorComponent and BlackboardComponent. Entities without a
		/// transform or base object are skipped.
		/// </summary>
		private void updateUpPositions()
		{
			IIndexedCollection<Core.Entity> entities = GameContext.entityEngine.collectEntities(GameContext.entityEngine.createCombinedFetcher(new Type[] { typeof(MeshAnimatorComponent), typeof(BlackboardComponent) }).build());
			for (int i = entities.GetCount() - 1; i >= 0; --i)
			{
				EntityTransform transformDataComponent = entities.GetItem(i).getCoreEntity().getComponent<EntityTransform>(EntityTransform.index);
				if (transformDataComponent != null && transformDataComponent.GetBaseObject() != null)
				{
					transformDataComponent.GetBaseObject().updateUpPartsPosition(transformDataComponent.GetLayer(), transformDataComponent.GetY());
				}
			}
		}

		private MeshAnimator mySysLevelBounds;
		private Bounds myLevelBounds;

		public MeshAnimator sysLevelBounds
		{
			get { return mySysLevelBounds; }
			private set { mySysLevelBounds = value; }
		}

		/// <summary>
		/// Besides adding the entity, it keeps the mesh animator of the entity named
		/// str_syslevelbounds; if several carry that name, the last one loaded wins.
		/// </summary>
		protected virtual void onEntityLoaded(int layer, Core.Entity entity)
		{
			addEntity(layer, entity);
			if (entity.getComponent<BlackboardComponent>(BlackboardComponent.index).GetName() == SystemStrings.str_syslevelbounds)
			{
				sysLevelBounds = entity.getComponent<MeshAnimatorComponent>(MeshAnimatorComponent.index).GetMeshAnimator();
			}
		}

		private IListenerHolder myTriggerEventListenerHolder;

		/// <summary>
		/// Idempotent, because the holder is nulled after it unlistens.
		/// </summary>
		public void stopTasksListening()
		{
			if (myTriggerEventListenerHolder != null)
			{
				myTriggerEventListenerHolder.unlisten();
				myTriggerEventListenerHolder = null;
			}
		}

		/// <summary>
		/// Writes a "layers" array with one item per configured layer, each holding an "objects"
		/// array. Dead entities and those flagged to ignore serialization are skipped. Each
		/// entity's layer is set to its array index before it is written, so the stored layer
		/// matches its position.
		/// </summary>
		public override void serialize(JsonSerializer serializer)
		{
			base.serialize(serializer);
			JsonSerializer.Array arrayOfLevel = serializer.addArray("layers");
			for (int i = 0; i < ConfigConstants.LayersNumber(); ++i)
			{
				JsonSerializer layerJson = arrayOfLevel.addItem();
				LayerEntityList<Core.Entity> levelObjects = myLevelObjects.getLayerEntities(i);
				JsonSerializer.Array arrayOfObjects = layerJson.addArray("objects");
				for (int j = 0; j < levelObjects.GetCount(); ++j)
				{
					Core.Entity levelEntity = levelObjects.GetItem(j);
					if (levelEntity.isAlive() && !levelEntity.getComponent<BlackboardComponent>(BlackboardComponent.index).GetIgnoreSerialization())
					{
						JsonSerializer entityJson = arrayOfObjects.addItem();
						levelEntity.getComponent<EntityTransform>(EntityTransform.index).SetLayer(i);
						levelEntity.serialize(entityJson);
					}
				}
			}
		}

		/// <summary>
		/// Stops manuscript execution and pauses level logic, then builds the save once path
		/// finding finishes. The save holds levelTime, the work queue, changed calc variables, the
		/// layers, actions and tasks. It then restores the earlier pause state, fires
		/// LevelSavedEvent and runs the callback. Execution is re-allowed only after the callback.
		/// </summary>
		public override void saveCheckPoint(ActionHandler afterSaveDelegate = null)
		{
			ManuscriptEngine.allowExecution(false);
			bool oldValue = TimeManager.PauseByLevelLogic;
			TimeManager.SetPauseByLevelLogic(true);


			// Wait for paths recalculation for current level
			PathFindingJob.waitForFinish(new ActionHandler(delegate
			{
				JsonSerializer serializer = new JsonSerializer();
				serializer.add("levelTime", GameContext.GetLevelTime());

				UnitWorkQueue.serialize(serializer);

				JsonSerializer.Array calcVars = serializer.addArray("calcVars");
				List<CalcVar> variables = GameContext.logicManager.getVariables();
				for (int i = 0; i < variables.Count; ++i)
				{
					CalcVar calcVar = variables[i];
					float value = calcVar.getValue();
					// Only values that differ from their defaults are written. Loading resets
					// every variable to its default first, so omitted variables come back at their
					// defaults.
					if (NIMathUtils.notEqual(value, calcVar.getDefaultValue()))
					{
						JsonSerializer item = calcVars.addItem();
						item.add("var", calcVar.getName().String);
						item.add("value", value);
					}
				}

				serialize(serializer);

				ActionBase.serializeActions(serializer);
				Task.serializeTasks(serializer, getLevelNum());
				GameContext.userProfile.SaveLevelData(serializer.serialize(), getLevelNum());
				TimeManager.SetPauseByLevelLogic(oldValue);
				GameContext.eventRouter.fireEvent<LevelSavedEvent>(new LevelSavedEvent());
				if (afterSaveDelegate != null)
				{
					afterSaveDelegate();
				}
				ManuscriptEngine.allowExecution(true);
			}));
		}

		protected virtual string getSavedLvl()
		{
			return GameContext.userProfile.LoadLevelData(getLevelNum());
		}

		private bool isLoadedFromSnapshot;

		public bool IsLoadedFromSnapshot
		{
			get { return isLoadedFromSnapshot; }
		}

		/// <summary>
		/// Second attempt that reads the level data file directly. Any exception is registered and
		/// gives null.
		/// </summary>
		private JsonSerializer retryGetContent()
		{
			try
			{
				Animation2.TextFileWriter textReader = new Animation2.TextFileWriter(GameContext.userProfile.GetLevelDataPath(getLevelNum()), Encoding.UTF8);
				return JsonSerializer.createFromText(GameContext.userProfile.ReadProfileText(textReader));
			}
			catch (Exception e)
			{
				GameContext.errorManager.registerException(e);
			}

			return null;
		}

		/// <summary>
		/// Outside the editor, a saved level text replaces the given serializer. If parsing fails,
		/// retryGetContent is tried, and if that also yields null, the original input is used. A
		/// usable snapshot sets levelTime and isLoadedFromSnapshot, and blocks feature auto-run
		/// until all entities and variables are restored.
		/// </summary>
		protected override void _unSerializeImpl(JsonSerializer serializer)
		{
			JsonSerializer inputSerializer = serializer;
			if (!GameContext.EditorMode)
			{
				string savedLvl = getSavedLvl();
				if (savedLvl != null)
				{
					try
					{
						serializer = JsonSerializer.createFromText(savedLvl);
					}
					catch (Exception e)
					{
						GameContext.errorManager.registerException(e);
						serializer = retryGetContent();
					}

					if (serializer != null)
					{
						GameContext.logicManager.setVariableValue(Str.create("levelTime"), serializer.getFloat("levelTime"));
						isLoadedFromSnapshot = true;
						FeatureBase.BlockAutoRun = true;
					}
					else
					{
						serializer = inputSerializer;
					}
				}
			}

			base._unSerializeImpl(serializer);
			// Decor index refreshing stays suppressed here; loadFromFile turns it back on and
			// refreshes all indexes once after the base load.
			myLevelObjects.setSuppressRefreshDecorIndexes(true);
			// Guid dedupe: the first object with a given non-empty guid is loaded, and later
			// copies in any layer are skipped. Empty guids are never treated as duplicates.
			PooledList<string> loadedGuids = new PooledList<string>(4, false, "");
			JsonSerializer.Array layers = serializer.getJsonSerializerArray("layers");
			if (layers != null)
			{
				for (int j = layers.size(), i = 0; i < j; ++i)
				{
					// Decor objects are numbered per layer from 1 in file order, for example three
					// decor objects get 1, 2 and 3.
					int relativeLayerOffset = 1;
					JsonSerializer.Array levelObjects = layers.getItem(i).getJsonSerializerArray("objects");
					for (int k = levelObjects?.size() ?? 0, m = 0; m < k; ++m)
					{
						JsonSerializer levelObject = levelObjects.getItem(m);
						string guid = levelObject.getString("guid", "");

						myOriginalObjects.Add(guid);
						if (!string.IsNullOrEmpty(guid) && loadedGuids.Contains(guid))
						{
							continue;
						}
						loadedGuids.Add(guid);

						// Outside the editor, spot objects become SpotManager spots rather than
						// level entities.
						if (!GameContext.EditorMode && levelObject.getStr("type") == SystemStrings.str_spot)
						{
							float positionX = levelObject.getFloat("x", 0.0f);
							float positionY = levelObject.getFloat("y", 0.0f);
							SpotManager.createSpot(levelObject.getInt("t", 0), positionX, positionY, i, 0.12f);
							continue;
						}

						JsonSerializer.Array polygonArray = levelObject.getJsonSerializerArray("polygons");
						// A present but empty "polygons" array skips the object; a missing array
						// does not.
						if (polygonArray != null && polygonArray.size() == 0)
						{
							continue;
						}

						Core.Entity gameObject = createEntity(levelObject, i);
						EntityTransform transformDataComponent = gameObject.getComponent<EntityTransform>(EntityTransform.index);
						if (transformDataComponent.IsDecor())
						{
							transformDataComponent.SetDecorIndex(relativeLayerOffset);
							++relativeLayerOffset;
						}

						if (gameObject.getComponent<BlackboardComponent>(BlackboardComponent.index).GetBool(CheckMarks.str_hasCheckmark))
						{
							CheckMarks.add(gameObject);
						}
						onEntityLoaded(i, gameObject);
						_entityLoaded.entity = gameObject;
						GameContext.eventRouter.fireEvent<EntityLoadedEvent>(_entityLoaded);
					}
				}
			}

			// Binding runs only after every layer has loaded, over the entities that createEntity
			// queued. The first entity that passes isMainBase becomes myWorkerBase.
			for (int i = 0; i < myEntitiesForBinding.GetCount(); ++i)
			{
				Core.Entity entity = myEntitiesForBinding.GetAt(i);
				GameContext.gameObjectDescriptorManager.bindEntity(entity);
				if (myWorkerBase == null && isMainBase(entity))
				{
					myWorkerBase = entity;
				}
			}

			// The binding list is static, so it is emptied here to keep entities from being bound
			// again by a later load.
			myEntitiesForBinding.Clear();

			addDestroyHandler(new HookHandler(() => { stopTasksListening(); }));
			UnitWorkQueue.unSerialize(serializer);

			processDeferredLinks();
			// Calc variables are restored only when the save has a "calcVars" array: all are reset
			// to defaults, then the saved values are applied.
			JsonSerializer.Array vars = serializer.getJsonSerializerArray("calcVars");
			if (vars != null)
			{
				List<CalcVar> calcVars = GameContext.logicManager.getVariables();
				for (int i = 0; i < calcVars.Count; ++i)
				{
					calcVars[i].setDefaultValue();
				}
				for (int i = 0; i < vars.size(); ++i)
				{
					JsonSerializer item = vars.getItem(i);
					GameContext.logicManager.setVariableValue(item.getStr("var"), item.getFloat("value"));
				}
			}

			// Auto-run is unblocked before actions and tasks are restored.
			FeatureBase.BlockAutoRun = false;

			ActionBase.unSerializeActions(serializer);
			Task.unSerializeTasks(serializer, getLevelNum());
		}

		/// <summary>
		/// True only when the entity's name equals the boot manager's base name and its descriptor
		/// role is the worker-base role. Both components must be present.
		/// </summary>
		private bool isMainBase(Core.Entity entity)
		{
			if (entity.getComponent<BlackboardComponent>(BlackboardComponent.index).GetName() != GameContext.GetBootManager().str_baseName)
			{
				return false;
			}

			if (entity.getComponent<GameObjectDescriptorComponent>(GameObjectDescriptorComponent.index).GetGameObjectDescriptor().getRole() != SystemStrings.str_workerBaseLowercase)
			{
				return false;
			}
			return true;
		}

		public override void onObjectCreated()
		{
			registerForUpdates();
			base.onObjectCreated();
		}

		/// <summary>
		/// Active-deep processing and decor index refreshing are suppressed during the base load,
		/// then each is run once over the whole level. This is followed by onObjectCreated.
		/// </summary>
		public override void loadFromFile(Str path)
		{
			setSuppressActiveDeeplyProcessing(true);
			myLevelObjects.setSuppressRefreshDecorIndexes(true);
			base.loadFromFile(path);
			setSuppressActiveDeeplyProcessing(false);
			myLevelObjects.setSuppressRefreshDecorIndexes(false);
			processActiveDeeply();
			myLevelObjects.refreshAllDecorIndexes();
			onObjectCreated();
		}

		/// <summary>
		/// Extra levels are numbered after the regular ones and titled from 1. With 30 regular and
		/// 10 extra levels: 33 gives 3, while 30 and 41 are returned unchanged.
		/// </summary>
		public static int getLevelTitle(int levelNum)
		{
			if (levelNum > ConfigConstants.LevelsNumber() && levelNum <= ConfigConstants.LevelsNumber() + ConfigConstants.ExtraLevelsNumber())
			{
				levelNum -= ConfigConstants.LevelsNumber();
				return levelNum;
			}
			return levelNum;
		}

		private readonly static List<Str> spotTypeNamesList = new List<Str>
		{
			Str.create("spot_blue"),
			Str.create("spot_yellow"),
			Str.create("spot_green")
		};

		/// <summary>
		/// Returns the shared static list itself, so changes made by callers affect every caller.
		/// </summary>
		public static List<Str> getSpotTypeNames()
		{
			return spotTypeNamesList;
		}

		/// <summary>
		/// Static queue of entities awaiting descriptor binding, filled by createEntity and drained
		/// by _unSerializeImpl.
		/// </summary>
		private static readonly ItemList<Core.Entity> myEntitiesForBinding = new ItemList<Core.Entity>(1024);
		/// <summary>
		/// Builds an entity from JSON. Mesh, spline and spine animators are created through
		/// EntityUtils with forced sequence switching, spots through SpotManager, and any other
		/// type gives null. After unSerialize, x and y are read again with getFloatRounded2 and
		/// applied. Outside the editor, non-decor entities are queued for binding.
		/// </summary>
		public static Core.Entity createEntity(JsonSerializer entityJson, int layer)
		{
			bool needToBind = !entityJson.getBool("isDecor", false);

			Str type = entityJson.getStr("type");

			Core.Entity newEntity = null;

			if (type == SystemStrings.str_meshAnimator || type == SystemStrings.str_splineAnimator || type == SystemStrings.str_spineAnimator)
			{
				newEntity = EntityUtils.createEntityForAnimator(entityJson.getStr("name"), layer, entityJson.getStr("sequenceName"), entityJson, SequenceSwitchType.Force, null);
				MeshAnimatorComponent animatorComponent = newEntity.getComponent<MeshAnimatorComponent>(MeshAnimatorComponent.index);
				if (animatorComponent != null)
				{
					animatorComponent.myForceSwitchingSequence = SequenceSwitchType.Force;
				}
				JsonSerializer.Array unitBrainArray = entityJson.getJsonSerializerArray("thoughts");
				// A "thoughts" array, even an empty one, gives the unit an idle brain. Its role
				// comes from the first thought, or falls back to worker when that role is empty.
				if (unitBrainArray != null)
				{
					Str role = SystemStrings.str_worker;
					if (unitBrainArray.size() > 0)
					{
						Str taskRole = unitBrainArray.getItem(0).getStr("role");
						if (!Str.isNullOrEmpty(taskRole))
						{
							role = taskRole;
						}
					}
					UnitsManager.insertBrain(newEntity, SystemStrings.str_idle, role);
				}
			}
			else if (type == SystemStrings.str_spot)
			{
				float positionX = entityJson.getFloat("x", 0.0f);
				float positionY = entityJson.getFloat("y", 0.0f);
				newEntity = SpotManager.createEntityForSpot(entityJson.getInt("t", 0), positionX, positionY, layer, 0.12f);
				EntityTransform transformComponent = newEntity.getComponent<EntityTransform>(EntityTransform.index);
				transformComponent.SetX(positionX);
				transformComponent.SetY(positionY);
				transformComponent.SetZ(EntityTransform.CalculateZ(layer, positionY));
			}

			if (newEntity != null)
			{
				newEntity.unSerialize(entityJson);
				EntityTransform transformDataComponent = newEntity.getComponent<EntityTransform>(EntityTransform.index);
				transformDataComponent.SetX(entityJson.getFloatRounded2("x", 0));
				transformDataComponent.SetY(entityJson.getFloatRounded2("y", 0));
				if (!GameContext.EditorMode && needToBind)
				{
					myEntitiesForBinding.Add(newEntity);
				}
			}
			return newEntity;
		}

		public virtual bool upgradeAllBuildings()
		{
			return false;
		}

		/// <summary>
		/// Parks and deactivates the shared selector and stops its updates. A missing
		/// AnimationComponent is logged as an error.
		/// </summary>
		protected void removeSpecialSelector()
		{
			TweenEngine.removeTween(mySpecialSelectorTween);
			if (mySpecialSelector != null)
			{
				WindowManager.park(mySpecialSelector, default(Vector3));
				AnimationComponent updaterComponent = mySpecialSelector.getEntity().getComponent<AnimationComponent>(AnimationComponent.index);
				if (updaterComponent != null)
				{
					updaterComponent.SetUpdateEnabled(false);
				}
				else
				{
					GameContext.GetLogger(LogLevel.error)?.Log("red", "Missing DeltaTimeUpdaterComponent for SpecialSelector");
				}
				mySpecialSelector.setActive(false);
			}
		}

		/// <summary>
		/// Schedules the selector on the worker base with a delay of 500. It fades in over 1, holds
		/// for 2, fades out over 1, and removes itself on completion. The chain is built once and
		/// rewound on later calls.
		/// </summary>
		protected void addSpecialSelectorToWorkerBase()
		{
			if (myWorkerBase != null)
			{
				GameContext.gameplayProcessor.Schedule(500, new JobCallback(() =>
				{
					addSpecialSelector(myWorkerBase);
					if (mySpecialSelectorTween == null)
					{
						mySpecialSelectorTween = new TweenChain(new ITween[] { TweenEffects.alphaEffect(mySpecialSelector, true, 0, 1, 1, EaseCubic.easeIn),
							new TweenDelay(2, 0), TweenEffects.alphaEffect(mySpecialSelector, true, 1, 0, 1, EaseCubic.easeOut) }, true);
						mySpecialSelectorTween.setTweenCompletedDelegate(new TweenCompleted(() => { removeSpecialSelector(); }));
					}
					mySpecialSelectorTween.rewind();
					TweenEngine.addTween(mySpecialSelectorTween);
				}), "workbase blinking");
			}
		}

		/// <summary>
		/// Static, so one selector animator is shared across levels, while its tween belongs to
		/// each level instance.
		/// </summary>
		private static MeshAnimator mySpecialSelector;
		private ITween mySpecialSelectorTween;

		/// <summary>
		/// Creates the selector lazily, scaled 1.4 by 0.7. It sits just in front of the target at z
		/// + 0.1. The Unity transform and TransformDataComponent are set to the same values so they
		/// agree.
		/// </summary>
		private void addSpecialSelector(Core.Entity targetEntity)
		{
			TweenEngine.removeTween(mySpecialSelectorTween);
			if (mySpecialSelector == null)
			{
				mySpecialSelector = AnimatorRegistry.createFromJson<MeshAnimator>(SystemStrings.str_effectsphere1rotate);
				mySpecialSelector.setSequence(SystemStrings.str_idle0);
				mySpecialSelector.transform.localScale = new Vector3(1.4f, 0.7f, 1);
				mySpecialSelector.TransformDataComponent.SetScale(1.4f, 0.7f);
				mySpecialSelector.addDestroyHandler(new HookHandler(() =>
				{
					if (mySpecialSelectorTween != null)
					{
						mySpecialSelectorTween.destroy();
					}
				}));
			}
			AnimationComponent updaterComponent = mySpecialSelector.getEntity().getComponent<AnimationComponent>(AnimationComponent.index);
			updaterComponent.Play();
			addChild(mySpecialSelector);
			EntityTransform transformComponent = targetEntity.getComponent<EntityTransform>(EntityTransform.index);
			mySpecialSelector.transform.localPosition = new Vector3(transformComponent.GetX(), transformComponent.GetY(), transformComponent.GetZ() + 0.1f);
			mySpecialSelector.TransformDataComponent.SetPositionXYZ(transformComponent.GetX(), transformComponent.GetY(), transformComponent.GetZ() + 0.1f);
			mySpecialSelector.setAlpha(1);
			mySpecialSelector.updateShader();
			mySpecialSelector.setActive(true);
			updaterComponent.SetUpdateEnabled(true);
		}

		protected override void calculateNewScrollAreaAndPosition(Vector2 finishPosition)
		{
			setScrollableAreaPosition(finishPosition);
		}

		protected override void setScrollableAreaPosition()
		{
			setScrollableAreaPosition(TransformDataComponent.GetPosition2D());
		}

		protected override EntityTransform getTransformDataComponentForScale()
		{
			return TransformDataComponent;
		}

		/// <summary>
		/// Clamps the position and writes it to TransformDataComponent only; the Unity transform is
		/// not touched here.
		/// </summary>
		public override void setScrollableAreaPosition(Vector2 position)
		{
			Vector2 clampedPosition = clampPosition(position);
			TransformDataComponent.SetX(clampedPosition.x);
			TransformDataComponent.SetY(clampedPosition.y);
		}

		public Vector2 getStartLevelPosition()
		{
			return myStartPosition;
		}

		/// <summary>
		/// Applies the clamped position to both the transform and TransformDataComponent, but keeps
		/// the unclamped value for getStartLevelPosition.
		/// </summary>
		private void setStartLevelPosition(Vector2 position)
		{
			Vector2 clampedPosition = clampPosition(position);
			PositionUtils.setLocalX(transform, clampedPosition.x);
			PositionUtils.setLocalY(transform, clampedPosition.y);
			TransformDataComponent.SetPositionXY(clampedPosition.x, clampedPosition.y);
			myStartPosition = position;
		}

		public Core.Entity myWorkerBase;


		/// <summary>
		/// In demolish mode, a newly registered entity gets its highlight on the next gameplay job.
		/// </summary>
		public void registerDemolishable(Core.Entity entity, FeatureBase featureBase)
		{
			myDemolishableEntitites.Add(entity);
			myDemolishFeatureMap.Put(entity, featureBase);

			if (isDemolishMode)
			{//  Init special effects for demolish mode for this entity, in a next frame
				GameContext.gameplayProcessor.Schedule(0, new JobCallback(() =>
				{ startDemolishModeSingleEntity(entity); }), "addDemolishEffects");
			}
		}


		public void unregisterDemolishable(Core.Entity entity)
		{
			myDemolishableEntitites.Remove(entity);
			myDemolishFeatureMap.Remove(entity);
			if (isDemolishMode)
			{
				stopDemolishModeSingleEntity(entity);
			}
		}


		/// <summary>
		/// Highlights every eligible registered entity and registers the click hook once. The next
		/// entity click always ends the mode, and demolishes the clicked entity first if it is
		/// registered.
		/// </summary>
		public void startDemolishMode()
		{
			isDemolishMode = true;
			for (int i = 0; i < myDemolishableEntitites.Count; i++)
			{
				startDemolishModeSingleEntity(myDemolishableEntitites[i]);
			}
			// register hook on Entity Click
			if (myDemolishModeEntityClickListener == null)
			{
				myDemolishModeEntityClickListener = GameContext.eventRouter.registerListener<EntityClickEvent>((evt) =>
				{
					Core.Entity entity = evt.myEntity;
					if (myDemolishableEntitites.Contains(entity))
					{
						demolishEntity(entity);
					}
					stopDemolishMode();
				});
			}
			GameContext.eventRouter.fireEvent(new StartDemolishModeEvent());
		}


		/// <summary>
		/// Removes highlights and restores click actions on all registered entities, regardless of
		/// eligibility, then drops the click hook.
		/// </summary>
		public void stopDemolishMode()
		{
			isDemolishMode = false;
			// remove effects from all registered Demolishable entities
			for (int i = myDemolishableEntitites.Count - 1; i >= 0; i--)
			{
				stopDemolishModeSingleEntity(myDemolishableEntitites[i]);
			}
			//unregister hook on Entity Click
			unlistenDemolishEntityClickListener();
			GameContext.eventRouter.fireEvent(new StopDemolishModeEvent());
		}

		private void unlistenDemolishEntityClickListener()
		{
			if (myDemolishModeEntityClickListener != null)
			{
				myDemolishModeEntityClickListener.unlisten();
				myDemolishModeEntityClickListener = null;
			}
		}


		/// <summary>
		/// The entity must be registered, since the map lookup has no fallback. It is unregistered
		/// before its feature actions run, and only when all of the feature's conditions pass.
		/// </summary>
		public void demolishEntity(Core.Entity entity)
		{
			FeatureBase featureBase = myDemolishFeatureMap[entity];
			if (featureBase.checkAllConditions(entity))
			{
				unregisterDemolishable(entity);
				featureBase.doActions(entity);
			}
		}


		/// <summary>
		/// Only entities whose feature conditions pass are highlighted and have their click actions
		/// disabled.
		/// </summary>
		private void startDemolishModeSingleEntity(Core.Entity entity)
		{
			FeatureBase featureBase = myDemolishFeatureMap[entity];
			if (featureBase.checkAllConditions(entity))
			{
				highlightForDemolish(entity);
				EntityUtils.disableClickActions(entity);
			}
		}


		private void stopDemolishModeSingleEntity(Core.Entity entity)
		{
			unhighlightForDemolish(entity);
			EntityUtils.enableClickActions(entity);
		}

		/// <summary>
		/// Only entities with a MeshAnimatorComponent are highlighted, with a brightness pulse
		/// stored under str_demolishHighlight.
		/// </summary>
		private void highlightForDemolish(Core.Entity entity)
		{
			MeshAnimatorComponent animatorComponent = entity.getComponent<MeshAnimatorComponent>(MeshAnimatorComponent.index);
			if (animatorComponent != null)
			{
				ITween tween = TweenEffects.pulseBrightnessForSelectedMAEffect(animatorComponent.GetMeshAnimator(), false, 0.5f);
				EntityUtils.addTweenToTweenComponent(entity, SystemStrings.str_demolishHighlight, tween, false);
				tween.rewind();
				TweenEngine.addTween(tween);
			}
		}


		/// <summary>
		/// A null entity is ignored; otherwise the highlight tween is removed by its name.
		/// </summary>
		private void unhighlightForDemolish(Core.Entity entity)
		{
			if (entity == null)
			{
				return;
			}
			EntityUtils.removeTweenFromTweenComponent(entity, SystemStrings.str_demolishHighlight);
		}
	}
}
