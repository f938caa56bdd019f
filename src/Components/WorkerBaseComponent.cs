/*
 * Gives an entity its worker bases and registers each base in a static per-role registry shared by
 * all entities. CreateWorkerBase publishes the new base, then adds it locally and to the registry.
 * The static queries read only the registry. UnregisterWorkerBase takes a base out of the registry
 * and flags it as removed. On load, each saved base replaces the entity's first base of the same
 * role inside a deferred-link callback and takes over its indicator. The registry is emptied when
 * a level unloads.
 */
using System.Collections.Generic;
using App;
using Collections;
using Core;
using ni.game.based;
using ni.game.logic;
using ni.game.logic.Indicators;
using ni.serialization;
using ni.utils.str;
using Entity = Core.Entity;

namespace Components
{
    public class WorkerBaseComponent : ComponentKey   {
        public static readonly int index = Animation2.TypeRegistry.getTypeInfo(typeof(WorkerBaseComponent)).getIndex();

        /// <summary>
        /// This entity's own bases; the static workerBases map holds the bases of every entity.
        /// </summary>
        readonly ItemList<WorkerBase> myBases = new ItemList<WorkerBase>(8);
        
        static readonly HashMap<Str, List<WorkerBase>> workerBases = new HashMap<Str, List<WorkerBase>>(true, "WorkerBaseComponent.workerBases");

        /// <summary>
        /// One result list reused by every call of GetBasesWithFreePlace. It is cleared at the
        /// start of each call, so callers must not keep it.
        /// </summary>
        static readonly List<WorkerBase> myBaseWithFreePlace = new List<WorkerBase>();
        
        public WorkerBase CreateWorkerBase(Str role, int capacity, bool isMainBase) {
            var wb = new WorkerBase(GetOwner().getEntity(), role, capacity, isMainBase);
            
            WorkerBaseAddedEvent.Publish(wb);
            
            myBases.add(wb);

            addWorkerByRole(wb);
            
            return wb;
        }

        /// <summary>
        /// Returns the first local base of the role, or null.
        /// </summary>
        public WorkerBase FindWorkerBase(Str role) {
            for (int i = 0; i < myBases.size(); i++) {
                var wb = myBases.get(i);
                if (wb.WorkerRole == role) {
                    return wb;
                }
            }

            return null;
        }

        public EntityList<WorkerBase> GetBases() {
            return myBases;
        }

        /// <summary>
        /// Empties only the local list; registry entries stay until they are unregistered.
        /// </summary>
        public override void ClearBases() {
            myBases.clear();
        }

        public override void Reset() {
            ClearBases();
        }

        static WorkerBaseComponent() {
            GameContext.GetLogger(LogLevel.core)?.Log("blue", "WorkerJobManager is up");
            GameContext.eventRouter.registerListener<LevelUnLoadedEvent>(onLevelUnloaded);
        }

        /// <summary>
        /// Returns the earliest-registered main base of the role, or null.
        /// </summary>
        public static WorkerBase FindMainWorkerBase(Str role) {
            var list = workerBases[role];

            if (list == null) {
                return null;
            }

            for (var i = 0; i < list.Count; i++) {
                if (list[i].IsMainBase) {
                    return list[i];
                }
            }

            return null;
        }

        /// <summary>
        /// The list is not filtered by capacity here. Non-main bases come back in reverse
        /// registration order with one main base at the end. Example: [A main, B, C] gives [C, B,
        /// A]. Because the loop walks backwards, the earliest main base wins and other main bases
        /// are left out. An unknown role gets an empty registry entry and an empty result.
        /// </summary>
        public static List<WorkerBase> GetBasesWithFreePlace(Str characterRole) {
            myBaseWithFreePlace.Clear();
            var list = workerBases[characterRole];

            if (list == null) {
                workerBases.Put(characterRole, new List<WorkerBase>());
                return myBaseWithFreePlace;
            }

            WorkerBase mainWb = null;
            for (var i = list.Count - 1; i >= 0; i--) {
                if (list[i].IsMainBase) {
                    mainWb = list[i];
                } else
                {
                    myBaseWithFreePlace.Add(list[i]);
                }
            }

            if (mainWb != null) {
                myBaseWithFreePlace.Add(mainWb);
            }

            return myBaseWithFreePlace;
        }

        /// <summary>
        /// The old base may be null when the worker had none.
        /// </summary>
        public static void MoveWorkerBetweenBases(Entity worker, WorkerBase wb, WorkerBase oldWorkerBase) {
            oldWorkerBase?.removeWorker(worker);
            wb.addWorker(worker);
        }

        /// <summary>
        /// Returns null for a role that has never been registered.
        /// </summary>
        public static IReadOnlyList<WorkerBase> GetBaseList(Str characterRole) {
            return workerBases[characterRole];
        }

        /// <summary>
        /// Uses the entity of the first base registered for the role.
        /// </summary>
        public static Entity GetWorkerBaseEntity(Str roleName) {
            var list = workerBases[roleName];
            if (list == null || list.Count == 0) {
                return null;
            }
            
            return list[0].Entity;
        }

        static void addWorkerByRole(WorkerBase wb) {
            var role = wb.WorkerRole;
            var list = workerBases[role];

            if (list == null) {
                list = new List<WorkerBase>();
                workerBases.Put(role, list);
            }

            list.Add(wb);
        }

        /// <summary>
        /// Accepts null. Nothing happens, not even removal of the indicator, when the role has no
        /// registry list.
        /// </summary>
        public static void UnregisterWorkerBase(WorkerBase wb, bool removeIndicator = true) {
            if (wb != null) {
                var list = workerBases[wb.WorkerRole];
                
                if (list != null) {
                    if (removeIndicator) {
                        wb.removeIndicator();
                    }

                    list.Remove(wb);
                    wb.IsRemoved = true;
                }
            }
        }

        /// <summary>
        /// Besides the registry, the nearest-worker search is stopped.
        /// </summary>
        static void onLevelUnloaded(LevelUnLoadedEvent e) {
            workerBases.Clear();
            NearestWorkerFinder.stop();
        }

        /// <summary>
        /// Each base is unregistered before the local list is cleared, and listeners are then told
        /// that the entity's bases can be removed.
        /// </summary>
        public void RemoveAllBases() {
            for (int i = myBases.size() - 1; i >= 0; i--) {
                UnregisterWorkerBase(myBases.get(i));
            }
            
            myBases.clear();
            
            GameContext.eventRouter.fireEvent(new WorkerBaseReadyForRemove(GetOwner().getEntity()));
        }

        /// <summary>
        /// The bases array is written only when the entity has at least one base.
        /// </summary>
        public override void serialize(JsonSerializer serializer) {
            base.serialize(serializer);
            var dto = serializer.addObject("WorkerBaseComponent");
            
            if (myBases.size() > 0) {
                var arr = dto.addArray("bases");

                for (var i = 0; i < myBases.size(); i++) {
                    var item = arr.addItem();
                    
                    myBases.get(i).serialize(item);
                }
            }
        }

        public override void unSerialize(JsonSerializer serializer) {
            base.unSerialize(serializer);
            var data = serializer.getObject("WorkerBaseComponent");
            if (data != null) {
                var arr = data.getJsonSerializerArray("bases");
                if (arr != null) {
                    var size = arr.size();
                    for (int i = 0; i < size; i++) {
                        var obj = arr.getItem(i);
                        // The loaded base enters the local list and the registry only when the
                        // deferred callback runs.
                        var workerBase = WorkerBase.unSerialize(obj);

                        LevelObject.addDeferredLink(() => {
                                                        WorkersCountIndicator oldIndicator = null;
                                                        
                                                        // Only the first base with the same role is
                                                        // replaced. Its indicator is kept so it can be moved
                                                        // to the loaded base.
                                                        for (int j = 0; j < myBases.size(); j++) {
                                                            var wb = myBases.get(j);

                                                            if (wb.WorkerRole == workerBase.WorkerRole) {
                                                                myBases.remove(j);
                                                                workerBases[workerBase.WorkerRole].Remove(wb);

                                                                if (wb.Indicator == null) {
                                                                    break;
                                                                }

                                                                oldIndicator = wb.Indicator as WorkersCountIndicator;

                                                                break;
                                                            }
                                                        }

                                                        myBases.add(workerBase);
                                                        addWorkerByRole(workerBase);
                                                        // The old indicator is moved over only when the
                                                        // loaded base has none of its own. It is repointed
                                                        // and refreshed.
                                                        if (oldIndicator != null && workerBase.Indicator == null) {
                                                            oldIndicator.WorkerBase = workerBase;
                                                            workerBase.Indicator = oldIndicator;
                                                            workerBase.Indicator.update();
                                                        }
                                                    }
                                       );
                    }
                }
            }
        }
    }
}
