/*
 * Finds and checks paths for units across the level's spot graph. An instance owns an
 * AsyncProcessor worker thread that queues and cancels jobs, and records that thread in a static
 * field. The static runPathFinding stores the start room, the target rooms, the threshold index
 * and the allowed blockers in static fields, then runs Dijkstra with costPathDelegate, which reads
 * those fields for every edge. Because of this shared static state, two searches must not run at
 * the same time. The other static methods check whether a path exists or can be passed for a role
 * or an entity, and whether a worker has reached a target.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using UnityEngine;
using App;
using App.Processing;
using Animation2;
using Collections;
using Components;
using Core;
using Events;
using Spots;
using ni.game.based;
using ni.game.logic;
using ni.game.logic.features;
using ni.game.logic.workqueue;
using ni.game.spots;
using ni.ui;
using ni.utils;
using ni.utils.draw;
using ni.utils.material;
using ni.utils.str;
using Entity = Core.Entity;

namespace ni.algo.graph {
	public class PathFinderServer {
		/// <summary>
		/// Set by every constructed instance to its processor's thread, so with several instances
		/// it holds the last one's thread; isAsyncTread compares the current thread against it.
		/// </summary>
		private static Thread THREAD;
		public delegate void PathFindingResult(PooledList<SpotNode> result, int finishSpotLayer);

		private readonly AsyncProcessor myProcessor;
		/// <summary>
		/// Room of the start spot at the current threshold, written by runPathFinding before each
		/// search and read by costPathDelegate.
		/// </summary>
		private static Node<SpotNode.Room> FROM_ROOM = null;
		/// <summary>
		/// Threshold index of the current search; costPathDelegate uses it to look up a child
		/// spot's room so that it matches FROM_ROOM and TO_ROOMS.
		/// </summary>
		private static int THRESHOLD_INDEX = 0;
		
		/// <summary>
		/// Entities that costPathDelegate lets the search cross at normal cost: the target entity
		/// and the character's workplace entity, refilled on each runPathFinding call.
		/// </summary>
		private static readonly SearchableList<Entity> FROM_BLOCKERS = new SearchableList<Entity>();
		/// <summary>
		/// The destination room plus the rooms of busy spots that count as reachable goals; a set,
		/// so a room added twice is kept once.
		/// </summary>
		private static readonly HashSet<Node<SpotNode.Room>> TO_ROOMS = new HashSet<Node<SpotNode.Room>>();
		/// <summary>
		/// Raw Dijkstra output, reused across calls; runPathFinding thins it into the caller's
		/// result list.
		/// </summary>
		private static readonly PooledList<SpotNode> tempPath = new PooledList<SpotNode>();
		/// <summary>
		/// Equals 1f; returned as the step cost for spots blocked by the level entity and for every
		/// step when blockers are ignored.
		/// </summary>
		private const float WAY_COMPLEX = 1000/1000f;
		/// <summary>
		/// Equals -1f; a negative step cost that costPathDelegate gives to spots holding a room
		/// separator, which pulls the search toward them.
		/// </summary>
		private const float WAY_BREAK = -1000/1000f;
		/// <summary>
		/// Margin added on every side of the target bounds in atPlace; for example bounds from -0.5
		/// to 0.5 at x = 2 accept x from 1.42 to 2.58.
		/// </summary>
		private const float DIST = 0.08f;
		
		public PathFinderServer(ErrorHandler exceptionHandler = null) {
			// The processor is started here, so jobs can be queued as soon as the constructor
			// returns.
			myProcessor = new AsyncProcessor(exceptionHandler);
			myProcessor.Start();
			THREAD = myProcessor.GetThread();
		}

		/// <summary> Перебрасывает делегат voidDelegate в другой поток исполнения. </summary>
		public int queueAsyncJob(ActionHandler voidDelegate, ValueCallback<int> functionJobCreated = null, long timeInMilliSeconds = 0) {
			// Runs the delegate on the worker thread after timeInMilliSeconds and returns the int
			// from Schedule; stopPathFinding and cancelJob pass such an int back to Cancel.
			return myProcessor.Schedule(timeInMilliSeconds, () => {
				voidDelegate();
			}, "queueAsyncJob", false, 0, functionJobCreated);
		}
		
		/// <summary>
		/// Sorts dots by ascending y; equal y returns 0, so their relative order depends on the
		/// sort used.
		/// </summary>
		private class InteractionDotsYComparer:IComparer<Dot> {
			public int Compare(Dot a, Dot b) {
				if (a.myPosition.y < b.myPosition.y) {
					return -1;
				} else if (a.myPosition.y > b.myPosition.y) {
					return 1;
				}
				return 0;
			}
		}

		/// <summary>
		/// Только ссылка либо внутри асинхронного потока, либо внутри вызовов runPathFinding
		/// </summary>
		private static readonly List<Dot> myDotsResult = new List<Dot>();
		/// <summary>
		/// Starts with capacity 8 and is cleared before each use in deprecatedFindPath; like
		/// myDotsResult it is shared static state.
		/// </summary>
		private static readonly ItemList<Vector3> myDotsPositionsResult = new ItemList<Vector3>(8);
		private static readonly Str str_actionsAtDistance = Str.create("actionsAtDistance");

		/// <summary>
		/// True only on the thread stored in THREAD; the message argument is not used.
		/// </summary>
		private static bool isAsyncTread(string message = null)
		{
			if (Thread.CurrentThread != THREAD)
			{
				return false;
			}

			return true;
		}

		/// <summary> Возвращает число очереди асинхронных задач.</summary>
		public int jobsCount() {
			return myProcessor.GetPendingCount();
		}

		/// <summary>
		/// Blocking search from one spot to another. It fills the static search state, runs
		/// Dijkstra into tempPath, then copies every third spot plus the last into result. Passing
		/// a result list reuses it (it is cleared); otherwise a new list is made. Null endpoints
		/// log an error and return the list empty, while terminator endpoints throw
		/// GameDataException.
		/// </summary>
		public static PooledList<SpotNode> runPathFinding(Entity character, SpotNode from, SpotNode to, int thresholdIndex, PooledList<SpotNode> result = null, bool ignoreBlocking = false, IIndexedCollection<SpotNode> toBusySpots = null, Entity toEntity = null, Entity targetEntity = null) {
			result = result ?? new PooledList<SpotNode>();
			isAsyncTread("Thread is not Async");

			if(from == null || to == null) {
				Debug.LogError("Отсутствует терейн под объектом, runPathFinding(SpotNode from, SpotNode to");
				return result;
			}

			if (from.isTerminator())
			{
				throw new GameDataException("Нельзя использовать терминирующий спот в качестве точки отправления");
			}
			if (to.isTerminator())
			{
				throw new GameDataException("Нельзя использовать терминирующий спот в качестве точки назначения");
			}

			FROM_ROOM = SpotManager.getRoom(from, thresholdIndex);
			TO_ROOMS.Clear();
			TO_ROOMS.Add(SpotManager.getRoom(to, thresholdIndex));
			
			// Widens the goal: a busy spot's room is accepted when one of its cost providers has
			// cost of at least 100000 and belongs to toEntity, or when toEntity is its only
			// blocker at this threshold.
			if (toBusySpots != null)
			{
				float threshold = SpotManager.getThresholdByIndex(thresholdIndex);
				for (int i = toBusySpots.GetCount() - 1; i >= 0; i--)
				{
					var toBusySpot = toBusySpots.GetItem(i);
					var providers = toBusySpot.getCostProviders();
					for (int j = providers.GetCount() - 1; j >= 0; j--)
					{
						var costProvider = providers.GetItem(j);
						if (costProvider.myCost >= 100000f)
						{
							if (costProvider.myEntity.Equals(toEntity))
							{
								TO_ROOMS.Add(SpotManager.getRoom(toBusySpots.GetItem(i), thresholdIndex));
							}
						}
					}
					if (toBusySpot.isOnlyBlocker(toEntity, threshold))
					{
						TO_ROOMS.Add(SpotManager.getRoom(toBusySpots.GetItem(i), thresholdIndex));
					}
				}
			}
			// All static fields read by costPathDelegate must be set before findPath runs below; a
			// second search started before this one finishes would replace them.
			THRESHOLD_INDEX = thresholdIndex;
			FROM_BLOCKERS.clear();
			tempPath.clear();
			
			if (targetEntity != null)
			{
				FROM_BLOCKERS.add(targetEntity);
			}

			if (character != null)
			{
				// The character's workplace entity becomes an allowed blocker, so the unit can
				// path through its own base.
				var workerBaseFeature = character.get<GameObjectDescriptorComponent>(GameObjectDescriptorComponent.index).GetWorkplaceEntity();
				if (workerBaseFeature != null)
				{
					FROM_BLOCKERS.add(workerBaseFeature);
				}
			}

			var graph = LevelObject.getLevelObject().getSpotGraph();
			result.clear();

			Node<SpotNode> spotFrom = graph.getNode(from);
			Node<SpotNode> spotTo = graph.getNode(to);
			float threshold2 = SpotManager.getThresholdByIndex(thresholdIndex);
			// With ignoreBlocking, or when SpotManager reports every spot unblocked, every step
			// costs WAY_COMPLEX and rooms and blockers are not looked at.
			if (ignoreBlocking || SpotManager.isAllUnblocked)
			{
				Dijkstra<SpotNode>.findPath(graph, spotFrom, spotTo, costPathDelegateIgnoreBlockers, priorityPathDijkstraDelegate, threshold2, tempPath);
			}
			else
			{
				Dijkstra<SpotNode>.findPath(graph, spotFrom, spotTo, costPathDelegate, priorityPathDijkstraDelegate, threshold2, tempPath);
			}

			// Keeps indices 0, 3, 6 and so on, then adds the last spot; for an 8-spot raw path the
			// result holds spots 0, 3, 6 and 7.
			for (var i = 0; i < tempPath.GetCount(); i+=3) {
				result.add(tempPath.GetItem(i));
			}
			if(tempPath.GetCount()>0)
				result.add(tempPath.GetItem(tempPath.GetCount()-1));
			return result;
		}

		/// <summary>
		/// Priority handed to Dijkstra: the node's cost minus the goal's cost, with no geometric
		/// distance involved.
		/// </summary>
		private static float priorityPathDijkstraDelegate(Node<SpotNode> node, Node<SpotNode> goal,float costThreshold) {
			return node.getValue().Cost - goal.getValue().Cost;
		}
		/// <summary>
		/// Straight-line distance in x and y from the node to the goal, or a flat 10000 when the
		/// node's cost reaches the threshold.
		/// </summary>
		private static float priorityPathDelegate(Node<SpotNode> node, Node<SpotNode> goal, float costThreshold) {
			SpotNode spot = node.getValue();
			if (spot.Cost >= costThreshold) {
				return 10000;
			}
			var from = spot.Position;
			var to = goal.getValue().Position;

			float x = from.x - to.x;
			float y = from.y - to.y;

			return Mathf.Sqrt(x * x + y * y);
		}

		/// <summary>
		/// Только ссылка внутри асинхронного потока
		/// </summary>
		public static PooledList<SpotNode> runPathFinding(Entity character, Vector2 fromPosition, Vector2 toPosition, int thresholdIndex,
			out int finishSpotLayer, PooledList<SpotNode> result = null, bool ignoreBlocking = false)
		{
			// The layer of the nearest end spot is reported out so callers can place a final point
			// on that layer; it is 0 when no end spot is found.
			SpotNode fromSpot = SpotManager.findNearestSpot(fromPosition);
			SpotNode toSpot = SpotManager.findNearestSpot(toPosition);
			// toSpot may be null when no spot is near the position; the overload above then
			// handles the missing spot.
			finishSpotLayer = toSpot != null ? toSpot.myLayer : 0;
			return runPathFinding(character, fromSpot, toSpot, thresholdIndex, result, ignoreBlocking);
		}

		public void stopPathFinding(int job) {
			myProcessor.Cancel(job);
		}

		/// <summary>
		/// Step cost for entering child. Spots whose room separators exceed the threshold cost
		/// child.Cost/1000 inside the start or goal rooms, and child.Cost/10000 when an allowed
		/// blocker owns them; outside those rooms, a separator above the threshold gives WAY_BREAK.
		/// Other spots cost WAY_COMPLEX when the level entity blocks them above the threshold, and
		/// child.Cost/10000 otherwise. For example, cost 500 gives 0.5 in the start room and 0.05
		/// on an ordinary spot.
		/// </summary>
		private static float costPathDelegate(SpotNode parent, SpotNode child, float costThreshold) {
			if (child.getCostForRoomSeparators() > costThreshold)
			{
				//child требует обойти: входом нужно оказаться в комнате from, что-бы затем выйти из нее, а входом нельзя в комнату to (что-бы затем в ней оказаться, и отбиться от нее) или нельзя войти в комнату ни from, ни to (что-бы потом из нее выйти)
				Node<SpotNode.Room> childRoomFrom = SpotManager.getRoom(child, THRESHOLD_INDEX);
				if (childRoomFrom != null)
				{
					if (childRoomFrom.Equals(FROM_ROOM))
					{
						// Blocked spots inside the start room cost ten times more than ordinary
						// spots, yet stay passable so the unit can leave its own room.
						return child.Cost / 1000f;
					}
					if (TO_ROOMS.Contains(childRoomFrom))
					{
						return child.Cost / 1000f;
					}
					if(!childRoomFrom.Equals(FROM_ROOM))
					{//ищем перегородки в вершинах, отрезающие вошедшую комнату, если найдены - для таких спотов total cost - WAY_BREAK (на них всегда приоритет)
						var childProviders = child.getCostProviders();
						bool foundRoomSeparator = false;
						for (int i = 0; i < childProviders.GetCount(); i++)
						{
							var childProvider = childProviders.GetItem(i);
							// An allowed blocker, such as the target or the unit's workplace, lets
							// the spot cost the same as an unblocked one.
							if (FROM_BLOCKERS.Contains(childProvider.myEntity))//работник живет в комнате TO, и хочет на нее забить
							{
								return child.Cost / 10000f;
							}
							if (childProvider.myRoomSeparator && childProvider.myCost > costThreshold)
							{
								foundRoomSeparator = true;
							}
						}
						if (foundRoomSeparator)
						{
							return WAY_BREAK;
						}
						return child.Cost / 10000f;
					}
				}
			}

			// The level's own entity as a provider above the threshold marks a blocked spot; it
			// gets the flat WAY_COMPLEX cost instead of its scaled cost.
			var providers = child.getCostProviders();
			var bo = LevelObject.getLevelObject().getEntity();
			for (var i = 0; i < providers.GetCount(); i++)
			{
				var costProvider = providers.GetItem(i);
				if (costProvider.myCost > costThreshold && bo.Equals(costProvider.myEntity))
				{
					return WAY_COMPLEX;
				}
			}
			return child.Cost / 10000f;
		}

		/// <summary>
		/// Every step costs the same here, so the search just minimizes the number of steps.
		/// </summary>
		private static float costPathDelegateIgnoreBlockers(SpotNode parent, SpotNode child, float costThreshold)
		{
			return WAY_COMPLEX;
		}

		/// <summary>
		/// Checks a path for a role to an entity. Without a role it takes the first role of the
		/// entity's actor work feature, and returns false when there is no such feature or it has
		/// no actors. It starts from the role's worker base entity, or failing that from the first
		/// entity holding any of the descriptor's base roles. workerBaseFeature is set whenever a
		/// role was found, even if the method later returns false.
		/// </summary>
		public static bool isPathExist(Entity itemToWorkOn, out WorkerBaseFeature workerBaseFeature, Str workerRole = null, bool searchPathToDot = true)
		{
			workerBaseFeature = null;
			if (workerRole == null)
			{
				var actorWorkFeature = EntityUtils.getActorWorkFeature(itemToWorkOn);
				if (actorWorkFeature == null)
				{
					return false;
				}
				if (actorWorkFeature.getTotalActorsCount() == 0)
				{
					return false;
				}
				workerRole = actorWorkFeature.getActorRoles()[0];
			}

			var threshold = SpotManager.getUnitThreshold(workerRole);
			workerBaseFeature = WorkerBaseFeature.getWorkerBaseFeature(workerRole);
			var entityWealth = WorkerBaseComponent.GetWorkerBaseEntity(workerRole);//ищем на базе типов
			if (entityWealth != null)
			{
				return isPathExist(entityWealth, itemToWorkOn, threshold, searchPathToDot: searchPathToDot);
			}

			GameObjectDescriptor gameObjectDescriptor = GameContext.gameObjectDescriptorManager.getDescriptor(workerRole);
			if (gameObjectDescriptor != null && gameObjectDescriptor.getBaseRole() != null)
			{
				foreach (var str in gameObjectDescriptor.getBaseRole())
				{
					var entitiesWithRole = GameContext.gameObjectDescriptorManager.getEntitiesWithRole(str);
					if (entitiesWithRole.Count > 0)
					{
						return isPathExist(entitiesWithRole[0], itemToWorkOn, threshold, searchPathToDot: searchPathToDot);
					}
				}
			}

			return false;
		}

		/// <summary>
		/// Finds the dot closest to point using only x and y; an empty list returns -1 with
		/// minSqrMagnitude left at float.MaxValue.
		/// </summary>
		private static int getNearestDot(ItemList<Vector3> interactionDots, Vector3 point, out float minSqrMagnitude) {
			int nearestDotIndex = -1;
			minSqrMagnitude = float.MaxValue;
			for (int i = 0; i < interactionDots.size(); i++) {
				var spawnToDot = new Vector2(point.x - interactionDots.get(i).x, point.y - interactionDots.get(i).y);
				if (spawnToDot.sqrMagnitude < minSqrMagnitude) {
					minSqrMagnitude = spawnToDot.sqrMagnitude;
					nearestDotIndex = i;
				}
			}

			return nearestDotIndex;
		}

		/// <summary>
		/// Walks the path, and at the first spot whose next step is longer than its distance to the
		/// nearest dot, removes every later spot and returns that dot's index. For example, a
		/// squared step of 0.04 against a squared dot distance of 0.01 cuts there. If no cut
		/// happens it returns the dot nearest the last spot. The path must not be empty.
		/// </summary>
		private static int cutPathToInteractionDots(PooledList<SpotNode> path, ItemList<Vector3> interactionDots)
		{
			for (int i = 0; i < path.GetCount() - 1; i++)
			{
				SpotNode spot = path.GetItem(i);
				SpotNode nextSpot = path.GetItem(i + 1);
				var uPos = spot.Position;
				var spotToNextSpot = nextSpot.Position - uPos;
				int nearestDotIndex = getNearestDot(interactionDots, uPos, out var minSqrMagnitude);
				if (spotToNextSpot.sqrMagnitude > minSqrMagnitude)
				{
					for (int j = path.GetCount() - 1; j > i; j--)
					{
						path.removeAt(j);
					}

					return nearestDotIndex;
				}
			}

			SpotNode lastSpot = path.GetItem(path.GetCount() - 1);
			return getNearestDot(interactionDots, lastSpot.Position, out var sqrMagnitude);
		}

		/// <summary>
		/// Snaps both positions to their nearest spots and asks SpotManager; a missing spot at
		/// either end returns false.
		/// </summary>
		private static bool isPathExist(Vector3 startPosition, Vector3 finishPosition, int thresholdIndex) {
			SpotNode finishSpot = SpotManager.findNearestSpot(finishPosition);
			SpotNode startSpot = SpotManager.findNearestSpot(startPosition);
			if (finishSpot == null || startSpot == null) {
				return false;
			}

			return SpotManager._sys_isPathExist(startSpot, finishSpot, thresholdIndex);
		}

		/// <summary>
		/// Checks a path from the from entity's dot to the to entity. When the target has busy
		/// spots, it checks against those and against the source's busy spots as blockers.
		/// Otherwise it logs a warning and compares the nearest spots to the start and to the
		/// interaction dot or the target's position.
		/// </summary>
		public static bool isPathExist(Entity from, Entity to, int thresholdIndex, Str interactionDotName = null, bool searchPathToDot = true, Str fromDotName = null)
		{
			if (from == null || to == null)
			{
				return false;
			}

			var levelItem = to.get<EntityTransform>(EntityTransform.index);
			if (levelItem == null)
			{
				return false;
			}
			var startPosition = (Vector2)DotsComponent.GetDotPosition(from, fromDotName);

			var aggregationWorkAIFeature = to.get<GameObjectDescriptorComponent>(GameObjectDescriptorComponent.index);
			if (aggregationWorkAIFeature != null)
			{
				var result = aggregationWorkAIFeature.GetBusySpots();
				if (result.GetCount() != 0)
				{
					var startSpot = SpotManager.findNearestSpot(startPosition);
					if (startSpot == null)
					{
						// No spot near the start means no path; the error is registered and false
						// returned.
						GameContext.errorManager.registerError("There is no spot at position: " + startPosition);
						return false;
					}

					var actingEntityBlockers = from.get<GameObjectDescriptorComponent>(GameObjectDescriptorComponent.index)?.GetBusySpots();
					return SpotManager._sys_isPathExist(startSpot, to, result, thresholdIndex, actingEntityBlockers, false, out _);
				}
			}

			{
				Debug.LogWarning("ПЛохой способ проверки наличия пути для:"+ EntityUtils.getEntityNameForLog(to, true));
				Dot interactionDot = DotsComponent.FindDot(to, interactionDotName);

				Vector3 finishPosition;
				if (searchPathToDot && interactionDot != null)
				{
					finishPosition = DotsComponent.ComputeWorldPosition(to, interactionDot, levelItem, false);
				}
				else
				{
					finishPosition = levelItem.GetPosition2D();
				}
				return isPathExist(startPosition, finishPosition, thresholdIndex);
			}
		}

		/// <summary>
		/// Starts from the spawn dot of the main worker base and checks a path to the given spot,
		/// passing the base's target spots when it has a descriptor component.
		/// </summary>
		public static bool isPathToMainWorkerBaseExist(SpotNode to)
		{
			Entity firstMainWorkerBase = WorkerBaseComponent.GetWorkerBaseEntity(SystemStrings.str_worker);
			var threshold = SpotManager.getUnitThreshold(SystemStrings.str_worker);
			var startPosition = (Vector2)DotsComponent.GetDotPosition(firstMainWorkerBase, SystemStrings.str_spawn_character);
			var startSpot = SpotManager.findNearestSpot(startPosition);
			if (startSpot == null)
			{
				GameContext.errorManager.registerError("There is no spot at position: " + startPosition);
				return false;
			}
			IIndexedCollection<SpotNode> result = null;
			var aggregationWorkAIFeature = firstMainWorkerBase.get<GameObjectDescriptorComponent>(GameObjectDescriptorComponent.index);
			if (aggregationWorkAIFeature != null)
			{
				result = aggregationWorkAIFeature.GetTargetSpots();
			}

			return SpotManager._sys_isPathExist(startSpot, to, threshold, result);
		}

		/// <summary>
		/// Только ссылка внутри асинхронного потока
		/// </summary>
		private static PooledList<SpotNode> deprecatedFindPath(Entity from, Entity to, int thresholdIndex, Str interactionDotName = null, bool searchPathToDot = true, bool checkPathOnly = false, Str fromDotName = null) {
			if (from == null || to == null) {
				return null;
			}
			var startPosition = (Vector2)DotsComponent.GetDotPosition(from, fromDotName);
			var levelItem = to.get<EntityTransform>(EntityTransform.index);
			if (levelItem == null) {
				return null;
			}

			Vector3 finishPosition;
			Dot interactionDot = DotsComponent.FindDot(to, interactionDotName);
			if (searchPathToDot && interactionDot != null) {
				finishPosition = DotsComponent.ComputeWorldPosition(to, interactionDot, levelItem, false);
			} else {
				finishPosition = levelItem.GetPosition2D();
			}
			SpotNode nearest = SpotManager.findNearestSpot(finishPosition);
			// Puts the nearest spot's layer into z, or the target's own layer when no spot is
			// near.
			finishPosition.z = nearest != null ? nearest.myLayer : levelItem.GetLayer();

			var path = runPathFinding(from, startPosition, finishPosition, thresholdIndex, out var finishSpotLayer);
			if (path.GetCount() == 0) {
				return path;
			}

			if (!Str.isNullOrEmpty(interactionDotName))
			{
				myDotsResult.Clear();
				var levelItems = to.get<DotsComponent>(DotsComponent.index);
				levelItems.FilterDots(myDotsResult);
				for (int j = myDotsResult.Count-1; j >= 0; j--)
				{
					// The first pass keeps dots whose data is the same Str reference as
					// interactionDotName, or whose text contains the interaction name.
					if (!ReferenceEquals(myDotsResult[j].myData, interactionDotName) && !myDotsResult[j].myData.String.Contains(SystemStrings.str_interaction.String))
					{
						myDotsResult.RemoveAt(j);
					}
				}
				for (int j = myDotsResult.Count-1; j >= 0; j--)
				{
					// Each kept dot is swapped for a clone whose z is raised by j * 0.0001, so the
					// clones differ by index and the component's own dots are left untouched.
					var clone = myDotsResult[j].clone();
					myDotsResult.RemoveAt(j);
					myDotsResult.Insert(j, clone);
					var p = clone.myPosition;
					clone.myPosition = new Vector3(p.x, p.y, p.z + j * 0.0001f);
				}
				for (int j = myDotsResult.Count - 1; j >= 0; j--)
				{
					var dot = myDotsResult[j];
					// Busy dots are dropped, and so are dots that are not the exact
					// interactionDotName reference, so dots kept only by the text match above do
					// not survive this pass.
					if (levelItems.IsBusy(dot.myId) || !ReferenceEquals(dot.myData,interactionDotName))
					{
						myDotsResult.RemoveAt(j);
					}
				}
				
				if (myDotsResult.Count > 0)
				{
					myDotsPositionsResult.clear();
					for (int j = 0; j < myDotsResult.Count; j++)
					{
						myDotsPositionsResult.add(DotsComponent.ComputeWorldPosition(to, myDotsResult[j], levelItem, false));
					}
					var dotIndex = cutPathToInteractionDots(path, myDotsPositionsResult);
					// Reserves the chosen dot through the component so later searches skip it in
					// the busy check above; the path then ends at that dot's world position.
					levelItems.MarkBusy(myDotsResult[dotIndex].myId);
					finishPosition = myDotsPositionsResult.get(dotIndex);
				}
			}
			if (checkPathOnly)
			{
				return path;
			}
			// The finish spot uses id -1 and takes its layer from the nearest spot found above.
			SpotNode finish = new SpotNode(-1, 0, 0,0.1f, nearest.myLayer);
			// Both branches place the finish at finishPosition; when the last path spot has an
			// entity, z is first set to the finish spot's layer.
			if (path.GetItem(path.GetCount() - 1).myEntity == null) {
				finish.Position = finishPosition;
			} else {
				finishPosition.z = finish.myLayer;
				finish.Position = finishPosition;
			}
			path.add(finish);

			return path;
		}

		/// <summary>
		/// A path counts as passable when it has no blocked spot, or when its blocked spots form
		/// one stretch held by a single room-separator entity other than workerBaseEntity. Blocked
		/// means a room-separator cost at or above the threshold. An empty path returns false, and
		/// blockers holds the separators found at the first blocked spot.
		/// </summary>
		public static bool isPathPassable(Entity workerBaseEntity, IIndexedCollection<SpotNode> path, float costThreshold, out IIndexedCollection<Entity> blockers) {
			blockers = null;
			if (path.GetCount() == 0) {
				return false;
			}
			Entity firstBlocker = null;
			
			for (int i = 0; i < path.GetCount(); i++) {
				var spot = path.GetItem(i);
				if (spot.getCostForRoomSeparators() >= costThreshold) {
					if (blockers == null)
					{
						var list = new PooledList<Entity>();
						var providers = spot.getCostProviders();
						
						for (int j = 0; j < providers.GetCount(); j++)
						{
							var costProvider = providers.GetItem(j);
							var entity = costProvider.myEntity;
							if (costProvider.myRoomSeparator && costProvider.myCost >= costThreshold && !entity.Equals(workerBaseEntity))
							{
								list.add(entity);
							}
						}
						blockers = list;
						// A blocked spot whose only separators belong to workerBaseEntity leaves
						// blockers null and is passed over.
						if (blockers.GetCount() == 0)
						{
							blockers = null;
							continue;
						}
					}

					if (firstBlocker == null)
					{
						firstBlocker = blockers.GetItem(0);
						// Two or more separators at the first blocked spot cannot be cleared as
						// one, so the path fails.
						if (blockers.GetCount() > 1)
						{
							return false;
						}
					}
					else
					{
						for (int i1 = 0; i1 < blockers.GetCount(); i1++)
						{
							if (!firstBlocker.Equals(blockers.GetItem(i1)))
							{
								return false;
							}
						}
					}
				} else if (firstBlocker != null) {
					// Once a blocker is recorded, any later spot under the threshold returns
					// false, so the blocked stretch must run to the path's end.
					return false;
				}
			}
			if (firstBlocker != null)
			{
				var lastSpot = path.GetItem(path.GetCount() - 1);
				// With a terminator at the end, the spot before it must itself be blocked and,
				// when blockers were found, all of its separators must be the first blocker.
				// Without a terminator, the last spot must be under the threshold.
				if (lastSpot.isTerminator())
				{
					var prevSpot = path.GetItem(path.GetCount() - 2);
					
					bool searchPassableFinishPoint = prevSpot.getCostForRoomSeparators() >= costThreshold;
					if(searchPassableFinishPoint)
					{
						var searchFinishBlockers = new PooledList<Entity>();
						var providers = prevSpot.getCostProviders();
						for (int j = 0; j < providers.GetCount(); j++)
						{
							var costProvider = providers.GetItem(j);
							if (costProvider.myRoomSeparator && costProvider.myCost >= costThreshold)
							{
								searchFinishBlockers.add(costProvider.myEntity);
							}
						}
						if (blockers != null)
						{
							for (int i = 0; i < searchFinishBlockers.GetCount(); i++)
							{
								
								if (!firstBlocker.Equals(searchFinishBlockers.GetItem(i)))
								{
									return false;
								}
							}
						}
					}
					return searchPassableFinishPoint;
				}

				return lastSpot.getCostForRoomSeparators() < costThreshold;
			}

			return true;
		}

		/// <summary>
		/// Fails when no worker of the role exists, passes right away for roles whose descriptor
		/// ignores spots, and otherwise checks a path for that role.
		/// </summary>
		public static bool isPathForActorPassable(Entity targetEntity, Str actorRole, bool searchPathToDot = true)
		{
			if (UnitWorkComponent.CountAllWorkers(actorRole) < 1)
			{
				return false;
			}
			
			var gameObjectDescriptor = GameContext.gameObjectDescriptorManager.getDescriptor(actorRole);
			if (gameObjectDescriptor != null)
			{
				if (gameObjectDescriptor.isIgnoreSpots()) {
					return true;
				}
			}
			return isPathExist(targetEntity, out _, actorRole, searchPathToDot);
		}

		/// <summary>
		/// An entity with no roles is checked for the default worker role; otherwise every role
		/// must have a path, and the first that fails returns false.
		/// </summary>
		public static bool isAllRequiredPathsPassable(Entity targetEntity, ActorWorkFeature actorWorkFeature)
		{
			var actorRoles = actorWorkFeature.getActorRoles();
			if (actorRoles.Count == 0)
			{
				//если не указана роль юнита, то работник
				if (!isPathExist(targetEntity, out _, SystemStrings.str_worker, true)) {
					return false;
				}
			}
			for (int i1 = 0; i1 < actorRoles.Count; i1++) {
				if (!isPathForActorPassable(targetEntity, actorRoles[i1], actorWorkFeature.searchPathToDot)) {
					return false;
				}
			}

			return true;
		}

		public static bool isPathPassable(Entity workerBaseEntity, IIndexedCollection<SpotNode> path, float costThreshold) {
			return isPathPassable(workerBaseEntity, path, costThreshold, out _);
		}

		/// <summary>
		/// Только ссылка внутри асинхронного потока
		/// </summary>
		private static bool getTargetForUnitWithoutBase(Core.Entity target, out Vector2 targetPosition, out Bounds boundsTarget) {
			var workerBaseFeature = target.get<GameObjectDescriptorComponent>(GameObjectDescriptorComponent.index).GetGameObjectDescriptor().getFeature(SystemStrings.str_workerBase) as WorkerBaseFeature;
			if (workerBaseFeature == null) {
				targetPosition = DotsComponent.GetDotPosition(target, null);
				boundsTarget = new Bounds();
				return true;
			}
			targetPosition = Vector2.zero;
			boundsTarget = new Bounds();
			return false;
		}

		/// <summary>
		/// Near any target spot within distanceToTarget, it clears the target's left-click
		/// listeners. If the actionsAtDistance feature exists, it runs the feature, sets the
		/// worker's target and returns false. Otherwise it returns true when the remaining
		/// checkpoints times 0.12 fit within the distance; for example 10 checkpoints at index 7
		/// give 0.36.
		/// </summary>
		public static bool atDistance(Entity worker, PathFollowerComponent pfcWorker, Entity target, float distanceToTarget) {
			if (!target.isAlive()) {
				return false;
			}
			var uPos = worker.get<EntityTransform>(EntityTransform.index).GetPosition2D();
			var workerBaseFeature = target.get<GameObjectDescriptorComponent>(GameObjectDescriptorComponent.index);
			var spots = workerBaseFeature.GetTargetSpots();
			for (int i = spots.GetCount() - 1; i >= 0; i--) {
				var spot = spots.GetItem(i);
				if ((uPos - spot.Position).magnitude < distanceToTarget) {
					target.get<MeshAnimatorComponent>(MeshAnimatorComponent.index).GetMeshAnimator().clearBubbleListeners(EventDispatcher._leftClickEvent);
					var featureBase = workerBaseFeature.GetGameObjectDescriptor().getFeature(str_actionsAtDistance);
					if (featureBase != null) {
						featureBase.doActions(entity:worker);
					} else {
						return (pfcWorker.GetCheckpointCount() - pfcWorker.GetCurrentCheckpointIndex()) * 0.12f <= distanceToTarget;
					}

					pfcWorker.SetTarget(target);
					return false;
				}
			}

			return false;
		}

		/// <summary>
		/// A target with an interaction dot always returns false here. Overlapping bounds push the
		/// worker out by the intersection and count as arrival. Otherwise the worker's default dot
		/// must lie inside the target bounds widened by DIST.
		/// </summary>
		public static bool atPlace(Entity worker, PathFollowerComponent pfcWorker, Entity target) {
			if (!target.isAlive()) {
				return false;
			}

			var itemWorker = worker.get<EntityTransform>(EntityTransform.index);
			var finishPosition = DotsComponent.FindDot(target, SystemStrings.str_interaction);
			if (finishPosition != null) { //есть точка взаимодействия
				return false;
			}

			var builder = target.get<EntityTransform>(EntityTransform.index).GetBaseObject();
			if (builder.areBoundsIntersects(itemWorker.GetBaseObject(),out var intersects, out var intersection)) {
				var pos = itemWorker.GetPosition2D() - intersection;
				itemWorker.SetPositionXY(pos.x, pos.y);
				itemWorker.ApplyChanges();
				return true;
			}
			// The bounds check reported an intersection but gave no correction, so the worker does
			// not count as arrived.
			if (intersects)
			{
				return false;
			}

			var playerSpawn = (Vector2)DotsComponent.GetDotPosition(worker, null);//позиция игрока (наиближайшая)
			if (!getTargetForUnitWithoutBase(target, out var targetPosition, out var boundsTarget)) {
				// Targets with a workerBase feature use the dot named by the empty Str and the
				// frame's bounding box instead of empty bounds.
				targetPosition = DotsComponent.GetDotPosition(target, Str.Empty);
				boundsTarget = builder.calculateFrameAABB();
			}
			float minX = targetPosition.x + boundsTarget.min.x - DIST;
			float maxX = targetPosition.x + boundsTarget.max.x + DIST;
			float minY = targetPosition.y + boundsTarget.min.y - DIST;
			float maxY = targetPosition.y + boundsTarget.max.y + DIST;

			if (playerSpawn.x >= minX && playerSpawn.x <= maxX && playerSpawn.y >= minY && playerSpawn.y <= maxY) {
				return true;
			}

			return false;
		}

		/// <summary>
		/// Returns the target whose path from deprecatedFindPath is passable and has the fewest
		/// spots. On a tie the earlier target is kept, targets with a null path are skipped, and
		/// null is returned when none qualifies.
		/// </summary>
		public static Entity getEntityWithShortestPath(Entity who, List<Entity> targets, int thresholdIndex)
		{
			int shortestPathSize = Int32.MaxValue;
			Entity entityWithShortestPath = null;
			for (int i = 0; i < targets.Count; i++)
			{
				var path = deprecatedFindPath(who, targets[i], thresholdIndex);
				if (path == null)
				{
					continue;
				}
				var moveComponent = who.get<UnitWorkComponent>(UnitWorkComponent.index);
				// Passability ignores separators of the unit's current base when it has one.
				if (isPathPassable(moveComponent != null && moveComponent.CurrentBase != null ? moveComponent.CurrentBase : null, path, SpotManager.getThresholdByIndex(thresholdIndex))) {
					if (shortestPathSize > path.GetCount())
					{
						shortestPathSize = path.GetCount();
						entityWithShortestPath = targets[i];
					}
				}
			}
			return entityWithShortestPath;
		}
		
		//Только для визуализации - DEBUG ONLY
		private static readonly List<LineRenderer> _lineRenderers = new List<LineRenderer>();
		/// <summary>
		/// Destroys the previously drawn lines, then draws the bounds rectangle in red and a short
		/// yellow mark at the worker position. Each line gets its own new unlit material.
		/// </summary>
		private static void drawGizmos(float minX,float minY, float maxY, float maxX,  Vector2 workerPosition2)
		{
			for (int i = 0; i < _lineRenderers.Count; i++)
			{
				BaseObject.staticDestroy(_lineRenderers[i]);
			}
			_lineRenderers.Clear();
			float width = 0.02f;
            Vector3 point0 = new Vector3(minX, minY, 0);
            Vector3 point1 = new Vector3(minX, maxY, 0);
            Vector3 point2 = new Vector3(maxX, maxY, 0);
            Vector3 point3 = new Vector3(maxX, minY, 0);

            var lineRenderer = DrawUtils.createLine(point0, point1, width, width);
            lineRenderer.sharedMaterial = new Material(Shader.Find("Unlit/Color"));
            lineRenderer.sharedMaterial.SetColor(MaterialUtils._Color, Color.red);
            _lineRenderers.Add(lineRenderer);
			
            var lineRenderer2 = DrawUtils.createLine(point1, point2, width, width);
            lineRenderer2.sharedMaterial = new Material(Shader.Find("Unlit/Color"));
            lineRenderer2.sharedMaterial.SetColor(MaterialUtils._Color, Color.red);
            _lineRenderers.Add(lineRenderer2);
			
            var lineRenderer3 = DrawUtils.createLine(point2, point3, width, width);
            lineRenderer3.sharedMaterial = new Material(Shader.Find("Unlit/Color"));
            lineRenderer3.sharedMaterial.SetColor(MaterialUtils._Color, Color.red);
            _lineRenderers.Add(lineRenderer3);
			
            var lineRenderer4 = DrawUtils.createLine(point3, point0, width, width);
            lineRenderer4.sharedMaterial = new Material(Shader.Find("Unlit/Color"));
            lineRenderer4.sharedMaterial.SetColor(MaterialUtils._Color, Color.red);
            _lineRenderers.Add(lineRenderer4);
			
			Vector3 point5 = new Vector3(workerPosition2.x-0.01f, workerPosition2.y-0.01f, 0);
            Vector3 point6 = new Vector3(workerPosition2.x+0.01f, workerPosition2.y+0.01f, 0);
            var lineRenderer5 = DrawUtils.createLine(point5, point6, 0.05f, 0.05f);
            lineRenderer5.sharedMaterial = new Material(Shader.Find("Unlit/Color"));
            lineRenderer5.sharedMaterial.SetColor(MaterialUtils._Color, Color.yellow);
            _lineRenderers.Add(lineRenderer5);
		}

		public void cancelJob(int pathFinderJob) {
			myProcessor.Cancel( pathFinderJob);
		}

		/// <summary>
		/// Clears every queued job on the processor at once.
		/// </summary>
		public void cancelAllJobs() {
			myProcessor.Clear();
		}
		
		/// <summary>
		/// DEBUG only
		/// </summary>
		/// <param name="path"></param>
		/// <returns></returns>
		public static bool isCorrectPath(List<SpotNode> path)
		{
			if (path == null)
			{
				return false;
			}
			var isCorrect = true;
			for (int i = 0; i < path.Count; i++)
			{
				for (int j = i + 1; j < path.Count; j++)
				{
					if (path[i] == path[j])
					{
						GameContext.GetLogger(LogLevel.debug)?.Log("found duplicates spots", Array.Empty<object>());
						isCorrect = false;
					}
				}
				var currentSpot = path[i].myGraphNode;
				var isNextIndexValid = i + 1 < path.Count;
				if (isNextIndexValid)
				{
					var nextSpot = path[i+1].myGraphNode;
					if (!currentSpot.getChildren().Contains(nextSpot) || !currentSpot.getParents().Contains(nextSpot))
					{
						GameContext.GetLogger(LogLevel.debug)?.Log("Error, found not connected spot", Array.Empty<object>());
						isCorrect = false;
					}
				}
			}
			return isCorrect;
		}
	}
}
