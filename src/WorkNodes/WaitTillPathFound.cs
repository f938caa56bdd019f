/*
 * Holds a behaviour tree branch until the path follower's background search reports Found. An
 * empty result starts one more search, from the worker's dot to the follower's temporary target
 * spot, and keeps waiting. Any other result resets the state to None and succeeds. The result
 * returned while waiting is chosen at construction.
 */
using System;
using ni.ai.b3;
using UnityEngine;
using ni.algo.graph;
using App;
using Components;
using Core;
using Spots;
using Entity = Core.Entity;

namespace WorkNodes
{
    public class WaitTillPathFound : Node
    {
        /// <summary>
        /// Result returned while no usable path is ready. It defaults to Running, so the node keeps
        /// being ticked.
        /// </summary>
        private readonly NodeResult _failResult;

        public WaitTillPathFound(NodeResult failResult = NodeResult.Running) : base("WaitTillPathFound") 
        {
            _failResult = failResult;
        }

        public override NodeResult doJob(Entity entity, Thought thought, BlackboardComponent blackboard, NodeResult previousResult = NodeResult.Running) 
        {
            PathFollowerComponent pfc = entity.getComponent<PathFollowerComponent>(PathFollowerComponent.index);

            if (pfc.GetFindingProcess() == PathFindingProcess.Found)
            {
                var shortestPath = pfc.GetFoundPath();

                // A null path takes the success branch; only a path with zero items starts another
                // search.
                if (shortestPath != null && shortestPath.GetCount() == 0)
                {
                    GameContext.GetLogger(LogLevel.debug)?.Log(
                        "Путь НЕ найден. Запуск поиска пути с игнором блокеров! Версия рабочего = ver." + entity.getId(),
                        Array.Empty<object>());
                    // Finding is set before the job is queued, so until the callback sets Found
                    // again the node falls through to the wait result below. Both positions are
                    // read here and captured by the job.
                    pfc.SetFindingProcess(PathFindingProcess.Finding);

                    var fromPosition = DotsComponent.GetDotPosition(entity, null);
                    var toPosition = (Vector3) pfc.GetTempTargetSpot().Position;
                    GameContext.pathFinder.queueAsyncJob(() =>
                    {
                        pfc.SetFoundPath(PathFinderServer.runPathFinding(null, fromPosition, toPosition, pfc.GetThresholdIndex(), out var num,
                            null, true));
                        pfc.SetFindingProcess(PathFindingProcess.Found);
                    });
                    return _failResult;
                }
                else
                {
                    // Resetting the state to None keeps the next tick from seeing this Found
                    // result again.
                    pfc.SetFindingProcess(PathFindingProcess.None);
                    return NodeResult.Success;
                }
            }
            pfc.GetFindingProcess();
            return _failResult;
        }
    }
}
