/*
 * Keeps one priority queue of work orders per worker role, plus a map from each target entity to
 * its order, and moves workers between their bases and jobs. An order enters through
 * tryAddToQueue: it is added to the queue of every actor role, its cost is spent, the target gets
 * a check mark and the map gets an entry. A worker then calls acceptWork, which takes the queue
 * head, assigns the worker and sends it along its path; parkWorkerAtBase later resets that worker
 * when it returns. cancelWorkOnItem undoes an order, refunds its cost and frees its dots.
 * WorkerBaseFeature registers, per role, the feature that the worker-creation and accept methods
 * look up.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using App;
using Collections;
using Components;
using Core;
using Events;
using Spots;
using WorkNodes;

using ni.animation.mesh;
using ni.ee.components;
using ni.events;
using ni.game.based;
using ni.game.gameresources.events;
using ni.game.logic;
using ni.game.logic.actions;
using ni.game.logic.features;
using ni.game.logic.Indicators;
using ni.game.spots;
using ni.game.units;
using ni.serialization;
using ni.utils;
using ni.utils.calc;
using ni.utils.str;
using Entity = Core.Entity;


namespace ni.game.logic.workqueue
{
	/// <summary>
	/// Static state shared by every caller; the static constructor hooks level unload so that the
	/// queues and the job map are emptied between levels.
	/// </summary>
	public static class UnitWorkQueue
	{
		/// <summary>
		/// A single event object reused by every queue: its role and count are overwritten before
		/// each fire, so a listener that keeps the reference sees later values.
		/// </summary>
		static readonly WorkOrderQueueEvent myEvent = new WorkOrderQueueEvent();

		/// <summary>
		/// Target entity to its work order. An order stays here after acceptActorWork removes it
		/// from its queue, so this map, not the queues, tells whether a target already has a job.
		/// </summary>
		static readonly KeyedRegistry<Entity, WorkOrder> mapJobs = new KeyedRegistry<Entity, WorkOrder>(true, "UnitWorkQueue.mapJobs");
		/// <summary>
		/// Role to queue, filled lazily by getQueue.
		/// </summary>
		static readonly KeyedRegistry<Str, WorkOrderQueue> myWorkQueue = new KeyedRegistry<Str, WorkOrderQueue>(true, "UnitWorkQueue.myWorkQueue");
		/// <summary>
		/// Scratch list reused by cancelWorkOnItem and cleared before each role's dots are
		/// collected, so it holds results for only one call at a time.
		/// </summary>
		static readonly ItemList<Dot> myDotsResult = new ItemList<Dot>(8);

		/// <summary>
		/// Creates up to count workers for the role. The loop stops early if the role's feature,
		/// its base or the base entity is gone, or if entity creation fails.
		/// </summary>
		public static void registerWorkersAmount(Str role, int count)
		{
			List<WorkerBase> workers = WorkerBaseComponent.GetBasesWithFreePlace(role);
			for (int i = 0; i < count; i++)
			{
				// Looked up again on each pass, so a base unbound during the loop stops further
				// creation.
				WorkerBaseFeature wbFeature = WorkerBaseFeature.getWorkerBaseFeature(role);
				if (wbFeature == null || wbFeature.WorkerBase == null || !wbFeature.myWorkerBaseEntity.isAlive()) return;
				Entity newEntity = GameContext.gameObjectDescriptorManager.createAndBindEntity(role, 0, true);
				if (newEntity == null)
				{ 
					GameContext.GetChannelLogger(LogLevel.debug)?.Log("Cannot create worker role = " + role);
					return;
				}
				EntityTransform entityTransform = newEntity.get<EntityTransform>(EntityTransform.index);
				// The new worker is hidden before it is placed; parkWorkerAtBase later sets
				// visibility from the blackboard.
				entityTransform.GetBaseObject().setActive(false);

				// The base list is fetched once before the loop, and free space is rechecked per
				// worker, so each worker goes to the first base that still has room.
				foreach (var workerBase in workers)
				{
					if (!workerBase.hasFreePlace()) continue;
					workerBase.addWorker(newEntity);
					UnitsManager.placeEntityAtDot(newEntity, wbFeature.getSpawnDot(newEntity), workerBase.Entity, false, 0f, 0f, 0f);
					entityTransform.ApplyChanges();
					break;
				}
				// Runs whether or not a base accepted the worker.
				parkWorkerAtBase(newEntity);
				newEntity.get<ThoughtComponent>(ThoughtComponent.index).GetMainThought().setRootTaskByName(SystemStrings.str_idle, null);
			}
		}
		/// <summary>
		/// Places every new worker at the role's main base on the given layer and takes its facing
		/// either from the base's animator or from the spawn dot's angle.
		/// </summary>
		public static void createWorkersInMainBase(Str role, int count, int layer = 0)
		{
			WorkerBase mainWB = WorkerBaseComponent.FindMainWorkerBase(role);
			if(mainWB == null) {
				GameContext.GetChannelLogger(LogLevel.debug)?.Log("Не найдена база для рабочего : " + role);
				// Returns before creating any worker when the role has no main base.
				return;
			}
			for(int i=0; i<count; i++) {
				WorkerBaseFeature wbFeature = WorkerBaseFeature.getWorkerBaseFeature(role);
				Entity newWorker = GameContext.gameObjectDescriptorManager.createAndBindEntity(role, layer, true);
				if (newWorker != null)
				{
					EntityTransform entityTransform = newWorker.get<EntityTransform>(EntityTransform.index);
					mainWB.addWorker(newWorker);
					Entity mainWBEntity = mainWB.Entity;
					Str spawnDotName = wbFeature.getSpawnDot(newWorker);
					UnitsManager.placeEntityAtDot(newWorker, spawnDotName, mainWBEntity, false, 0f, 0f, 0f);
					// The copyOrientation blackboard flag picks the source of the facing; without
					// it the named spawn dot's angle is used, and if that dot is missing the
					// facing is left unchanged.
					if (newWorker.get<BlackboardComponent>(BlackboardComponent.index).GetBool(SystemStrings.str_copyOrientation))
					{
						copyOrientationFromWb(newWorker, mainWBEntity);
					}
					else
					{
						Dot spawnDot = DotsComponent.FindDot(mainWBEntity, spawnDotName);
						if(spawnDot != null) extractOrientationFromDot(newWorker, spawnDot);
					}
					entityTransform.ApplyChanges();
					parkWorkerAtBase(newWorker);
					newWorker.get<ThoughtComponent>(ThoughtComponent.index).GetMainThought().setRootTaskByName(SystemStrings.str_idle, null);
				} else {
					GameContext.GetChannelLogger(LogLevel.debug)?.Log("Cannot create worker role = " + role);
					// One failed creation ends the loop, so later workers in the same count are
					// not made.
					return;
				}
			}
		}

		/// <summary>
		/// The active animator is read from the base's mesh and newAnimator from the worker's mesh.
		/// The computed index is applied to it and then to the worker's orientation.
		/// </summary>
		private static void copyOrientationFromWb(Entity newEntity, Entity wbEntity)
		{
			var mesh = wbEntity.get<MeshAnimatorComponent>(MeshAnimatorComponent.index);
			var activeAnimator = mesh.GetMeshAnimator();
			var newAnimator = newEntity.get<MeshAnimatorComponent>(MeshAnimatorComponent.index).GetMeshAnimator();
			// The Rad2Deg and Deg2Rad conversions cancel out. The base's direction is only
			// re-expressed as an index among the worker's own camera count, so a base with 8
			// directions can face a worker that has 16.
			float angle = OrientationComponent.ComputeOrientationAngle(activeAnimator.getCameraIndex(),
				activeAnimator.getCamerasCount()) * Mathf.Rad2Deg;
			int camerasCount = newAnimator.getCamerasCount();
			int cameraIndex = OrientationComponent.ComputeOrientationIndex(angle * Mathf.Deg2Rad, camerasCount);
			newAnimator.setCameraIndex(cameraIndex);
			newEntity.get<OrientationComponent>(OrientationComponent.index).SetOrientationByIndex(cameraIndex, camerasCount);
		}

		private static void extractOrientationFromDot(Entity newEntity, Dot dot)
		{
			var newAnimator = newEntity.get<MeshAnimatorComponent>(MeshAnimatorComponent.index).GetMeshAnimator();
			int camerasCount = newAnimator.getCamerasCount();
			// The dot's angle is stored in degrees and converted to radians before it is mapped to
			// a camera index.
			int cameraIndex = OrientationComponent.ComputeOrientationIndex(dot.myAngle * Mathf.Deg2Rad, camerasCount);
			newAnimator.setCameraIndex(cameraIndex);
			newEntity.get<OrientationComponent>(OrientationComponent.index).SetOrientationByIndex(cameraIndex, camerasCount);
		}

		/// <summary>
		/// Stores the parked camera index, position and sequence in the blackboard;
		/// parkWorkerAtBase later reads the camera and sequence back to restore the parked pose.
		/// </summary>
		public static void storeInitialCameraAndPosition(BlackboardComponent blackboardComponent, int cameraIndex, Vector3 position, int sequenceIndex)
        {
			blackboardComponent.SetInt(SystemStrings.str_workerParkedCamera, cameraIndex);
			blackboardComponent.SetVector3(SystemStrings.str_workerParkedPosition, position);
			blackboardComponent.SetInt(SystemStrings.str_workerParkedSequence, sequenceIndex);
		}

		/// <summary>
		/// Puts a worker back into its at-base state. On the first park the current pose is stored;
		/// on later parks the stored pose is restored. A returning bag job triggers its return
		/// actions, then the work state, path and status are reset and WorkerParkedEvent is fired.
		/// </summary>
		public static void parkWorkerAtBase(Entity worker)
		{
			var workerStatusComponent = worker.get<UnitWorkComponent>(UnitWorkComponent.index);
			var blackboardComponent = worker.get<BlackboardComponent>(BlackboardComponent.index);
			blackboardComponent.SetBool(SystemStrings.str_worker_parked, true);
			OrientationComponent orientationComponent = worker.get<OrientationComponent>(OrientationComponent.index);
			EntityTransform entityTransform = worker.get<EntityTransform>(EntityTransform.index);
			Str role = worker.get<GameObjectDescriptorComponent>(GameObjectDescriptorComponent.index).GetGameObjectDescriptor().getRole();
			MeshAnimator meshAnimator = worker.get<MeshAnimatorComponent>(MeshAnimatorComponent.index).GetMeshAnimator();
			// The stored camera key is what separates a repeat park from a first one. When it is
			// absent and the worker has no orientation component, nothing is stored.
			if (blackboardComponent.HasValue(SystemStrings.str_workerParkedCamera))
            {
				orientationComponent.SetOrientationByIndex(
					blackboardComponent.GetInt(SystemStrings.str_workerParkedCamera, 0),
					meshAnimator.getCamerasCount());
				meshAnimator.setSequence(
					blackboardComponent.GetInt(SystemStrings.str_workerParkedSequence, 0), 
					SequenceSwitchType.Normal);
			}
            else if (orientationComponent != null)
            {
				storeInitialCameraAndPosition(blackboardComponent,
											 orientationComponent.GetOrientationIndex(meshAnimator.getCamerasCount()),
											 entityTransform.GetPosition(),
											 meshAnimator.getCurrentSequenceIndex());
            }
			WorkOrder workOrder = workerStatusComponent.GetWorkOrder();
			// Compares Str references, not contents, so it matches only when the actor data holds
			// the very str_bagResult instance.
			if (workOrder != null && object.ReferenceEquals(workOrder.ActorWorkFeature.getActorData(role, 0).myResult, SystemStrings.str_bagResult))
			{
				// The ActorWorkFeature stored under str_actorWorkFeatureKey supplies the
				// return-to-base actions. The key is removed once those actions have run.
				FeatureBase returnedToBaseFeature = ((ActorWorkFeature)blackboardComponent.GetFeature(SystemStrings.str_actorWorkFeatureKey)).getReturnedToBaseFeature();
				if (returnedToBaseFeature != null)
				{
					returnedToBaseFeature.doActions(worker, null);
					var changeVariablesAction = returnedToBaseFeature.getActionByType(SystemStrings.str_changeVariables) as ChangeVariablesAction;
					if (changeVariablesAction != null)
					{
						var variables = changeVariablesAction.myVariables;
						if (variables.Count > 0)
							GameContext.eventRouter.fireEvent(new ResourcesAddedAtPositionEvent(variables, workerStatusComponent.TargetBase.get<EntityTransform>(EntityTransform.index).GetPosition()));
					}
					blackboardComponent.RemoveValue(SystemStrings.str_actorWorkFeatureKey);
				}
			}

			// Clearing the state has to come after the bag handling above, which still reads the
			// work order and TargetBase.
			workerStatusComponent.ClearState();
			// A pooled PathFollowerComponent is added when the worker lacks one;
			// processWorkRequest relies on it being present.
			PathFollowerComponent pathFollowerComponent = worker.get<PathFollowerComponent>(PathFollowerComponent.index) ?? (PathFollowerComponent)worker.add(GameContext.entityEngine.getComponentPool<PathFollowerComponent>());
			pathFollowerComponent.ClearTrip();
			workerStatusComponent.ApplyWorkerStatus(WorkerStatus.AtBase);
			// The visibleAtBase flag is written by WorkerBaseFeature.createWorkerBase for
			// self-based workers.
			meshAnimator.setActive(blackboardComponent.GetBool(Str.create("visibleAtBase")));
			GameContext.eventRouter.fireEvent(new WorkerParkedEvent(role));
		}

		public static bool isThereWork(Str role)
		{
			// getQueue creates an empty queue when none exists, so asking about an unknown role
			// registers one.
			return getQueue(role).count > 0;
		}

		/// <summary>
		/// Does nothing when the role has no registered base feature or its queue is empty;
		/// otherwise it serves the queue head to this worker.
		/// </summary>
		public static void acceptWork(Str role, Entity worker, IIndexedCollection<SpotNode> path)
		{
			WorkerBaseFeature wb = WorkerBaseFeature.getWorkerBaseFeature(role);
			if (wb == null) return;
			var queue = getQueue(role);
			if (queue == null || queue.count == 0) return;
			// minimumNode returns the tree's maximum, so the served order is the greatest one
			// under WorkOrder.CompareTo.
			TreeNode min = queue.minimumNode;
			var workOrder = (WorkOrder)min.Key;
			acceptActorWork(role, worker, queue, path, min, workOrder);
		}

		/// <summary>
		/// Peeks at the head without assigning or removing it; returns null when the queue is empty
		/// or the role has no base feature.
		/// </summary>
		public static WorkOrder getWorkOrderFromQueue(Str role)
		{
			var queue = getQueue(role);
			if (queue == null || queue.count == 0) return null;
			WorkerBaseFeature wb = WorkerBaseFeature.getWorkerBaseFeature(role);
			return wb==null ? null : (WorkOrder)queue.minimumNode.Key;
		}

		/// <summary>
		/// The order stays at the head until enough workers have joined. With a required count of
		/// 2, the first accept leaves it queued and the second removes it; the mapJobs entry stays
		/// either way.
		/// </summary>
		private static void acceptActorWork(Str role, Entity worker, WorkOrderQueue queue, IIndexedCollection<SpotNode> path, TreeNode min, WorkOrder workOrder)
		{
			workOrder.addWorker(role, worker);
			if (workOrder.getAssignedWorkersCount(role) == workOrder.ActorWorkFeature.getRequiredWorkersCount(role))
			{
				queue.remove(min);
			}

			GameContext.GetLogger(LogLevel.debug)?.Log("red", "WorkAccepted for item: " + EntityUtils.getEntityNameForLog(workOrder.TargetEntity, true) + ", currentTime: " + TimeManager.RealtimeSinceStartup.ToString() + "workerVersion=" + worker.GetVersion().ToString());
			processActorWorkRequest(role, worker, path, workOrder);
		}

		/// <summary>
		/// Hands the order and path to the worker. When the target has both dots and a blackboard,
		/// it also marks busy the dot named under str_DotToBeOccupied. The worker must already have
		/// a PathFollowerComponent.
		/// </summary>
		private static void processWorkRequest(WorkOrder workOrder, IIndexedCollection<SpotNode> path, Entity worker)
		{
			var workerStatus = worker.get<UnitWorkComponent>(UnitWorkComponent.index);

			workerStatus.SetWorkOrder(workOrder);
			worker.get<PathFollowerComponent>(PathFollowerComponent.index).ReplacePath(path);

			DotsComponent targetSpots = workOrder.TargetEntity.get<DotsComponent>(DotsComponent.index);
			BlackboardComponent blackboardComponent = workOrder.TargetEntity.get<BlackboardComponent>(BlackboardComponent.index);
			if(targetSpots != null && blackboardComponent != null)
			{
				string dotName = blackboardComponent.GetString(SystemStrings.str_DotToBeOccupied);

				// An empty or missing name, or an id with no matching dot, leaves every dot as it
				// was.
				if (!string.IsNullOrEmpty(dotName))
				{
					Dot dot = targetSpots.FindDotById(DotsComponent.ParseDotId(dotName));
					if (dot != null)
					{
						targetSpots.MarkBusy(dot.myId);
					}
				}
			}
		}

		/// <summary>
		/// Production work locks the worker at its workplace; any other work sends it out of base.
		/// </summary>
		public static void processActorWorkRequest(Str role, Entity worker, IIndexedCollection<SpotNode> path, WorkOrder workOrder)
		{
			processWorkRequest(workOrder, path, worker);
			var status = worker.get<UnitWorkComponent>(UnitWorkComponent.index);
			if(workOrder.ActorWorkFeature.isProductionWork())
				status.ApplyWorkerStatus(WorkerStatus.Locked);
			else status.ApplyWorkerStatus(WorkerStatus.OutOfBase);
		}

		/// <summary>
		/// Removes the order by value from that role's queue only, creating the queue if it was
		/// missing.
		/// </summary>
		static void deleteWorkOrder(Str role, WorkOrder work)
		{
			getQueue(role).remove(work);
		}

		/// <summary>
		/// Only takes the order out of this role's queue; the mapJobs entry, check mark, spent cost
		/// and busy counter are left as they are.
		/// </summary>
		public static void rejectWork(Str role, WorkOrder workOrder)
		{
			deleteWorkOrder(role, workOrder);
		}
		public static void removeJobTarget(Entity entity)
		{
			mapJobs.Remove(entity);
		}

		/// <summary>
		/// Empties the static state when a level unloads, without refunds or events.
		/// </summary>
		private static void onLevelUnLoaded(LevelUnLoadedEvent evt)
		{
			clearQueue();
		}

		/// <summary>
		/// Runs on first use of the class, which is when the unload listener is registered.
		/// </summary>
		static UnitWorkQueue()
		{
			GameContext.eventRouter.registerListener<LevelUnLoadedEvent>(onLevelUnLoaded);
		}

		/// <summary>
		/// The busy counter is incremented only when this call newly queued the order.
		/// </summary>
		public static void tryAddToQueue(WorkOrder workOrder)
		{
            // Both flags false means the target was dead or under construction. A queued result
            // with no mark change means the target already had a job, so nothing new was added.
            bool isQueued = _tryAddToQueue(workOrder, out bool isMarkChanged);
			// Calling this twice for one production target increments the counter once: the second
			// call finds the target in mapJobs and leaves the mark flag false.
			if (isMarkChanged && workOrder.ActorWorkFeature.isProductionWork())
				UnitWorkComponent.IncrementBusyWorkers();
			if (!isMarkChanged && !isQueued)
			{
				ActorWorkFeature actorWorkFeature = EntityUtils.getActorWorkFeature(workOrder.TargetEntity);
				if (actorWorkFeature!=null)
				{
					actorWorkFeature.doActionsWhenCannotQueueForFork(workOrder.TargetEntity);
				}
			}
		}

		/// <summary>
		/// Accepts targets without a job; in that case only the check mark is removed.
		/// </summary>
		public static void tryCancelWorkOnItem(Entity entity)
		{
			cancelWorkOnItem(entity, mapJobs.Get(entity));
		}

		public static bool isJobAdded(Entity entity)
		{
			return mapJobs.Get(entity) != null;
		}

		private static void cancelWorkOnItem(Entity entity, WorkOrder workOrder)
		{
			// Cancellation is refused while any worker is at the workplace; the order then stays
			// queued and mapped.
			if (workOrder != null && workOrder.myWorkersAtWorkPlace != 0) return;
			// The second argument tells CheckMarks whether a real order existed.
			CheckMarks.remove(entity, workOrder != null);

			if (workOrder != null)
			{
				removeJobTarget(workOrder.TargetEntity);
				workOrder.cancelWork();

				ActorWorkFeature actorWorkFeature = workOrder.ActorWorkFeature;

				var roles = actorWorkFeature.getActorRoles();
				// For every actor role, the order leaves that role's queue and the target's dots
				// matched by that role's interaction dot data are freed again. The target must
				// have a DotsComponent.
				for (int i = 0; i < roles.Count; i++)
				{
					var role = roles[i];
					deleteWorkOrder(role, workOrder);
					myDotsResult.Clear();
					DotsComponent dots = entity.get<DotsComponent>(DotsComponent.index);
					dots.CollectDotsByData(actorWorkFeature.getActorData(role, 0).myInteractionDot, myDotsResult);
					for (int j = 0; j < myDotsResult.Count(); j++)
					{
						dots.UnmarkBusy(myDotsResult.Get(j).myId);
					}
				}

				actorWorkFeature.refundCost();
				// The refund events fire only for a non-empty cost, and both receive the same cost
				// list.
				if (actorWorkFeature.getCost().Count > 0)
				{
					GameContext.eventRouter.fireEvent(new ResourcesAddedAtPositionEvent(actorWorkFeature.getCost(), entity.get<EntityTransform>(EntityTransform.index).GetPosition()));
					GameContext.eventRouter.fireEvent(new RefundCostEvent(actorWorkFeature.getCost()));
				}


				entity.get<BlackboardComponent>(BlackboardComponent.index).RemoveValue(SystemStrings.str_acceptedForWork);
				// Pairs with the increment in tryAddToQueue, so the busy counter drops only for
				// production work.
				if (workOrder.ActorWorkFeature.isProductionWork())
					UnitWorkComponent.DecrementBusyWorkers();
			}
		}

		/// <summary>
		/// Never returns null: a missing role gets a new empty queue, which is stored.
		/// </summary>
		private static WorkOrderQueue getQueue(Str role)
		{
			WorkOrderQueue workOrderQueue = myWorkQueue.Get(role);
			if (workOrderQueue == null)
			{
				workOrderQueue = new WorkOrderQueue(role);
				myWorkQueue.Put(role, workOrderQueue);
			}

			return workOrderQueue;
		}

		/// <summary>
		/// Returns false only for a dead or under-construction target. It returns true without
		/// changes when mapJobs already has the target. Otherwise the order goes into every actor
		/// role's queue and addCheckMark records it, and only that path sets markChanged.
		/// </summary>
		private static bool _tryAddToQueue(WorkOrder workOrder, out bool markChanged)
		{
			markChanged = false;
			
			if (!workOrder.TargetEntity.isAlive()) return false;
			if (EntityUtils.isUnderConstruction(workOrder.TargetEntity)) return false;
			if (mapJobs.Get(workOrder.TargetEntity) != null)
				return true;

			var roles = workOrder.ActorWorkFeature.getActorRoles();
			for (int i = 0; i < roles.Count; i++)
			{
				getQueue(roles[i]).add(workOrder);
			}

			addCheckMark(workOrder);
			markChanged = true;
			return true;
		}

		/// <summary>
		/// Spends the order's cost and reports it at the target's position, adds a check mark
		/// unless the feature blocks it, records the job and tags the target's blackboard. It then
		/// fires WorkerNameEvent for each actor role that has an available worker.
		/// </summary>
		public static void addCheckMark(WorkOrder workOrder)
		{
			var entityTransform = workOrder.TargetEntity.get<EntityTransform>(EntityTransform.index);
			var actorWorkFeature = workOrder.ActorWorkFeature;
			actorWorkFeature.canDoActionsAndSpend();
			var cost = actorWorkFeature.getCost();
			if (cost.Count > 0)
			{
				GameContext.eventRouter.fireEvent(new ResourcesRemovedAtPositionEvent(cost, entityTransform.GetPosition()));
			}

			if (!actorWorkFeature.isCheckMarkBlocked())
			{
				CheckMarks.add(workOrder.TargetEntity);
			}
			
			mapJobs.Put(workOrder.TargetEntity, workOrder);
			// The tag uses the same Str as key and value; cancelWorkOnItem removes it.
			workOrder.TargetEntity.get<BlackboardComponent>(BlackboardComponent.index).SetStr(SystemStrings.str_acceptedForWork, SystemStrings.str_acceptedForWork);
			IReadOnlyList<Str> actorRoles = actorWorkFeature.getActorRoles();
			for (int i = 0; i < actorRoles.Count; i++)
			{
				if(UnitWorkComponent.CountAvailableWorkers(actorRoles[i])>0)
					GameContext.eventRouter.fireEvent(new WorkerNameEvent(actorRoles[i]));
			}
		}
		/// <summary>
		/// Drops every job and every queue without refunds, dot unmarking or queue events.
		/// </summary>
		public static void clearQueue()
		{
			mapJobs.Clear();
			myWorkQueue.Clear();
		}


		/// <summary>
		/// Writes each non-empty queue as its role and its orders, walking from the head via next.
		/// mapJobs then receives only orders not already written in some queue, such as fully
		/// staffed orders that have left their queues.
		/// </summary>
		public static void serialize(JsonSerializer serializer)
		{
			JsonSerializer obj = serializer.addObject("UnitWorkQueue");
			PooledList<WorkOrder> addedItems = new PooledList<WorkOrder>(4, false, "");
			JsonSerializer.Array workQueueJSON = obj.addArray("workQueue", null);
			for (int keyIndex = 0; keyIndex < myWorkQueue.Count(); keyIndex++)
			{
				var queue = myWorkQueue.GetValueAt(keyIndex);
				if (queue.count > 0)
				{
					JsonSerializer queueEntryJson = workQueueJSON.addItem();
					queueEntryJson.add("role", myWorkQueue.GetKeyAt(keyIndex));
					var ordersJson = queueEntryJson.addArray("orders", null);
					TreeNode node = queue.minimumNode;
					while (node != null)
					{
						var orderJson = ordersJson.addItem();
						var workOrder = (WorkOrder)node.Key;
						addedItems.Add(workOrder);
						workOrder.serialize(orderJson);
						node = queue.next(node);
					}
				}
			}

			var mapJobsJson = obj.addArray("mapJobs", null);
			for (int mapJobIndex = 0; mapJobIndex < mapJobs.Count(); mapJobIndex++)
			{
				var workOrder = mapJobs.GetValueAt(mapJobIndex);
				// Contains scans the list, so this check costs one pass over all queued orders for
				// each mapped job.
				if (addedItems.Contains(workOrder))
					continue;
				var workOrderJson = mapJobsJson.addItem();
				workOrder.serialize(workOrderJson);
			}
		}
		/// <summary>
		/// Restores state without spending costs or adding check marks. Orders are built at once,
		/// but their map and queue inserts run later in deferred-link callbacks, and TargetEntity
		/// is read only when those callbacks run.
		/// </summary>
		public static void unSerialize(JsonSerializer serializer)
		{
			JsonSerializer obj = serializer.getObject("UnitWorkQueue");
			if (obj == null)
				return;

			
			// Entries in the mapJobs array are restored into the job map only; they belong to no
			// queue.
			JsonSerializer.Array queueEntriesJson = obj.getJsonSerializerArray("mapJobs");
			if (queueEntriesJson != null)
			{
				for (int i = 0; i < queueEntriesJson.size(); i++)
				{
					var itemJson = queueEntriesJson.getItem(i);
					WorkOrder workOrder = WorkOrder.getWorkOrder(itemJson.getObject("WorkOrder"));
					LevelObject.addDeferredLink(() =>
					{
						mapJobs.Put(workOrder.TargetEntity, workOrder);
					});
				}
			}

			queueEntriesJson = obj.getJsonSerializerArray("workQueue");
			if (queueEntriesJson != null)
			{
				for (int i = 0; i < queueEntriesJson.size(); i++)
				{
					var itemJson = queueEntriesJson.getItem(i);
					Str role = itemJson.getStr("role");
					var queuedItemsJSon = itemJson.getJsonSerializerArray("orders");
					// Each queued order is put into mapJobs as well as its role's queue, so every
					// restored queued order can be found by target. Each deferred add also fires
					// the queue event.
					for (int queueEntryIndex = 0; queueEntryIndex < queuedItemsJSon.size(); queueEntryIndex++)
					{
						var queuedItemJson = queuedItemsJSon.getItem(queueEntryIndex);
						WorkOrder workOrder = WorkOrder.getWorkOrder(queuedItemJson.getObject("WorkOrder"));
						LevelObject.addDeferredLink(() =>
						{
							mapJobs.Put(workOrder.TargetEntity, workOrder);
							getQueue(role).add(workOrder);
						});
					}
				}
			}
		}

		/// <summary>
		/// A red-black tree of orders sorted by QueueEntryComparer. Each mutation reports the role
		/// and the new count through the shared myEvent.
		/// </summary>
		private class WorkOrderQueue
		{
			private Str myRole;

			readonly ObjectRedBlackTree myQueue = new ObjectRedBlackTree(new QueueEntryComparer());

			public WorkOrderQueue(Str role)
			{
				myRole = role;
			}

			public int count
			{
				get { return myQueue.Count; }
			}

			/// <summary>
			/// Returns the tree's maximum node; the head of this queue is the greatest order.
			/// </summary>
			public TreeNode minimumNode
			{
				get { return myQueue.MaxNode(); }
			}

			public TreeNode next(TreeNode node)
			{
				return myQueue.Next(node);
			}

			public void add(WorkOrder workOrder)
			{
				myQueue.Insert(workOrder);
				myEvent.WorkerRole = myRole;
				myEvent.Count = myQueue.Count;
				GameContext.eventRouter.fireEvent(myEvent);
			}

			/// <summary>
			/// Removes by value, which cancel and reject use. The node overload below is for the
			/// head that acceptActorWork already holds.
			/// </summary>
			public void remove(WorkOrder workOrder)
			{
				myQueue.Remove(workOrder);

				myEvent.WorkerRole = myRole;
				myEvent.Count = myQueue.Count;
				GameContext.eventRouter.fireEvent(myEvent);
			}

			public void remove(TreeNode node)
			{
				myQueue.RemoveNode(node);

				myEvent.WorkerRole = myRole;
				myEvent.Count = myQueue.Count;
				GameContext.eventRouter.fireEvent(myEvent);
			}
		}

		/// <summary>
		/// Casts both keys to WorkOrder and defers to its CompareTo, so any other key type throws
		/// InvalidCastException.
		/// </summary>
		private class QueueEntryComparer : IComparer
		{
			public int Compare(object x1, object y1)
			{
				var x = (WorkOrder)x1;
				var y = (WorkOrder)y1;

				return x.CompareTo(y);
			}
		}
	}

	public class WorkerFreeEvent : AbstractEvent
	{
		public readonly Str ROLE;
		public readonly Entity myWorker;

		public WorkerFreeEvent(Str role, Entity worker)
		{
			ROLE = role;
			myWorker = worker;
		}
	}

	public class WorkerBusyEvent : AbstractEvent
	{
		public Str ROLE;

		public WorkerBusyEvent(Str role)
		{
			ROLE = role;
		}
	}

	public class WorkersAmountAtBaseChangedEvent : AbstractEvent
	{
		public readonly Str ROLE;
		public readonly int AMOUNT;

		public WorkersAmountAtBaseChangedEvent(Str role, int amount)
		{
			ROLE = role;
			AMOUNT = amount;
		}
	}
	/// <summary>
	/// Fired by cancelWorkOnItem with the refunded cost list.
	/// </summary>
	public class RefundCostEvent : AbstractEvent
    {
		public readonly IReadOnlyList<CalcVar> RESOURCES;

		public RefundCostEvent(IReadOnlyList<CalcVar> resources)
		{
			RESOURCES = resources;
		}
	}
	/// <summary>
	/// Fired on a refund at the target's position, and by parkWorkerAtBase with the variables of a
	/// returned bag at the base's position.
	/// </summary>
	public class ResourcesAddedAtPositionEvent : AbstractEvent
    {
		public readonly IReadOnlyList<CalcVar> RESOURCES;
		public Vector3 POSITION;
		public ResourcesAddedAtPositionEvent(IReadOnlyList<CalcVar> resources, Vector3 position)
        {
			RESOURCES = resources;
			POSITION = position;
		}
	}

	/// <summary>
	/// Fired by addCheckMark when an order's cost is spent.
	/// </summary>
	public class ResourcesRemovedAtPositionEvent : AbstractEvent
	{
		public readonly IReadOnlyList<CalcVar> RESOURCES;
		public Vector3 POSITION;

		public ResourcesRemovedAtPositionEvent(IReadOnlyList<CalcVar> resources, Vector3 position)
		{
			RESOURCES = resources;
			POSITION = position;
		}
	}

	public class WorkerArrivedEvent : AbstractEvent
    {
		public readonly Entity myTarget;
		public readonly Entity myWorker;

		public WorkerArrivedEvent(Entity worker, Entity target)
        {
			myTarget = target;
			myWorker = worker;
		}
    }
	public class CantDoActionsEvent : AbstractEvent
	{
		public readonly WorkOrder myWorkOrder;

		public CantDoActionsEvent(WorkOrder add)
		{
			myWorkOrder = add;
		}
	}

	/// <summary>
	/// Binds a worker role to an entity. A self-based entity becomes its own worker, housed at a
	/// labeled base or at a newly built one. Otherwise the entity hosts a base that workers created
	/// later join. Each bind registers this feature as the role's entry in a static map.
	/// </summary>
	public class WorkerBaseFeature : FeatureBase
	{
		private Str myDot;
		public bool mySelfBased;
		public bool myVisibleAtBase;
		private Str myWorkerBaseLabel;
		private int myCapacity;
		private Str myBrainName;

		private WorkerBase myWorkerBase;
		public Entity myWorkerBaseEntity => myWorkerBase?.Entity;
		public WorkerBase WorkerBase => myWorkerBase;

		/// <summary>
		/// Role to the most recently bound feature. unbind does not remove the entry, so a lookup
		/// can return a feature whose WorkerBase is null; registerWorkersAmount checks for that.
		/// </summary>
		private static readonly HashMap<Str, WorkerBaseFeature> myWorkerAcceptors = new HashMap<Str, WorkerBaseFeature>(true, "WorkerBaseFeature.myWorkerAcceptors");

		public WorkerBaseFeature(Str bindingKey, int index, FeatureBindKeyChain chain) : base(bindingKey, index, chain) { }

		public override void loadFromJson(JsonSerializer json)
		{
			base.loadFromJson(json);
			myDot = json.getStr("dot");
			myWorkerBaseLabel = json.getStr("workerBaseLabel");
			mySelfBased = json.getBool("selfbased", false);
			myVisibleAtBase = json.getBool("visibleAtBase", false);
			// Capacity defaults to int.MaxValue, so a base is unlimited unless the data sets it;
			// the brain defaults to idle.
			myCapacity = json.getInt("capacity", int.MaxValue);
			myBrainName = json.getStr("brain", SystemStrings.str_idle);
		}

		public Str getSpawnDotRaw() { return myDot; }
		/// <summary>
		/// Prefers the spawn dot from the worker's own descriptor's workerBase feature and falls
		/// back to this feature's dot.
		/// </summary>
		public Str getSpawnDot(Entity entity)
		{
			var feature = entity.get<GameObjectDescriptorComponent>(GameObjectDescriptorComponent.index).GetGameObjectDescriptor().getFeature(SystemStrings.str_workerBase) as WorkerBaseFeature;
			return feature == null ? myDot : feature.myDot;
		}

		public override void bind(Entity entity)
		{
			GameContext.GetLogger(null)?.Log("Called WorkerBaseFeature.bind() for entity " + EntityUtils.getEntityNameForLog(entity, true) + ", myRole = " + myRole);
			// The base is created before base.bind runs.
			createWorkerBase(entity);
			base.bind(entity);
		}

		public override Indicator setupIndicator(Entity entity, GameObjectDescriptorComponent gameObjectDescriptorComponent, Str indicatorName, Str workerRole)
		{

			// The entity must have a WorkerBaseComponent. The indicator is attached to, and
			// refreshed for, the base of workerRole only when such a base exists.
			WorkerBase workerBase = entity.get<WorkerBaseComponent>(WorkerBaseComponent.index).FindWorkerBase(workerRole);
			var indicator = base.setupIndicator(entity, gameObjectDescriptorComponent, indicatorName, workerRole);
			if (workerBase != null)
			{
				workerBase.Indicator = indicator;
				indicator.update();
			}

			return indicator;
		}
		
		private void createWorkerBase(Entity entity)
		{
			// Registration comes first, so the role resolves to this feature even before its base
			// exists.
			registerWorkerRole(myRole, this);
			BlackboardComponent bbc = entity.get<BlackboardComponent>(BlackboardComponent.index);
			if (mySelfBased)
			{
				// When auto-run is blocked, both the brain and the stored initial pose are
				// skipped, so the first park stores the pose instead.
				if (!FeatureBase.BlockAutoRun)
				{
					UnitsManager.insertBrain(entity, myBrainName, myRole);
				}
				entity.get<UnitWorkComponent>(UnitWorkComponent.index).ApplyWorkerStatus(WorkerStatus.AtBase);
				GameObjectDescriptorComponent gameObjectDescriptorComponent =
					entity.get<GameObjectDescriptorComponent>(GameObjectDescriptorComponent.index);

				GameContext.gameObjectDescriptorManager.getRoleTypeHandler(gameObjectDescriptorComponent.GetGameObjectDescriptor().getRoleType(), true)(entity, myRole);

				EntityTransform entityTransform = entity.get<EntityTransform>(EntityTransform.index);
				entityTransform.GetBaseObject().setActive(myVisibleAtBase);
				entityTransform.ApplyChanges();

				bbc.SetBool(SystemStrings.str_worker_parked, true);
				bbc.SetBool(Str.create("visibleAtBase"), myVisibleAtBase);
				var meshComponent = entity.get<MeshAnimatorComponent>(MeshAnimatorComponent.index);
				entity.get<OrientationComponent>(OrientationComponent.index).SetOrientationByIndex(meshComponent.GetMeshAnimator().getCameraIndex(), meshComponent.GetMeshAnimator().getCamerasCount());
				if (!FeatureBase.BlockAutoRun)
				{
					UnitWorkQueue.storeInitialCameraAndPosition(bbc, meshComponent.GetMeshAnimator().getCameraIndex(), entityTransform.GetPosition(), meshComponent.GetMeshAnimator().getCurrentSequenceIndex());
				}
				// A labeled entity serves as the base when one exists. Otherwise a new base object
				// named after the role is added to the level at the unit's X, Y and layer.
				Entity mainBase = null;
				if (!Str.isNullOrEmpty(myWorkerBaseLabel))
				{
					mainBase = BlackboardComponent.GetFirstLabeledEntity(myWorkerBaseLabel);
				}
				if (mainBase == null)
				{
					BaseObject mainBaseObject = BaseObjectClass.build("WORKERBASE: " + myRole, true);
					mainBase = mainBaseObject.getEntity();
					EntityTransform mainBaseTransform = mainBase.get<EntityTransform>(EntityTransform.index);
					((EELevelObject)LevelObject.getLevelObject()).addChild(mainBaseObject, default(Vector3), false);
					mainBaseTransform.SetX(entityTransform.GetX());
					mainBaseTransform.SetY(entityTransform.GetY());
					mainBaseTransform.SetLayer(entityTransform.GetLayer());
				}
				bbc.SetBool(SystemStrings.str_worker_parked, true);
				// addUnique reuses an existing WorkerBaseComponent, so several roles can share one
				// base entity.
				var workerBaseComponent = mainBase.addUnique<WorkerBaseComponent>(WorkerBaseComponent.index);
				myWorkerBase = workerBaseComponent.CreateWorkerBase(myRole, myCapacity, true);
				myWorkerBase.addWorker(entity);
				GameContext.eventRouter.fireEvent(new ActionEvent("registerWorkerRole"));
			}
			else
			{
				// A non-self-based entity hosts its own base; its workers come later from
				// registerWorkersAmount or createWorkersInMainBase.
				var ownWorkerBaseComponent = entity.addUnique<WorkerBaseComponent>(WorkerBaseComponent.index);
				myWorkerBase = ownWorkerBaseComponent.CreateWorkerBase(myRole, myCapacity, true);
			}
		}

		public override void unbind(Entity entity)
		{
			base.unbind(entity);
			// Unregisters the base but leaves the role's entry in myWorkerAcceptors pointing at
			// this feature.
			WorkerBaseComponent.UnregisterWorkerBase(myWorkerBase, true);
			if (mySelfBased)
			{
				entity.get<UnitWorkComponent>(UnitWorkComponent.index).ApplyWorkerStatus(WorkerStatus.None);
			}

			// After this, WorkerBase and myWorkerBaseEntity return null.
			myWorkerBase = null;
		}

		public static WorkerBaseFeature getWorkerBaseFeature(Str role)
		{
			return myWorkerAcceptors[role];
		}

		private static void registerWorkerRole(Str role, WorkerBaseFeature workerBaseFeature)
		{
			myWorkerAcceptors.Put(role, workerBaseFeature);
		}
	}
}
