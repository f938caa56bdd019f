/*
 * Succeeds when the work queue has work for the role in the worker's descriptor, and fails when
 * there is none or the worker has no descriptor.
 */
using ni.game.logic.workqueue;
using ni.ai.b3;
using Components;
using Core;
using Spots;

namespace WorkNodes {
    public class IfThereIsWorkNode : Node {
        public IfThereIsWorkNode() : base("IfThereIsWork") {
        }

        public override NodeResult doJob(Entity worker, Thought thought, BlackboardComponent blackboard,
            NodeResult result = NodeResult.Running) {
            
            GameObjectDescriptorComponent descriptor = worker.getComponent<GameObjectDescriptorComponent>(GameObjectDescriptorComponent.index);
            // The descriptor is checked for null first, so a worker without one fails instead of
            // throwing.
            if (descriptor!=null && UnitWorkQueue.isThereWork(descriptor.GetGameObjectDescriptor().getRole())) {
                return NodeResult.Success;
            }

            return NodeResult.Failure;
        }
    }
}
