/*
 * Finds a path between two positions read from variables and loads it into the worker's path
 * follower. The node only starts the search and succeeds at once. The follower stays in the
 * Finding state until the scheduled response stores the path, marks it Found and adds every path
 * spot as a checkpoint.
 */
using UnityEngine;
using ni.algo.graph;
using ni.game.based;
using ni.game.spots;
using ni.ai.b3;
using App;
using Components;
using Core;
using Events;
using Spots;
using Entity = Core.Entity;

namespace WorkNodes {
public class FindPathBetweenPositionsNode : Node {
    private readonly AIVar myPointA;
    private readonly AIVar myPointB;

    public FindPathBetweenPositionsNode(AIVar pointA, AIVar pointB) : base("FindPathBetweenPositions") {
        this.myPointA = pointA;
        this.myPointB = pointB;
    }

    public override NodeResult doJob(Entity worker, Thought thought, BlackboardComponent blackboard, NodeResult result = NodeResult.Running) {
        // Both positions are read now, on the calling side, and captured by the queued job.
        var pointA = (Vector3) myPointA.getValue(worker);
        var pointB = (Vector3) myPointB.getValue(worker);
        PathFollowerComponent pfc = worker.getComponent<PathFollowerComponent>(PathFollowerComponent.index);
        pfc.SetFindingProcess(PathFindingProcess.Finding);
        GameContext.pathFinder.queueAsyncJob(delegate() {
            // Each position maps to its nearest spot. The search runs from spotA to spotB using
            // the follower's passability threshold, and its previously found path is passed in as
            // well.
            SpotNode spotA = SpotManager.findNearestSpot(pointA);
            SpotNode spotB = SpotManager.findNearestSpot(pointB);
            
            var passabilityFlags = pfc.GetThresholdIndex();
            var foundPath = pfc.GetFoundPath();
            var path = PathFinderServer.runPathFinding(worker, spotA, spotB, passabilityFlags, foundPath);
            // The results are applied back on the gameplay processor.
            GameContext.gameplayProcessor.Schedule(0, () => {
            pfc.SetFoundPath(path);
            pfc.SetFindingProcess(PathFindingProcess.Found);
            // spotB becomes the temporary target spot, which FindPathToTargetNode uses as its
            // fallback target.
            pfc.SetTempTargetSpot(spotB);
            pfc.ReplacePath((IIndexedCollection<SpotNode>) path);
            
            for (int i = 0; i < path.GetCount(); i++) {
                var spot = path.GetItem(i);
                pfc.AddCheckpoint(spot);
            }
            }, "response");
        });

        return NodeResult.Success;
    }
}
}
