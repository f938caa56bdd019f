/*
 * Starts an asynchronous path search from the worker's next spot to the spot nearest the
 * workplace's character spawn dot. The node returns Success at once. The path follower's finding
 * state, set to Finding now and to Found when the checkpoints are in place, tells other nodes when
 * the result is ready. Each search runs as a path-finder job, and its result is applied later on
 * the gameplay processor. When the direct search returns nothing, a second search is chained
 * toward a reachable target spot near the workplace.
 */
using App;
using Components;
using Spots;
using ni.ai.b3;
using ni.algo.graph;
using ni.game.based;
using ni.game.logic;
using ni.game.spots;

namespace Core
{
    public class FindPathToWorkPlaceNode : Node   {
        public FindPathToWorkPlaceNode() : base("FindPathToWorkPlace") { }

        public override NodeResult doJob(Entity worker, Thought thought, BlackboardComponent blackboard,
                                         NodeResult currentResult = NodeResult.Running) {
            var pathFollowerComponent = worker.getComponent<PathFollowerComponent>(PathFollowerComponent.index);
            // Found is set only at the end of the response callbacks, so a reader of this state
            // waits until the checkpoints are complete.
            pathFollowerComponent.SetFindingProcess(PathFindingProcess.Finding);

            var uwc       = worker.getComponent<GameObjectDescriptorComponent>(GameObjectDescriptorComponent.index);
            var workPlace = uwc.GetWorkplaceEntity();
            // The start and finish spots are captured now, so a later change to the follower does
            // not alter the queued search.
            var startSpot = pathFollowerComponent.GetNextSpot();
            var finishSpot = SpotManager.findNearestSpot(DotsComponent.GetDotPosition(workPlace, SystemStrings.str_spawn_character));
            
            // Only the search runs in the job; the follower is changed inside the scheduled
            // callback.
            GameContext.pathFinder.queueAsyncJob(() => {
                                                         var path = PathFinderServer.runPathFinding(worker, startSpot, finishSpot, pathFollowerComponent.GetThresholdIndex()
                                                                                                                                                        , null, false, null, null, null);

                                                         GameContext.gameplayProcessor.Schedule(0, () => {
                                                                                                                 // Checkpoints that remain from an earlier path are
                                                                                                                 // dropped before the new ones are added.
                                                                                                                 pathFollowerComponent.ClearPath();

                                                                                                                 // If no direct path exists, a second search targets
                                                                                                                 // a reachable spot near the workplace instead. Its
                                                                                                                 // checkpoints are also applied on the gameplay
                                                                                                                 // processor.
                                                                                                                 if (path.GetCount() == 0) {
                                                                                                                     // Besides the target spot, this returns whether the
                                                                                                                     // worker is heading to a dot.
                                                                                                                     SpotNode targetSpot = SpotManager.getTargetSpotIfPathExist(startSpot, workPlace
                                                                                                                                                                              , pathFollowerComponent.GetThresholdIndex(), out var isMovingToDot);

                                                                                                                     GameContext.pathFinder.queueAsyncJob(() => {
                                                                                                                                                                                  // Overwrites the captured path variable with the
                                                                                                                                                                                  // result of the second search.
                                                                                                                                                                                  path = PathFinderServer.runPathFinding(worker, startSpot, targetSpot, pathFollowerComponent.GetThresholdIndex() , null, false, null, null, null);
                                                                                                                                                                                  GameContext.gameplayProcessor.Schedule(0, () => {
                                                         
                                                                                                                                                                                  pathFollowerComponent.SetIsFollowing(true);
                                                                                                                                                                                  for (int i = 0; i < path.GetCount(); i++) {
                                                                                                                                                                                      pathFollowerComponent.AddCheckpoint(path.GetItem(i));
                                                                                                                                                                                  }

                                                                                                                                                                                  // Appends the target spot as the final checkpoint
                                                                                                                                                                                  // when the worker is not heading to a dot and the
                                                                                                                                                                                  // path is non-empty.
                                                                                                                                                                                  if (!isMovingToDot && path.GetCount() > 0) {
                                                                                                                                                                                      pathFollowerComponent.AddCheckpoint(targetSpot);
                                                                                                                                                                                  }
                                                         
                                                                                                                                                                                  // An empty second path leaves the target spot as the
                                                                                                                                                                                  // only checkpoint. Together with the branch above,
                                                                                                                                                                                  // the target is added once unless the worker is
                                                                                                                                                                                  // heading to a dot and the path is non-empty, in
                                                                                                                                                                                  // which case it is not added at all.
                                                                                                                                                                                  if (path.GetCount() == 0) {
                                                                                                                                                                                      GameContext.GetErrorLogger(LogLevel.debug)?.Log("red", "RunToWorkPlace.cs, path.Count = 0");
                                                                                                                                                                                      pathFollowerComponent.AddCheckpoint(targetSpot);
                                                                                                                                                                                  }

                                                                                                                                                                                  pathFollowerComponent.SetFindingProcess(PathFindingProcess.Found);
                                                                                                                                                                                  }, "response");
                                                                                                                                                              }    
                                                                                                                                              );
                                                                                                                 }
                                                                                                                 else {
                                                                                                                     // Direct path found: the checkpoints are added in
                                                                                                                     // path order.
                                                                                                                     pathFollowerComponent.SetIsFollowing(true);
                                                                                                                     for (int i = 0; i < path.GetCount(); i++) {
                                                                                                                         pathFollowerComponent.AddCheckpoint(path.GetItem(i));
                                                                                                                     }

                                                                                                                     pathFollowerComponent.SetFindingProcess(PathFindingProcess.Found);
                                                                                                                 }
                                                                                                             }, "response");
                                                     }
                                                 );

            // Success means only that the search was queued, not that a path exists.
            return NodeResult.Success;
        }
    }
}
