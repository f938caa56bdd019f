/*
 * Searches a path from the worker to the target entity on the blackboard and stores it in the path
 * follower. The node succeeds at once, and the search runs as a queued path-finder job. That job
 * writes the found path, the Found state and the temporary target spot to the follower directly.
 */
using UnityEngine;
using ni.algo.graph;
using ni.game.based;
using ni.game.logic;
using ni.game.spots;
using ni.utils.str;
using ni.ai.b3;
using App;
using Components;
using Core;
using Events;
using Spots;
using Entity = Core.Entity;

namespace WorkNodes {
public class FindPathToTargetNode : Node {
    private readonly Str myPointStart;

    public FindPathToTargetNode(Str pointStart) : base("FindPathToTarget") {
        myPointStart = pointStart;
    }

    public override NodeResult doJob(Entity worker, Thought thought, BlackboardComponent blackboard, NodeResult result = NodeResult.Running) {
        PathFollowerComponent pfc = worker.getComponent<PathFollowerComponent>(PathFollowerComponent.index);
        pfc.SetFindingProcess(PathFindingProcess.Finding);
        GameContext.pathFinder.queueAsyncJob(delegate() {
            SpotNode exactSpot = pfc.GetTempTargetSpot();
            SpotNode startSpot = null;
            // A parked worker starts from the spot nearest the blackboard position under the
            // configured key. Otherwise the follower's next spot is used, unless it is a
            // terminator.
            if (blackboard.HasValue(SystemStrings.str_worker_parked) == false) {
                startSpot = pfc.GetNextSpot();
                if (startSpot.isTerminator()) {
                    startSpot = null;
                }
            }

            if (startSpot == null) {
                var vec3 = blackboard.GetVector3(myPointStart);
                startSpot = SpotManager.findNearestSpot(vec3);
            }

            var passabilityFlags = pfc.GetThresholdIndex();
            Entity targetEntity = blackboard.GetEntity(SystemStrings.str_pathFinding_targetEntity);
            // When SpotManager gives no target spot, the fallback is the temporary target spot
            // read when the job started, for example the spotB set by
            // FindPathBetweenPositionsNode.
            SpotNode targetSpot = SpotManager.getTargetSpotIfPathExist(startSpot, targetEntity, passabilityFlags, out bool reachable);
            if (targetSpot == null) {
                worker.getComponent<EntityTransform>(EntityTransform.index);
                targetSpot = exactSpot;
                
            }
            
            IIndexedCollection<SpotNode> busySpots = null;
            // Busy spots stay null when the target has no descriptor; they are passed to the path
            // finder together with the target entity.
            var descriptor = targetEntity.getComponent<GameObjectDescriptorComponent>(GameObjectDescriptorComponent.index);
            if (descriptor != null) {
                busySpots = descriptor.GetBusySpots();
            }
            
            var path = pfc.GetFoundPath();
            var pathResult = PathFinderServer.runPathFinding(worker, startSpot, targetSpot, passabilityFlags, path, false, busySpots, targetEntity);
            
            pfc.SetFoundPath(pathResult);
            pfc.SetFindingProcess(PathFindingProcess.Found);
            pfc.SetTempTargetSpot(targetSpot);
        });

        return NodeResult.Success;
    }
}
}
