/*
 * Checks the worker's own blackboard for an internal job request stored as a GUID string. When one
 * is found, the matching work order is submitted to the work queue under the worker's role, and
 * the main thought is switched to the run-to-work task. Without a request the node fails.
 */
using System;
using Components;
using Spots;
using ni.ai.b3;
using ni.game.logic;
using ni.game.logic.workqueue;

namespace Core
{
    public class CheckUpgradeRequestNode : Node   {
        public CheckUpgradeRequestNode() : base("CheckUpgradeRequest") { }

        public override NodeResult doJob(Entity worker, Thought thought, BlackboardComponent blackboard,
                                         NodeResult currentResult = NodeResult.Running) {
            var strGuid = worker.getComponent<BlackboardComponent>(BlackboardComponent.index).GetString(SystemStrings.str_internalJobRequest);
            
            if (!string.IsNullOrEmpty(strGuid)) {
                // Guid.Parse throws on a string that is not a valid GUID.
                var workOrder = WorkOrder.getWorkOrder(Guid.Parse(strGuid));
                UnitWorkQueue.processActorWorkRequest(worker.getComponent<GameObjectDescriptorComponent>(GameObjectDescriptorComponent.index).GetGameObjectDescriptor().getRole(), worker, null, workOrder);
                worker.getComponent<ThoughtComponent>(ThoughtComponent.index).GetMainThought().setRootTaskByName(SystemStrings.str_runToWork);
                return NodeResult.Success;
            }
            
            return NodeResult.Failure;
        }
    }
}
