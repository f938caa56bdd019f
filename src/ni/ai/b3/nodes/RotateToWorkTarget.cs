/*
 * Turns a worker and its current work target toward each other, using actor data from the work
 * order's feature, then succeeds at once. The actor's role is used as a key on the target's
 * blackboard to pick an actor-data slot. That slot's orientation and rotation flags are passed to
 * EntityUtils.processRotation.
 */
using Components;
using Core;
using ni.game.logic;
using ni.utils;
using ni.utils.log;
using Spots;

namespace ni.ai.b3.nodes {
    public class RotateToWorkTarget : Node {
        private readonly AIVar myEntityToRotate;

        public RotateToWorkTarget(AIVar entityToRotate) : base("RotateToWorkTarget") {
            myEntityToRotate = entityToRotate;
        }

        public override NodeResult doJob(Entity entity, Thought thought, BlackboardComponent blackboard, NodeResult childResult = NodeResult.Running) {
            var actor = myEntityToRotate.getEntity(entity);
            var workOrder = actor.getComponent<UnitWorkComponent>(UnitWorkComponent.index).GetWorkOrder();
            // A missing work order or a dead target is not treated as a failure. The node reports
            // Success and skips the rotation.
            if (workOrder == null) {
                return NodeResult.Success;
            }

            var itemWorkOn = workOrder.TargetEntity;
            if (!itemWorkOn.isAlive()) {
                UnityEngine.Debug.LogError("itemWorkOn not alive");
                return NodeResult.Success;
            }

            var actorWorkFeature = workOrder.ActorWorkFeature;
            var role = actor.getComponent<GameObjectDescriptorComponent>(GameObjectDescriptorComponent.index).GetGameObjectDescriptor().getRole();
            var blackboardItemWorkOn = itemWorkOn.getComponent<BlackboardComponent>(BlackboardComponent.index);
            // The role slot defaults to 0 and is written back, so after the first visit the
            // target's blackboard always holds an entry for this role.
            if (!blackboardItemWorkOn.HasValue(role)) {
                blackboardItemWorkOn.SetInt(role, 0);
            }
            var actorData = actorWorkFeature.getActorData(role, blackboardItemWorkOn.GetInt(role, 0));
            EntityUtils.processRotation(actor, itemWorkOn, actorData.myOrientationCamera, actorData.myRotateTargetToActor,
                actorData.myRotateActorToTargetDot, actorData.myRotateTargetToActorDot, actorData.myMirrorRotation);

            return NodeResult.Success;
        }
    }
}
