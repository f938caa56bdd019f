/*
 * Holds the work state of one worker entity: its work order, role, working process, current and
 * target base, and the spot it has locked. Static per-role registries track every worker as at
 * base, out of base (busy or locked), or free out of base. ApplyWorkerStatus moves the owner
 * between these registries and fires count and busy/free events. Saving stores the bases as entity
 * GUIDs, which findLinks resolves after the level objects exist. A static listener empties all
 * three registries when a level unloads.
 */
using System;
using App;
using Collections;
using Core;
using Events;
using Spots;
using ni.ee.components;
using ni.game.based;
using ni.game.logic;
using ni.game.logic.workqueue;
using ni.game.spots;
using ni.serialization;
using ni.utils.str;
using UnityEngine;
using Entity = Core.Entity;
using ComponentKey = Core.ComponentKey;

namespace Components
{
    public class UnitWorkComponent : ComponentKey   {
        public  static readonly int index = Animation2.TypeRegistry.getTypeInfo(typeof(UnitWorkComponent)).getIndex();

        /// <summary>
        /// Multiplier for job speed. The default is always 1, and ResetComponent restores that
        /// default.
        /// </summary>
        public  SpeedProvider myJobSpeedCoeff = () => 1.0f;

        WorkOrder myWorkOrder;

        public WorkOrder GetWorkOrder() {
            return myWorkOrder;
        }

        /// <summary>
        /// Only null to order, or order to null, is allowed. To replace an order, clear it with
        /// null first. Loading into a component that already holds an order throws.
        /// </summary>
        public void SetWorkOrder(WorkOrder workOrder) {
            if (myWorkOrder != null && workOrder != null) {
                throw new Animation2.GameLoadException("Illegal set for myWorkRequest");
            }

            myWorkOrder = workOrder;
        }

        public Entity CurrentBase;

        public Str myRole;

        public WorkingProcess myWorkingProcess;

        WorkerStatus myWorkerStatus;

        /// <summary>
        /// Prefers the workerBase feature on a live current base and otherwise falls back to the
        /// shared feature looked up by role.
        /// </summary>
        public WorkerBaseFeature GetWorkerBaseFeature() {
            if (CurrentBase   != null && CurrentBase.isAlive()) {
                var wb = (WorkerBaseFeature) CurrentBase.getComponent<GameObjectDescriptorComponent>(GameObjectDescriptorComponent.index).GetGameObjectDescriptor().getFeature(SystemStrings.str_workerBase);
                if (wb != null) {
                    return wb;
                }
            }

            return WorkerBaseFeature.getWorkerBaseFeature(myRole);
        }

        public Entity TargetBase;
        Guid        myTargetBaseLink;
        Guid        myCurrentBaseLink;

        /// <summary>
        /// SetPositionSpot(null) also unlocks any spot the worker held.
        /// </summary>
        public override void ClearState() {
            SetWorkOrder(null);
            TargetBase = null;
            myTargetBaseLink = new Guid();
            myCurrentBaseLink = new Guid();

            SetPositionSpot(null);
        }

        /// <summary>
        /// Also forgets the role and current base and restores the default speed of 1.
        /// </summary>
        public override void ResetComponent() {
            ClearState();
            myRole = null;
            CurrentBase = null;
            myJobSpeedCoeff = () => 1.0f;
        }

        public  WorkerStatus GetWorkerStatus() {
            return myWorkerStatus;
        }

        /// <summary>
        /// The new status is stored first and decides which registries receive the owner. None only
        /// takes it out of the at-base list. AtBase moves it out of both out-of-base lists into the
        /// at-base list. FreeOutOfBase moves it from busy to free. OutOfBase and Locked mark it
        /// busy and clear its parked flag.
        /// </summary>
        public void ApplyWorkerStatus(WorkerStatus status) {
            myWorkerStatus = status;
            var worker = GetOwner().getEntity();
            switch (GetWorkerStatus()) {
                case WorkerStatus.None:
                    removeFromWorkersAtBaseQueue(myRole, worker);
                  break;
                case WorkerStatus.AtBase:
                    getWorkersOutOfBaseQueue(myRole).remove(worker);
                    removeFromFreeWorkersOutOfBase(myRole, worker);
                    getWorkersAtBaseQueue(myRole).add(worker);
                    // Listeners get the at-base count after the move.
                    GameContext.eventRouter.fireEvent(new WorkersAmountAtBaseChangedEvent(myRole, CountWorkersAtBase(myRole)));
                  break;
                case WorkerStatus.FreeOutOfBase:
                    getWorkersOutOfBaseQueue(myRole).remove(worker);
                    getFreeWorkersOutOfBaseQueue(myRole).add(worker);
                    removeFromWorkersAtBaseQueue(myRole, worker);
                    GameContext.eventRouter.fireEvent(new WorkerFreeEvent(myRole, worker));
                  break;
                case WorkerStatus.OutOfBase:
                case WorkerStatus.Locked:
                    getWorkersOutOfBaseQueue(myRole).add(worker);
                    removeFromFreeWorkersOutOfBase(myRole, worker);
                    removeFromWorkersAtBaseQueue(myRole, worker);
                    GameContext.eventRouter.fireEvent(new WorkerBusyEvent(myRole));
                    
                    var blackboard = worker.getComponent<BlackboardComponent>(BlackboardComponent.index);
                    // A busy worker is no longer parked, so its stored parked flag is dropped.
                    if (blackboard.HasValue(SystemStrings.str_worker_parked)) {
                        blackboard.RemoveValue(SystemStrings.str_worker_parked);
                    }
                    
                    GameContext.eventRouter.fireEvent(new WorkersAmountAtBaseChangedEvent(myRole, CountWorkersAtBase(myRole)));

                  break;
                default:  break;
            }
        }

        /// <summary>
        /// The working process is written only with a work order, and the bases are written as
        /// entity ids.
        /// </summary>
        public override void serialize(JsonSerializer serializer) {
            base.serialize(serializer);
            var dto = serializer.addObject("UnitWorkComponent");
            if (GetWorkOrder() != null) {
                GetWorkOrder().serialize(dto);
                dto.add("myWorkingProcess", myWorkingProcess.ToString());
            }

            if (TargetBase != null) {
                dto.add("TargetBase", TargetBase.getId().ToString());
            }

            if (CurrentBase != null) {
                dto.add("CurrentBase", CurrentBase.getId().ToString());
            }

            dto.add("myRole", myRole);
            dto.add("WorkerStatus", GetWorkerStatus().ToString());
        }

        /// <summary>
        /// Bases are only known by GUID here. findLinks turns them into entities later through the
        /// deferred-link pass, while the status is applied at once and registers the worker in the
        /// static lists.
        /// </summary>
        public override void unSerialize(JsonSerializer serializer) {
            base.unSerialize(serializer);
            var data = serializer.getObject("UnitWorkComponent");

            if (data != null) {
                var woD = data.getObject("WorkOrder");

                if (woD != null) {
                    SetWorkOrder(WorkOrder.getWorkOrder(woD));
                }

                // A missing or unreadable value leaves the enum at its default value, because
                // TryParse still assigns the out argument.
                Enum.TryParse(data.getString("myWorkingProcess", ""), out myWorkingProcess);

                myRole = data.getStr("myRole");

                var _targetBaseId = data.getString("TargetBase", "");
                if (!string.IsNullOrEmpty(_targetBaseId)) {
                    Guid.TryParse(_targetBaseId, out myTargetBaseLink);
                }

                _targetBaseId = data.getString("CurrentBase", "");
                if (!string.IsNullOrEmpty(_targetBaseId)) {
                    Guid.TryParse(_targetBaseId, out myCurrentBaseLink);
                }

                LevelObject.addDeferredLink(findLinks);
                
                // A missing status parses to the enum's default value, and that value is what
                // ApplyWorkerStatus then gets.
                Enum.TryParse(data.getString("WorkerStatus", ""), out WorkerStatus workerStatus);
                ApplyWorkerStatus(workerStatus);
            }
        }

        /// <summary>
        /// An empty GUID means nothing was saved, and the existing reference is kept.
        /// </summary>
        void findLinks() {
            if (myTargetBaseLink != new Guid()) {
                TargetBase = Entity.getEntityByGuid(myTargetBaseLink);
            }
            if (myCurrentBaseLink != new Guid()) {
                CurrentBase = Entity.getEntityByGuid(myCurrentBaseLink);
            }
        }

        /// <summary>
        /// Workers that placed in associated base.
        /// </summary>
        static readonly HashMap<Str, PooledList<Entity>> myWorkersAtBase = new HashMap<Str, PooledList<Entity>>(true, "UnitWorkComponent.myWorkersAtBase");

        /// <summary>
        /// Workers that have chosen to leave base.
        /// </summary>
        static readonly HashMap<Str, PooledList<Entity>> myFreeWorkersOutOfBase = new HashMap<Str, PooledList<Entity>>(true, "UnitWorkComponent.myFreeWorkersOutOfBase");

        /// <summary>
        /// Workers that are busy, meaning OutOfBase or Locked status.
        /// </summary>
        static readonly HashMap<Str, PooledList<Entity>> myWorkersOutOfBase     = new HashMap<Str, PooledList<Entity>>(true, "UnitWorkComponent.myWorkersOutOfBase");

        /// <summary>
        /// Runs once per type, so one unload listener serves all instances.
        /// </summary>
        static UnitWorkComponent() {
            GameContext.eventRouter.registerListener<LevelUnLoadedEvent>((e) => {
                                                            myWorkersAtBase.Clear();
                                                            myWorkersOutOfBase.Clear();
                                                            myFreeWorkersOutOfBase.Clear();
                                                        });
        }

        public static IIndexedCollection<Entity> GetFreeWorkersOutOfBase(Str workerRole) {
            return getFreeWorkersOutOfBaseQueue(workerRole);
        }

        /// <summary>
        /// Creates an empty list for a role on first use, so callers never get null. The other two
        /// queue getters do the same.
        /// </summary>
        static PooledList<Entity> getFreeWorkersOutOfBaseQueue(Str workerRole) {
            var list = myFreeWorkersOutOfBase[workerRole];
            if (list == null) {
                list = new PooledList<Entity>(4, false, "");
                myFreeWorkersOutOfBase.Put(workerRole, list);
            }

            return list;
        }

        static void removeFromWorkersAtBaseQueue(Str workerRole, Entity worker) {
            getWorkersAtBaseQueue(workerRole).remove(worker);
        }

        static void removeFromFreeWorkersOutOfBase(Str workerRole, Entity worker) {
            getFreeWorkersOutOfBaseQueue(workerRole).remove(worker);
        }

        public static IIndexedCollection<Entity> GetWorkersAtBase(Str workerRole) {
            return getWorkersAtBaseQueue(workerRole);
        }

        static PooledList<Entity> getWorkersAtBaseQueue(Str workerRole) {
            var list = myWorkersAtBase[workerRole];

            if (list == null) {
                list = new PooledList<Entity>(4, false, "");
                myWorkersAtBase.Put(workerRole, list);
            }

            return list;
        }

        /// <summary>
        /// Creates no list for an unknown role. Each at-base worker has the position written to its
        /// blackboard and its transform moved there.
        /// </summary>
        public static void ParkWorkersAtPosition(Str key, Vector3 sPos) {
            var list = myWorkersAtBase[key];

            if (list != null) {
                for (var i = 0; i < list.GetCount(); i++) {
                    list.GetItem(i).getComponent<BlackboardComponent>(BlackboardComponent.index).SetVector3(SystemStrings.str_workerParkedPosition, sPos);

                    var transform = list.GetItem(i).getComponent<EntityTransform>(EntityTransform.index);
                    transform.SetPosition(sPos);
                    transform.ApplyChanges();
                }
            }
        }

        public static IIndexedCollection<Entity> GetWorkersOutOfBase(Str workerRole) {
            return getWorkersOutOfBaseQueue(workerRole);
        }

        static PooledList<Entity> getWorkersOutOfBaseQueue(Str workerRole) {
            var list = myWorkersOutOfBase[workerRole];

            if (list == null) {
                list = new PooledList<Entity>(4, false, "");
                myWorkersOutOfBase.Put(workerRole, list);
            }

            return list;
        }

        /// <summary>
        /// A busy worker can always be removed. Any other worker can be removed only when the role
        /// has no free out-of-base workers.
        /// </summary>
        public static bool CanRemoveWorker(Str workerRole, Entity worker) {
            if (GetWorkersOutOfBase(workerRole).Contains(worker)) {
                return true;
            }

            return GetFreeWorkersOutOfBase(workerRole).GetCount() == 0;
        }

        public static int CountWorkersAtBase(Str workerRole) {
            return GetWorkersAtBase(workerRole).GetCount();
        }

        static int getNumFreeWorkersOutOfBase(Str workerRole) {
            return GetFreeWorkersOutOfBase(workerRole).GetCount();
        }

        static int getNumWorkersOutOfBase(Str workerRole) {
            return GetWorkersOutOfBase(workerRole).GetCount();
        }

        /// <summary>
        /// Removes up to count of the first at-base workers. If removing an entity also removes it
        /// from this list, the index skips items, so fewer than count may actually be destroyed.
        /// </summary>
        public static void DestroyWorkersAtBase(Str workerRole, int count) {
            if (count == 0) {
                return;
            }

            var queue = GetWorkersAtBase(workerRole);

            // A negative count never reaches 0, so the loop runs until the end of the list.
            for (var i = 0; i < queue.GetCount() && count != 0; count--, i++) {
                DestroyWorkerEntity(queue.GetItem(i));
            }
        }

        public static void DestroyWorkerEntity(Entity worker) {
            if (worker.isAlive()) {
                GameContext.entityEngine.removeEntity(worker);
            }
        }

        /// <summary>
        /// Example: 3 at base, 2 busy and 1 free gives 6 in all; with the busy variable at 4 the
        /// result is 2.
        /// </summary>
        public static int CountAvailableWorkers(Str workerRole) {
            return CountAllWorkers(workerRole) - GetNumWorkersBusyTotal(workerRole);
        }

        static int GetNumWorkersBusyTotal(Str workerRole) {
            // The busy count exists only for the str_worker role. Every other role reports 0 busy.
            if (workerRole == SystemStrings.str_worker) {
                return (int) GameContext.logicManager
                                            .getVariable(SystemStrings.str_busyWorkers)
                                            .getValue();
            }

            return 0;
        }

        /// <summary>
        /// Global counter. Each increment needs a matching DecrementBusyWorkers, for example the
        /// one in CheckDemolishNode.
        /// </summary>
        public static void IncrementBusyWorkers() {
            GameContext.logicManager
                                .getVariable(SystemStrings.str_busyWorkers)
                                .inc(1);
        }

        public static void DecrementBusyWorkers() {
            GameContext.logicManager
                                .getVariable(SystemStrings.str_busyWorkers)
                                .dec(1);
        }

        public static int CountAllWorkers(Str workerRole) {
            return CountWorkersAtBase(workerRole) + getNumWorkersOutOfBase(workerRole) + getNumFreeWorkersOutOfBase(workerRole);
        }

        /// <summary>
        /// Needs a work order. The spot is released and the state becomes ActionsRunning. A
        /// role-specific completion feature, if present, runs its actions and the method returns
        /// without setting ActionsComplete. Otherwise the order is cleared unless the
        /// actorBagOnFinish flag is set, and the state becomes ActionsComplete.
        /// </summary>
        public void CompleteWorkProcess() {
            SetPositionSpot(null);
            myWorkingProcess = WorkingProcess.ActionsRunning;

            var fw = GetWorkOrder().ActorWorkFeature.getWorkCompletedWorkerFeature(myRole);

            if (fw != null) {
                fw.doActions(GetOwner().getEntity(), null);
                return;
            }

            if (!GetOwner().getComponent<BlackboardComponent>(BlackboardComponent.index)
                              .GetBool(SystemStrings.str_actorBagOnFinish)) {
                SetWorkOrder(null);
            }

            myWorkingProcess = WorkingProcess.ActionsComplete;
        }

        SpotNode myPositionSpot;

        /// <summary>
        /// The previous spot is unlocked before the new one is locked, so passing the same spot
        /// unlocks and relocks it, and null just releases it.
        /// </summary>
        public void SetPositionSpot(SpotNode spotNode) {
            if (myPositionSpot != null) {
                SpotManager.unlockSpotByCharacter(myPositionSpot);
            }

            myPositionSpot = spotNode;

            if (myPositionSpot != null) {
                SpotManager.lockSpotByCharacter(myPositionSpot);
            }
        }
    }
}
