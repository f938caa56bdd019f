/*
 * Picks a random idle animation for the entity's role from PlayAnimation's shared registry, plays
 * it and succeeds at once. Unlike PlayAnimation, it installs no end hook and leaves the work state
 * alone. The actorBagOnFinish blackboard flag chooses the bag variant.
 */
using Components;
using Core;
using ni.animation.mesh;
using ni.ee.components;
using ni.game.logic;
using ni.utils;
using ni.utils.log;
using ni.utils.math;
using Spots;
using UnityEngine;

namespace ni.ai.b3.nodes {
    public class SetAnyIdleAnimation : Node {

        public SetAnyIdleAnimation() : base("SetAnyIdleAnimation") {
        }

        public override NodeResult doJob(Entity entity, Thought thought, BlackboardComponent blackboard, NodeResult childResult = NodeResult.Running) {
            var _ = entity.getComponent<MeshAnimatorComponent>(MeshAnimatorComponent.index);

            var role = entity.getComponent<GameObjectDescriptorComponent>(GameObjectDescriptorComponent.index).GetGameObjectDescriptor().getRole();
            var meshAnimator = entity.getComponent<MeshAnimatorComponent>(MeshAnimatorComponent.index).GetMeshAnimator();
            var idleAnimations = PlayAnimation.getIdleAnimations(meshAnimator, role, blackboard.GetBool(SystemStrings.str_actorBagOnFinish));
            // The random value is used directly as an index into the set. A role with no
            // registered set gets the one-element default set.
            var idleNumber = NIMathUtils.randomNormal(0, idleAnimations.Length);
            var idleAnimation = idleAnimations[idleNumber];
            meshAnimator.setSequence(idleAnimation.name, 
                SequenceSwitchType.Normal);
            EntityUtils.setCamera(entity, 6);
            entity.getComponent<AnimationComponent>(AnimationComponent.index).Play();
            return NodeResult.Success;
        }
    }
}
