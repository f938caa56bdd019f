/*
 * Ends a worker's movement and work step. It advances past the current checkpoint and clears the
 * rest of the trip. It then records the animation sequence now playing as the finish sequence on
 * the node blackboard, replacing the one WorkerArrivedToWork stored, marks the work process
 * ActionsComplete, and always succeeds.
 */
using ni.ai.b3;
using ni.game.logic;
using Components;
using Core;
using Spots;

namespace WorkNodes
{
    public class StopWorker : Node
    {
        public StopWorker() : base(nameof(StopWorker))
        {
        }

        public override NodeResult doJob(Entity entity, Thought thought, BlackboardComponent blackboard, NodeResult previousResult = NodeResult.Running) 
        {
            PathFollowerComponent pfc = entity.getComponent<PathFollowerComponent>(PathFollowerComponent.index);
            pfc.AdvanceCheckpoint();
            pfc.ClearTrip();

            blackboard.SetString(SystemStrings.str_actorSequenceOnFinish, entity.getComponent<MeshAnimatorComponent>(MeshAnimatorComponent.index).GetMeshAnimator().getCurrentSequenceName(false).String);
            entity.getComponent<UnitWorkComponent>(UnitWorkComponent.index).myWorkingProcess = ni.ee.components.WorkingProcess.ActionsComplete;

            return NodeResult.Success;
        }
    }
}
