/*
 * Detects a cancelled work order, meaning one that is missing or whose target entity is null or
 * dead. In that case it clears the worker's order, position spot and bag flag and then succeeds; a
 * still valid order gives Failure and changes nothing.
 */
using ni.game.logic;
using ni.ai.b3;
using Components;
using Core;
using Spots;

namespace WorkNodes {
    public class IfWorkCancelledNode : Node {
        public IfWorkCancelledNode() : base("IfWorkCancelled") {
        }

        public override NodeResult doJob(Entity worker, Thought thought, BlackboardComponent blackboard,
            NodeResult result = NodeResult.Running) {
            UnitWorkComponent unitWorkController = worker.getComponent<UnitWorkComponent>(UnitWorkComponent.index);
            // The conditions short-circuit left to right, so TargetEntity is read only when an
            // order exists.
            if (unitWorkController.GetWorkOrder() == null ||
                unitWorkController.GetWorkOrder().TargetEntity == null ||
                unitWorkController.GetWorkOrder().TargetEntity.isAlive() == false) {
                unitWorkController.SetPositionSpot(null);
                blackboard.SetBool(SystemStrings.str_actorBagOnFinish, false);
                unitWorkController.SetWorkOrder(null);

                return NodeResult.Success;
            }

            return NodeResult.Failure;
        }
    }
}
