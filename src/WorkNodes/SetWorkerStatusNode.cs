/*
 * Applies the worker status chosen at construction to the worker's work component and always
 * succeeds. What the status changes is decided inside the work component.
 */
using ni.ee.components;
using ni.ai.b3;
using Components;
using Core;
using Spots;

namespace WorkNodes {
    public class SetWorkerStatusNode : Node {
        private readonly WorkerStatus myWorkerStatus;

        public SetWorkerStatusNode(WorkerStatus workerStatus) : base("SetWorkerStatus") {
            this.myWorkerStatus = workerStatus;
        }

        public override NodeResult doJob(Entity worker, Thought thought, BlackboardComponent blackboard, NodeResult result = NodeResult.Running) {
            worker.getComponent<UnitWorkComponent>(UnitWorkComponent.index).ApplyWorkerStatus(myWorkerStatus);
            return NodeResult.Success;
        }
    }
}
