/*
 * Gives a worker a route home and loads it into the path follower. While the follower's path is
 * empty, the node starts one background search and reports Running. That search runs from the
 * worker's own dot to the target base's "spawn.character" dot, and its callback stores the result
 * and sets the state to Found. Once a non-empty path is present, the node replaces the follower's
 * trip with that path's nodes as checkpoints and succeeds.
 */
using System;
using ni.ai.b3;
using ni.algo.graph;
using ni.game.logic;
using ni.utils.str;
using App;
using Components;
using Core;
using Spots;
using Entity = Core.Entity;

namespace WorkNodes
{
    public class SimpleReturnToBaseNode : Node
    {
        public SimpleReturnToBaseNode() : base(nameof(SimpleReturnToBaseNode))
        {
        }

        public override NodeResult doJob(Entity entity, Thought thought, BlackboardComponent blackboard, NodeResult previousResult = NodeResult.Running) 
        {
            PathFollowerComponent pfc = entity.getComponent<PathFollowerComponent>(PathFollowerComponent.index);
            var shortestPath = pfc.GetPath();
            if (shortestPath.GetCount() == 0)
            {
                // A search that is already under way is left alone, so repeated ticks queue no
                // extra jobs.
                if (pfc.GetFindingProcess() == PathFindingProcess.Finding)
                {
                    return NodeResult.Running;
                }

                GameContext.GetLogger(LogLevel.debug)?.Log(
                    "Путь на базу НЕ найден. Запуск поиска пути с игнором блокеров! Версия рабочего = ver." + entity.getId(),
                    Array.Empty<object>());
                // Finding is set before the job is queued so that the check above holds on the
                // next tick even if the job has not run yet. Both positions are read here and
                // captured by the job.
                pfc.SetFindingProcess(PathFindingProcess.Finding);

                var fromPosition = DotsComponent.GetDotPosition(entity, null);
                var toPosition = DotsComponent.GetDotPosition(entity.getComponent<UnitWorkComponent>(UnitWorkComponent.index).TargetBase, Str.create("spawn.character"));
                GameContext.pathFinder.queueAsyncJob(() =>
                {
                    // An empty result leaves the path empty, so the next tick in state Found
                    // starts another search.
                    pfc.ReplacePath(PathFinderServer.runPathFinding(null, fromPosition, toPosition, pfc.GetThresholdIndex(), out var num,
                        null, true));
                    pfc.SetFindingProcess(PathFindingProcess.Found);
                });

                return NodeResult.Running;
            }

            // The old trip is cleared first, so the route holds only this path's nodes, added in
            // order from index 0.
            pfc.ClearTrip();
            pfc.SetIsFollowing(true);

            for (var i = 0; i < shortestPath.GetCount(); i++)
            {
                var spotNode = shortestPath.GetItem(i);
                pfc.AddCheckpoint(spotNode);
            }

            return NodeResult.Success;
        }
    }
}
