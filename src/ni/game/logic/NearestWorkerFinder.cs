/*
 * Hands queued work orders to the nearest free worker of each role by path length. A work-queue
 * event with Count 1 adds its role to runJobs, and the first such role schedules one gameplay job.
 * The job locks each role that is not already locked and calls searchFreeWorkerToWork. That sends
 * a path-finding request, tagged with a shared request id, to candidate workers and records how
 * many answers are expected. onAIEvent collects each answer under that id. When the last one
 * arrives it gives the work to the worker with the shortest non-empty path and releases the role
 * lock. stop undoes start and empties all shared state.
 */
using App;
using Animation2;
using Collections;
using Components;
using Core;
using Events;
using Spots;
using ni.ai.b3;
using ni.events;
using ni.game.based;
using ni.game.logic.workqueue;
using ni.game.spots;
using ni.utils;
using ni.utils.str;
using System.Collections.Generic;
using UnityEngine;
using Entity = Core.Entity;

namespace ni.game.logic
{
    public static class NearestWorkerFinder
    {
        /// <summary>
        /// Appends, and does not replace, every role that currently has a search in flight to the
        /// caller's list. It copies under the same monitor that guards locked.
        /// </summary>
        public static void loadLockQueueInfo(ItemList<Str> locks)
        {
            lock (locked)
            {
                for (int i = 0; i < locked.GetCount(); i++)
                {
                    locks.add(locked.GetItem(i));
                }
            }
        }

        /// <summary>
        /// Roles whose work queue reported pending work. The scheduled job walks this list, and it
        /// is cancelled once the list empties.
        /// </summary>
        private static readonly PooledList<Str> runJobs = 
            new PooledList<Str>(4, true, "NearestWorkerFinder.runJobs");
        /// <summary>
        /// Roles with a search in flight, so a role is never searched twice at once. Every read and
        /// write happens inside lock(locked).
        /// </summary>
        private static readonly PooledList<Str> locked = 
            new PooledList<Str>(4, true, "NearestWorkerFinder.locked");
        
        private static IListenerHolder myQueueListener;
        private static IListenerHolder myAIEventListener;
        /// <summary>
        /// Handle of the scheduled search job, with 0 meaning none. onWorkQueueChanged relies on it
        /// being 0 before it schedules a new job.
        /// </summary>
        private static int myFunctionJob;
        
        /// <summary>
        /// Request id mapped to the number of path-finding answers still expected for that id.
        /// </summary>
        private static readonly HashMap<int, int> myRequestsMap = new HashMap<int, int>(true, "NearestWorkerFinder.myRequestsMap");
        /// <summary>
        /// Request id mapped to the workers that have answered so far. The lists come from getArray
        /// and go back through freeArray.
        /// </summary>
        private static readonly KeyedRegistry<int, PooledList<Core.Entity>> myRequestWorkersMap = new KeyedRegistry<int, PooledList<Core.Entity>>(true, "NearestWorkerFinder.myRequestWorkersMap");
        /// <summary>
        /// Incremented once per searched role, so each search gets its own id. It is written into
        /// the worker's blackboard and comes back as the AI event's PARAMETER.
        /// </summary>
        private static int _pathFindingRequestId;
        /// <summary>
        /// Counts only the requests sent for the current id. searchFreeWorkerToWork reads it to
        /// decide whether anything is pending.
        /// </summary>
        private static int _pathFindingRequestWorkersCount;
        
        /// <summary>
        /// Must run before any search can start. stop releases both listeners that are registered
        /// here.
        /// </summary>
        public static void start()
        {
            myQueueListener = GameContext.eventRouter.registerListener<WorkOrderQueueEvent>(new EventCallback<WorkOrderQueueEvent>(onWorkQueueChanged));
            myAIEventListener = GameContext.eventRouter.registerListener<AIEngine.AIEvent>(new EventCallback<AIEngine.AIEvent>(onAIEvent));
        }
        
        public static void stop()
        {
            if (myQueueListener != null)
            {
                myQueueListener.unlisten();
                myQueueListener = null;
            }

            if (myAIEventListener != null)
            {
                myAIEventListener.unlisten();
                myAIEventListener = null;
            }

            // Cancels the search job so it cannot run against the state cleared below. The handle
            // is reset so a later start can schedule again.
            GameContext.gameplayProcessor.Cancel(myFunctionJob);
            myFunctionJob = 0;
            
            myRequestsMap.Clear();
            // Every pending worker list goes back to myCache before the registry is cleared, so
            // the pooled lists are reused.
            for (int i = myRequestWorkersMap.GetCount() - 1; i >= 0; i--)
            {
                freeArray(myRequestWorkersMap.GetItem(i));
            }
            
            myRequestWorkersMap.Clear();

            runJobs.clear();
            
            lock (locked)
            {
                locked.clear();
            }
        }
        
        /// <summary>
        /// Reuses a list from myCache when one is available and allocates a new one only when the
        /// stack is empty.
        /// </summary>
        private static PooledList<Core.Entity> getArray()
        {
            if (myCache.Count == 0)
            {
                return new PooledList<Core.Entity>(4, false, "");
            }
            return myCache.Pop();
        }
        
        /// <summary>
        /// The list is cleared before it is pushed, so getArray always hands out an empty list.
        /// </summary>
        private static void freeArray(PooledList<Core.Entity> array)
        {
            array.clear();
            myCache.Push(array);
        }
        
        /// <summary>
        /// Stack of spare worker lists shared by getArray and freeArray.
        /// </summary>
        private static readonly Stack<PooledList<Core.Entity>> myCache = new Stack<PooledList<Core.Entity>>();
        
        private static void onAIEvent(AIEngine.AIEvent evt)
        {
            // Only path-finding answers matter here. Every other AI event type is ignored.
            if (evt.EVENT_TYPE == SystemStrings.str_pathFinding_request)
            {
                //Дается информация о рабочем искавшем путь. Убираем его из списка ожидавших ответа
                int requestId = (int) evt.PARAMETER;
                // A missing list means the id is not registered, for example after stop cleared
                // the maps. Both entries are dropped and the answer is ignored, and the role lock
                // is left as it is.
                PooledList<Core.Entity> requestWorkers = myRequestWorkersMap.Get(requestId);
                if (requestWorkers == null)
                {
                    myRequestsMap.Remove(requestId);
                    myRequestWorkersMap.Remove(requestId);
                    return;
                }
                
                // Clearing the accepted flag lets sendPathFindingRequest send this worker a fresh
                // request later.
                evt.myEntity.getComponent<BlackboardComponent>(BlackboardComponent.index).RemoveValue(SystemStrings.str_pathFindingRequestAccepted);
                requestWorkers.add(evt.myEntity);
                
                // Example: three requests were sent, so the count goes 3 to 2 to 1 over the first
                // two answers. The third answer sees 1 and picks the winner.
                int requestsCount = myRequestsMap[requestId];
                if (requestsCount == 1)
                {
                    myRequestsMap.Remove(requestId);
                    myRequestWorkersMap.Remove(requestId);
                    
                    // Picks the worker whose found path has the fewest nodes and skips empty
                    // paths, which mean no path was found. With lengths 0, 7 and 4, the worker
                    // with 4 wins. On ties the loop runs from the end with a strict comparison, so
                    // the later worker in the list wins.
                    int nearestWorkerIndex = -1;
                    int minPathCost = int.MaxValue;
                    for (int i = requestWorkers.GetCount() - 1; i >= 0; i--)
                    {
                        PooledList<SpotNode> foundPath = requestWorkers.GetItem(i).getComponent<PathFollowerComponent>(PathFollowerComponent.index).GetFoundPath();
                        if (minPathCost > foundPath.GetCount() && foundPath.GetCount() > 0)
                        {
                            nearestWorkerIndex = i;
                            minPathCost = foundPath.GetCount();
                        }
                    }
                    
                    Str role;
                    if (nearestWorkerIndex != -1)
                    {
                        Core.Entity worker = requestWorkers.GetItem(nearestWorkerIndex);
                        role = worker.getComponent<GameObjectDescriptorComponent>(GameObjectDescriptorComponent.index).GetGameObjectDescriptor().getRole();

                        UnitWorkComponent unitWorkComponent = worker.getComponent<UnitWorkComponent>(UnitWorkComponent.index);
                        PathFollowerComponent pathFollowerComponent = worker.getComponent<PathFollowerComponent>(PathFollowerComponent.index);
                        // The worker's position spot becomes the target spot that
                        // sendPathFindingRequest stored, and the found path is handed over
                        // together with the work.
                        unitWorkComponent.SetPositionSpot(pathFollowerComponent.GetTempTargetSpot());

                        UnitWorkQueue.acceptWork(role, worker, pathFollowerComponent.GetFoundPath());
                    }
                    else
                    {
                        // No worker found a path, so the last answering worker only provides the
                        // role, which is needed to release the lock below.
                        Core.Entity worker = evt.myEntity;
                        role = worker.getComponent<GameObjectDescriptorComponent>(GameObjectDescriptorComponent.index).GetGameObjectDescriptor().getRole();
                        GameContext.GetLogger(LogLevel.debug)?.Log("red", "Путь не найден для " + EntityUtils.getEntityNameForLog(worker, true));
                    }
                    
                    freeArray(requestWorkers);

                    // Releases the role so the scheduled job can search for it again. A role that
                    // was not locked is only logged, and only when a core logger exists.
                    lock (locked)
                    {
                        if (!locked.Remove(role))
                        {
                            App.Logger logger = GameContext.GetLogger(LogLevel.core);
                            if (logger == null)
                            {
                                return;
                            }
                            logger.Log("red", "Удаление неизвестной роли: role=" + role.String);
                        }
                    }
                }
                else
                {
                    // More answers are still expected, so only the counter is lowered.
                    myRequestsMap.Put(requestId, requestsCount - 1);
                }
            }
        }
        
        private static void onWorkQueueChanged(WorkOrderQueueEvent evt)
        {
            // Count 0 means the role's queue is empty, so the role stops being searched. The job
            // is cancelled when no role is left.
            if (evt.Count == 0)
            {
                runJobs.Remove(evt.WorkerRole);
                if (runJobs.GetCount() == 0)
                {
                    GameContext.gameplayProcessor.Cancel(myFunctionJob);
                    myFunctionJob = 0;
                }
            }
            // Only a transition to exactly one order starts tracking a role. Other counts leave
            // runJobs unchanged.
            if (evt.Count == 1)
            {
                Str workerRole = evt.WorkerRole;
                if (!runJobs.Contains(workerRole))
                {
                    runJobs.add(workerRole);
                    if (runJobs.GetCount() == 1)
                    {
                        // A positive handle here means a job is still scheduled while runJobs was
                        // empty, and that is treated as an error.
                        if (myFunctionJob > 0)
                        {
                            throw new GameLoadException("myFunctionJob must be null at this place");
                        }

                        // One job serves all roles in runJobs. It calls searchFreeWorkerToWork
                        // while holding the monitor, and the nested lock(locked) calls inside
                        // re-enter that monitor on the same thread, which C# allows.
                        myFunctionJob = GameContext.gameplayProcessor.Schedule(150, delegate ()
                        {
                            for (int i = 0; i < runJobs.GetCount(); i++)
                            {
                                Str str = runJobs.GetItem(i);
                                lock (locked)
                                {
                                    // A role whose previous search has not been answered yet is
                                    // skipped, so only one search per role is in flight.
                                    if (!locked.Contains(str))
                                    {
                                        locked.add(str);
                                        
                                        // Gives this search a fresh id and a zero request count
                                        // before any request is sent.
                                        _pathFindingRequestId++;
                                        _pathFindingRequestWorkersCount = 0;
                                        searchFreeWorkerToWork(str);
                                    }
                                }
                            }
                        }, "initWorkerJobManager", true, 0, null);
                    }
                }
            }
        }

        private static void sendPathFindingRequest(bool hackToSendIgnoringPath, Core.Entity worker, Str role, BlackboardComponent bbcWorker, Core.Entity targetEntity, Vector2 targetPosition, SpotNode targetSpot)
        {
            // Roles whose descriptor ignores spots get the work at once, with no path. The role is
            // unlocked immediately because no answer will come back.
            if (hackToSendIgnoringPath)
            {
                UnitWorkQueue.acceptWork(role, worker, null);
                lock (locked)
                {
                    locked.Remove(role);
                }
                return;
            }

            // The worker already has a request pending. It keeps that request if its stored target
            // is still alive and marked. Otherwise the stale flags are cleared and a new request
            // is sent.
            if (bbcWorker.HasValue(SystemStrings.str_pathFindingRequestAccepted))
            {
                GameContext.GetLogger(LogLevel.debug)?.Log("Повторный запрос на поиск пути для рабочего: " + EntityUtils.getEntityNameForLog(worker, true));
                Core.Entity targetEntityFromBB = bbcWorker.GetEntity(SystemStrings.str_pathFinding_targetEntity);
                if (targetEntityFromBB == null || !CheckMarks.isEntityMarked(targetEntityFromBB))
                {
                    bbcWorker.RemoveValue(SystemStrings.str_pathFindingRequestAccepted);
                    bbcWorker.RemoveValue(AILibrary.str_pathFindingLock);
                    bbcWorker.RemoveValue(AILibrary.str_pathFindingLResult);
                }
                else
                {
                    return;
                }
            }

            // Counted only when a request is actually written, so skipped workers do not increase
            // the number of answers onAIEvent waits for.
            _pathFindingRequestWorkersCount++;
            worker.getComponent<ThoughtComponent>(ThoughtComponent.index).SetupThought(ThoughtComponent.SECOND_THOUGHT, role, SystemStrings.str_findNearestWorker);
            bbcWorker.SetBool(SystemStrings.str_pathFindingRequestAccepted, true);
            bbcWorker.SetEntity(SystemStrings.str_pathFinding_targetEntity, targetEntity);
            bbcWorker.SetVector3(SystemStrings.str_pathFinding_targetPosition, targetPosition);
            // This id comes back as the AI event's PARAMETER and links the answer to this search.
            bbcWorker.SetInt(SystemStrings.str_pathFinding_request, _pathFindingRequestId);

            // Stored so the winning worker can take this spot as its position in onAIEvent.
            worker.getComponent<PathFollowerComponent>(PathFollowerComponent.index).SetTempTargetSpot(targetSpot);
        }
        
        private static void searchFreeWorkerToWork(Str role)
        {
            // With no work order, or no available worker below, the role is unlocked right away,
            // because no answer would ever release it.
            WorkOrder workOrderFromQueue = UnitWorkQueue.getWorkOrderFromQueue(role);
            if (workOrderFromQueue == null)
            {
                lock (locked)
                {
                    locked.Remove(role);
                }
                return;
            }
            
            IIndexedCollection<Core.Entity> workersWithoutDescriptor = UnitWorkComponent.GetWorkersAtBase(role);
            IIndexedCollection<Core.Entity> workersDescriptors        = UnitWorkComponent.GetFreeWorkersOutOfBase(role);
            int availableCountForRoleWorkers = workersWithoutDescriptor.GetCount() + workersDescriptors.GetCount();
            if (availableCountForRoleWorkers == 0)
            {
                lock (locked)
                {
                    locked.Remove(role);
                }
                return;
            }
            
            // Target position and spot are computed once and shared by every request of this
            // search.
            bool hackToSendIgnoringPath = GameContext.gameObjectDescriptorManager.getDescriptor(role).isIgnoreSpots();
            Core.Entity targetEntity = workOrderFromQueue.TargetEntity;
            Vector2 targetPosition = DotsComponent.GetDotPosition(targetEntity, null);
            SpotNode targetSpot = SpotManager.findNearestSpot(targetPosition);

            // Only parked workers at a base are asked. The break stops after the first parked
            // worker of each base, so at most one request is sent per base. For spot-ignoring
            // roles the first parked worker gets the work directly and the search ends.
            if (workersWithoutDescriptor.GetCount() > 0)
            {
                IReadOnlyList<WorkerBase> roleUnitWorkers = WorkerBaseComponent.GetBaseList(role);
                for (int i = 0; i < roleUnitWorkers.Count; i++)
                {
                    EntityList<Core.Entity> workers = roleUnitWorkers[i].Workers;
                    for (int j = 0; j < workers.GetCount(); j++)
                    {
                        Core.Entity worker = workers.get(j);
                        BlackboardComponent blackBoardComponent = worker.getComponent<BlackboardComponent>(BlackboardComponent.index);
                        if (blackBoardComponent.HasValue(SystemStrings.str_worker_parked))
                        {
                            sendPathFindingRequest(hackToSendIgnoringPath, worker, role, blackBoardComponent, targetEntity, targetPosition, targetSpot);
                            if (!hackToSendIgnoringPath)
                            {
                                break;
                            }
                            return;
                        }
                    }
                }
            }

            // Every free worker outside a base gets a request, unless the role ignores spots, in
            // which case the first worker takes the work and the search ends.
            for (int i = 0; i < workersDescriptors.GetCount(); i++)
            {
                Core.Entity worker = workersDescriptors.GetItem(i);
                sendPathFindingRequest(hackToSendIgnoringPath, worker, role, worker.getComponent<BlackboardComponent>(BlackboardComponent.index),
                    targetEntity, targetPosition, targetSpot);
                if (hackToSendIgnoringPath)
                {
                    return;
                }
            }

            // Registers the pending search only when a request was sent. Otherwise no answer
            // would arrive to free the role, so the role lock is released here.
            if (_pathFindingRequestWorkersCount == 0)
            {
                lock (locked)
                {
                    locked.Remove(role);
                }
                return;
            }
            // The worker list starts empty and fills as answers arrive. The count is what
            // onAIEvent counts down to decide when to pick.
            myRequestWorkersMap.Put(_pathFindingRequestId, getArray());
            myRequestsMap.Put(_pathFindingRequestId, _pathFindingRequestWorkersCount);
        }
    }
}
