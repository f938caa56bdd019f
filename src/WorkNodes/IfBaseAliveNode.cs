/*
 * Succeeds when the worker's target base is set and alive; if configured to, it checks the current
 * base instead. It fails otherwise.
 */
using ni.ai.b3;
using Components;
using Core;
using Spots;

namespace WorkNodes {
    public class IfBaseAliveNode : Node {
        private readonly bool myCheckTargetBase;

        /// <summary>
        /// checkTargetBase defaults to true; pass false to test CurrentBase.
        /// </summary>
        public IfBaseAliveNode(bool checkTargetBase = true) : base("IfBaseAlive") {
            myCheckTargetBase = checkTargetBase;
        }

        public override NodeResult doJob(Entity worker, Thought thought, BlackboardComponent blackboard, NodeResult result = NodeResult.Running) {
            UnitWorkComponent unitWorkController = worker.getComponent<UnitWorkComponent>(UnitWorkComponent.index);
            Entity baseEntity;
            if (myCheckTargetBase) {
                baseEntity = unitWorkController.TargetBase;
            }
            else {
                baseEntity = unitWorkController.CurrentBase;
            }

            // A base that is null and a base that is no longer alive both give Failure.
            if (baseEntity != null && baseEntity.isAlive()) {
                return NodeResult.Success;
            }

            return NodeResult.Failure;
        }
    }
}
