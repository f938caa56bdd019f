/*
 * Waits for the running entity's work component to finish its after-work actions. It completes a
 * Stopped process, then succeeds once the state is Idle or ActionsComplete, and otherwise stays
 * Running and checks again on the next tick.
 */
using Components;
using Spots;
using ni.ai.b3;
using ni.ee.components;

namespace ni.ai.b3.nodes
{
    public class DoWorkerActionsAfterWork : Node
    {
        public DoWorkerActionsAfterWork() : base("AfterWork")
        {
        }

        public override NodeResult doJob(Core.Entity entity, Thought thought, BlackboardComponent blackboard, NodeResult childResult = NodeResult.Running)
        {
            UnitWorkComponent workingComponent = entity.GetComponent<UnitWorkComponent>(UnitWorkComponent.index);
            // A Stopped process is completed here, and the state is checked again right after, so
            // the node can succeed in the same call.
            if (workingComponent.myWorkingProcess == WorkingProcess.Stopped)
            {
                workingComponent.CompleteWorkProcess();
            }
            if (workingComponent.myWorkingProcess == WorkingProcess.Idle || workingComponent.myWorkingProcess == WorkingProcess.ActionsComplete)
            {
                return NodeResult.Success;
            }
            return NodeResult.Running;
        }
    }
}
