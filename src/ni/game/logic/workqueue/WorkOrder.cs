/*
 * Records one unit of work: a target entity, the ActorWorkFeature doing the work, and the worker
 * entities assigned per role. Every order is kept in a static registry by Guid, which is cleared
 * when a level unloads. Because of this registry, a saved order reloads into a single shared
 * instance. Orders sort by creation, except that orders on the same target compare equal. Saving
 * writes guids for the target and the workers. Loading resolves those guids in deferred links and
 * can show the work progress bar again.
 */
using System;
using System.Collections.Generic;
using App;
using Components;
using Core;
using Events;
using Spots;
using WorkNodes;
using ni.game.based;
using ni.game.logic.features;
using ni.serialization;
using ni.utils.str;
using ni.events;
using Entity = Core.Entity;

namespace ni.game.logic.workqueue
{
    /**
    * Wrapper for storing individual WorkOrder
    */
    public class WorkOrder : IComparable, ni.serialization.ISerializable
    {
        /// <summary>
        /// Both constructors add the new order here, so an order stays reachable even after
        /// cancelWork until a LevelUnLoadedEvent clears the registry.
        /// </summary>
        private static readonly KeyedRegistry<System.Guid, WorkOrder> myWorkOrders = new KeyedRegistry<System.Guid, WorkOrder>(true, "WorkOrder.myWorkOrders");
        /// <summary>
        /// Each constructor increments this counter. Its value at construction becomes
        /// __system_index, which CompareTo uses.
        /// </summary>
        private static int __system_indexer;
        private readonly int __system_index;
        private Entity myTargetEntity;
        private readonly System.Guid myGuid;
        private ActorWorkFeature myFeature;

        /// <summary>
        /// A public counter that is saved and loaded; nothing else in this class changes it.
        /// </summary>
        public int myWorkersAtWorkPlace;

        static WorkOrder()
        {
            GameContext.eventRouter.registerListener<LevelUnLoadedEvent>((evt) =>
            {
               myWorkOrders.clear(); 
            });
        }
        
        /// <summary>
        /// Reuses a registered order with the saved guid. unSerialize runs only for a new order, so
        /// loading the same guid twice yields one instance holding the first data.
        /// </summary>
        public static WorkOrder getWorkOrder(JsonSerializer jsonSerializer)
        {
            var guid = jsonSerializer.getGuid("guid");
            var workOrder = getWorkOrder(guid);
            if (workOrder == null)
            {
                workOrder = new WorkOrder(guid);
                myWorkOrders.put(guid, workOrder);
                workOrder.unSerialize(jsonSerializer);
            }

            return workOrder;
        }
        
        /// <summary>
        /// A null result means no order with that guid is registered, which the JSON overload
        /// relies on.
        /// </summary>
        public static WorkOrder getWorkOrder(System.Guid guid)
        {
            return myWorkOrders.get(guid);
        }
        
        /// <summary>
        /// Always creates and registers a new order with a fresh Guid. It never looks for an
        /// existing order on the same target.
        /// </summary>
        public static WorkOrder getWorkOrder(ActorWorkFeature feature, Entity targetEntity)
        {
            return new WorkOrder(feature, targetEntity);
        }

        /// <summary>
        /// Maps each role to its list of workers. A list is created on the first addWorker for that
        /// role.
        /// </summary>
        private readonly KeyedRegistry<Str, List<Entity>> myWorkers = new KeyedRegistry<Str, List<Entity>>(false, "");

        private WorkOrder(System.Guid guid)
        {
            __system_index = __system_indexer++;
            myGuid = guid;
            myWorkOrders.put(myGuid, this);
        }
        
        private WorkOrder(ActorWorkFeature feature, Entity targetEntity)
        {
            myGuid = System.Guid.NewGuid();
            __system_index = __system_indexer++;
            myFeature = feature;
            myTargetEntity = targetEntity;
            myWorkOrders.put(myGuid, this);
        }

        public System.Guid getGuid()
        {
            return myGuid;
        }

        public Entity TargetEntity => myTargetEntity;
        public ActorWorkFeature ActorWorkFeature => myFeature;
        /*
        * RO list
        * role - key
        */
        public IReadOnlyList<Entity> getWorkers(Str role)
        {
            // Returns the stored list itself, read-only to callers, or null for a role with no
            // workers.
            return myWorkers.get(role);
        }

        /// <summary>
        /// Gives 0 for a role that was never added.
        /// </summary>
        public int getAssignedWorkersCount(Str workerRole)
        {
            var workers = myWorkers.get(workerRole);
            return workers?.Count ?? 0;
        }

        /// <summary>
        /// Appends without checking for duplicates, so the same entity can be counted twice.
        /// </summary>
        public void addWorker(Str workerRole, Entity entity)
        {
            var list = myWorkers.get(workerRole);
            if (list == null)
            {
                list = new List<Entity>();
                myWorkers.put(workerRole, list);
            }

            list.Add(entity);
        }

        /// <summary>
        /// Detaches every worker by clearing its UnitWorkComponent's order, then empties all roles.
        /// The target, the feature and the registry entry stay in place.
        /// </summary>
        public void cancelWork()
        {
            for (int i=0; i<myWorkers.size(); i++)
            {
                var workers = myWorkers.getAt(i);
                for (int j=0; j<workers.Count; j++)
                {
                    workers[j].get<UnitWorkComponent>(UnitWorkComponent.index).SetWorkOrder(null);
                }
            }
            myWorkers.clear();
        }

        //===================================================
        //IComparable
        //===================================================
        public int CompareTo(object obj)
        {
            // obj must be a WorkOrder, or the cast throws.
            WorkOrder workOrder = (WorkOrder)obj;
            // An order with no target is never equal to another; it is ordered by creation.
            if (TargetEntity != null && TargetEntity.Equals(workOrder.TargetEntity))
                return 0;
            // Orders with indexes 3 and 7 give -4, so the older order sorts first.
            return __system_index - workOrder.__system_index;
        }

        //===================================================
        //ISERIALIZABLE
        //===================================================

        public void serialize(JsonSerializer serializer)
        {
            // The fields go into a child object named WorkOrder, and getWorkOrder and unSerialize
            // expect to be given that child.
            JsonSerializer root = serializer.addObject("WorkOrder");
            root.add("guid", myGuid.ToString());
            // When there is no target, no key is written, and loading leaves the target null.
            if (TargetEntity != null)
                root.add("myTargetEntity", TargetEntity.getGuid().ToString());
            // myFeature must be set here, because its BindingKey is read unconditionally.
            myFeature.BindingKey.serialize(root, "feature.key");
            root.add("myWorkersAtWorkPlace", myWorkersAtWorkPlace);

            // The layout is an array of objects, each holding a role key and a workers array of
            // guid objects.
            JsonSerializer.Array rootWorkersList = root.addArray("myWorkers");
            for (int i = 0, l = myWorkers.size(); i < l; i++)
            {
                JsonSerializer workerObject = rootWorkersList.addItem();
                workerObject.add("key", myWorkers.getKeyAt(i));
                var workers = myWorkers.getAt(i);
                var workersListElement = workerObject.addArray("workers");
                for (int k = 0, m = workers.Count; k < m; k++)
                {
                    Entity workerEntity = workers[k];
                    workersListElement.addItem().add("guid", workerEntity.getGuid().ToString());
                }
            }
        }

        public void unSerialize(JsonSerializer serializer)
        {
            // A missing counter loads as 0.
            myWorkersAtWorkPlace = serializer.getInt("myWorkersAtWorkPlace", 0);
            var featureBindKeyChain = serializer.getFeatureBindKeyChain("feature.key");
            // Finds the feature by its binding key chain and casts it to ActorWorkFeature. The
            // cast throws if the descriptor is some other type.
            myFeature = (ActorWorkFeature) GameContext.gameObjectDescriptorManager.getGameObjectDescriptorByBindingKeyChain(featureBindKeyChain);
            var guidStr = serializer.getString("myTargetEntity");
            if (!string.IsNullOrEmpty(guidStr))
            {
                System.Guid.TryParse(guidStr, out var guid);
                // The target is looked up by guid in a deferred link rather than immediately. The
                // workers link below reads myTargetEntity, so it depends on this link having run
                // first.
                LevelObject.addDeferredLink(() =>
                {
                    myTargetEntity = Entity.getEntityByGuid(guid);
                });
            }

            LevelObject.addDeferredLink(() =>
            {
                var workers = serializer.getJsonSerializerArray("myWorkers");
                for (int i = 0, l = workers.size(); i < l; i++)
                {
                    var workerObject = workers.getItem(i);
                    Str key = workerObject.getStr("key");
                    var workersList = workerObject.getJsonSerializerArray("workers");
                    Entity co_brigadir = null;
                    for (int k=0; k<workersList.size();k++)
                    {
                        System.Guid.TryParse(workersList.getItem(k).getString("guid"), out var guid);
                        var workerEntity = Entity.getEntityByGuid(guid);
                        // A worker whose guid resolves to no entity is dropped.
                        if (workerEntity == null)
                            continue;
                        addWorker(key, workerEntity);
                        // If several workers carry the Brigadir flag, the last one in the list is
                        // kept.
                        if (workerEntity.get<BlackboardComponent>(BlackboardComponent.index).GetBool(UnitWorkNode.str_Brigadir))
                        {
                            co_brigadir = workerEntity;
                        }
                    }

                    // The progress bar is shown only when a flagged worker, the target and the
                    // feature all exist, the target's calculatedWorkTime is above 0, and the
                    // feature makes the bar visible. This check runs once for each role entry.
                    if (co_brigadir != null && myTargetEntity != null && myFeature != null)
                    {
                        var progressBar = myTargetEntity.get<GameObjectDescriptorComponent>(GameObjectDescriptorComponent.index);
                        if (myTargetEntity.get<BlackboardComponent>(BlackboardComponent.index).GetFloat(SystemStrings.str_calculatedWorkTime, 0f) > 0.0f && myFeature.isProgressBarVisible())
                        {
                            // A bar shown over the target attaches to the target with false.
                            // Otherwise the bar attaches to the flagged worker with true.
                            if (myFeature.isProgressBarOverTarget())
                            {
                                progressBar.ShowWorkProgressBar(myTargetEntity, myFeature.getProgressBarResourceName(), false);
                            }
                            else
                            {
                                progressBar.ShowWorkProgressBar(co_brigadir, myFeature.getProgressBarResourceName(), true);
                            }
                        }
                    }
                }
            });
        }
    }
}
