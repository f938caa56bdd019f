/*
 * Chooses the base a worker returns to and loads the path there into its follower. Bases with a
 * free place for the worker's role, and their spawn-dot positions, are gathered right away. A
 * queued path-finder job then searches a path to each base, sorts the bases by path length, and
 * takes the first one that is not removed and is accepted. That base becomes the target base, the
 * worker may be moved onto it, and its path replaces the follower's route.
 */
using System.Collections.Generic;
using UnityEngine;
using ni.utils.str;
using ni.algo.graph;
using ni.game.based;
using ni.game.logic;
using ni.game.spots;
using ni.ai.b3;
using Animation2;
using App;
using Collections;
using Components;
using Core;
using Events;
using Spots;
using Entity = Core.Entity;

namespace WorkNodes {
public class GetNearestBaseNode : Node {
    /// <summary>
    /// Returned only when no base has a free place; a failure inside the job switches the root task
    /// instead.
    /// </summary>
    private readonly NodeResult _failResult;
    /// <summary>
    /// When false, the worker is only given a target base and a path, and is never moved between
    /// bases.
    /// </summary>
    private readonly bool _addToBase;

    public GetNearestBaseNode(NodeResult failResult = NodeResult.Failure, bool addToBase = true) : base(
        "GetNearestBase") {
        this._failResult = failResult;
        this._addToBase = addToBase;
    }

    public override NodeResult doJob(Core.Entity worker, Thought thought, BlackboardComponent blackboard, NodeResult result = NodeResult.Running) {
        Str myRole = worker.getComponent<GameObjectDescriptorComponent>(GameObjectDescriptorComponent.index).GetGameObjectDescriptor().getRole();
        PathFollowerComponent pathFollowerComponent = worker.getComponent<PathFollowerComponent>(PathFollowerComponent.index);
        // With no candidates, nothing is queued and the finding state is reset to None.
        List<WorkerBase> workers = WorkerBaseComponent.GetBasesWithFreePlace(myRole);
        if (workers.Count == 0) {
            pathFollowerComponent.SetFindingProcess(PathFindingProcess.None);
            GameContext.GetLogger()?.Log($"Путь не найден. Нет баз. Версия рабочего{worker.getVersion()}");
            return _failResult;
        }
            
        UnitWorkComponent uwc = worker.getComponent<UnitWorkComponent>(UnitWorkComponent.index);
        Str spawnDot = uwc.GetWorkerBaseFeature().getSpawnDot(worker);

        List<WorkerData> workerData = new List<WorkerData>();
        for (int i = 0; i < workers.Count; i++) {
            WorkerBase limit = workers[i];
            Core.Entity baseEntity = limit.Entity;
            EntityTransform wp = baseEntity.getComponent<EntityTransform>(EntityTransform.index);
            Vector2 pos;
            // A base's position is its spawn dot in world space when the base has that dot,
            // otherwise the 2D position of its transform.
            Dot dot = DotsComponent.FindDot(baseEntity, spawnDot);
            if (dot != null) {
                pos = (Vector2) DotsComponent.ComputeWorldPosition(baseEntity, dot, wp, false);
            }
            else {
                pos = wp.GetPosition2D();
            }

            workerData.Add(new WorkerData(pos, limit));
        }
            
        pathFollowerComponent.SetFindingProcess(PathFindingProcess.Finding);
        // The start spot is read before queuing, so every candidate search starts from the same
        // spot.
        var startSpot = pathFollowerComponent.GetNextSpot();
        GameContext.pathFinder.queueAsyncJob(delegate() {
            for (int i = 0; i < workerData.Count; i++) {
                SpotNode spotB;
                var bbb = workerData[i].WorkerBase.Entity.getComponent<BlackboardComponent>(BlackboardComponent.index);
                // Bases whose blackboard enables the porch are searched to the spot nearest their
                // porch position instead of their spawn position.
                if (bbb.GetBool(Str.create("pathFinding.usePorch"))) {
                    spotB = SpotManager.findNearestSpot(bbb.GetVector3(Str.create("porchPosition")));
                }
                else {
                    spotB = SpotManager.findNearestSpot((Vector3) workerData[i].Position);
                }
                
                var pathResult = PathFinderServer.runPathFinding(worker, startSpot, spotB, pathFollowerComponent.GetThresholdIndex());
                workerData[i].Path = pathResult;
            }

            // After sorting, the shortest non-empty path comes first and empty paths come last.
            // For example, path counts 7, 0, 4 give the order 4, 7, 0.
            QuickSorter.Sort(workerData, 0, workerData.Count, WorkerPathComparer.pathComparer);

            // When the bag flag is set, the first base that is not removed is accepted even if it
            // has no free place.
            var insideBase = blackboard.GetBool(SystemStrings.str_actorBagOnFinish);
            
            WorkerData firstWorkerData = null;
            var cc = workerData.Count;
            for (int i = 0; i < cc; i++) {
                WorkerBase workerBase = workerData[i].WorkerBase;
                if (workerBase.IsRemoved) {
                    continue;
                }
                Core.Entity baseEntity = workerBase.Entity;
                // The current base is accepted without checking for a free place.
                if (baseEntity.Equals(uwc.CurrentBase) || insideBase || workerBase.hasFreePlace()) {
                    firstWorkerData = workerData[i];
                    break;
                }
            }

            // This happens only when every candidate is removed or fails the checks. The search is
            // dropped, the finding state goes back to None, and the root task is set to the
            // return-to-base switch.
            if (firstWorkerData == null) {
                GameContext.GetLogger()?.Log("firstWorkerData == null, BUG! WE can't destroying main base. firstWorkerData can't be null.JDOE(C)");
                pathFollowerComponent.SetFindingProcess(PathFindingProcess.None);
                thought.setRootTaskByName(SystemStrings.str_returnToBaseSwitch, null);
                return;
            }

            uwc.TargetBase = firstWorkerData.WorkerBase.Entity;
            WorkerBase tryToAddTargetBase = uwc.TargetBase.getComponent<WorkerBaseComponent>(WorkerBaseComponent.index).FindWorkerBase(uwc.myRole);
            // A move needs the option enabled, a free place still open at the target, and a target
            // that differs from the current base. A dead or missing current base is passed as
            // null.
            if (_addToBase && tryToAddTargetBase.hasFreePlace() && uwc.TargetBase.Equals(uwc.CurrentBase) == false) {
                WorkerBase tryToRemoveCurrentBase = null;
                Core.Entity currentBase = uwc.CurrentBase;
                
                if (currentBase != null && currentBase.isAlive()) {
                    tryToRemoveCurrentBase = currentBase.getComponent<WorkerBaseComponent>(WorkerBaseComponent.index).FindWorkerBase(uwc.myRole);
                }

                WorkerBaseComponent.MoveWorkerBetweenBases(worker, tryToAddTargetBase, tryToRemoveCurrentBase);
            }
            
            var behaviorTargetBaseComponent = firstWorkerData.WorkerBase.Entity.getComponent<BlackboardComponent>(BlackboardComponent.index);
            if (behaviorTargetBaseComponent.GetBool(Str.create("pathFinding.usePorch")) && firstWorkerData.Path.GetCount() > 0) {
                // For porch bases an extra portal spot at the worker position is appended after
                // the last path spot; an empty path is left for SimpleReturnToBaseNode's search.
                SpotNode preLastSpot = firstWorkerData.Path.GetItem(firstWorkerData.Path.GetCount() - 1);
                SpotNode portalEndSpot = new SpotNode(-1, 0, 0, 0.1f, preLastSpot.myLayer, null, true) {
                    Position = (Vector2) behaviorTargetBaseComponent.GetVector3(Str.create("workerPosition"))
                };
                firstWorkerData.Path.Add(portalEndSpot);
            }

            pathFollowerComponent.SetFindingProcess(PathFindingProcess.Found);
            pathFollowerComponent.ReplacePath((IIndexedCollection<SpotNode>) firstWorkerData.Path);
        });

        return NodeResult.Success;
    }
}
}
