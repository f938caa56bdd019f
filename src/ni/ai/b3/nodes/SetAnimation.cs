/*
 * Sets the entity's mesh animator sequence from a fixed name, or from a blackboard string looked
 * up by that name, or else from the animator's default sequence. It reports Success in every case.
 */
using Components;
using Core;
using ni.animation.mesh;
using ni.game.logic;
using ni.utils.log;
using ni.utils.str;
using Spots;
using UnityEngine;
namespace ni.ai.b3.nodes {
    public class SetAnimation : Node {
        private readonly Str myAnimation;
        private readonly bool myKeyForBlackboard;

        /// <summary>
        /// When keyForBlackboard is true, animation is a blackboard key, not a sequence name.
        /// </summary>
        public SetAnimation(Str animation, bool keyForBlackboard = false) : base("SetAnimation") {
            myAnimation = animation;
            myKeyForBlackboard = keyForBlackboard;
        }

        public override NodeResult doJob(Entity entity, Thought thought, BlackboardComponent blackboard, NodeResult childResult = NodeResult.Running) {
            var meshAnimatorComponent = entity.getComponent<MeshAnimatorComponent>(MeshAnimatorComponent.index);
            if (myAnimation != null)
            {
                if (myKeyForBlackboard)
                {
                    var animation = blackboard.GetString(myAnimation);
                    // A missing blackboard value falls through to the default sequence rather than
                    // failing.
                    if (animation != null)
                    {
                        meshAnimatorComponent.GetMeshAnimator().setSequence(Str.create(animation), SequenceSwitchType.Normal);
                        return NodeResult.Success;
                    }
                }
                else
                {
                    meshAnimatorComponent.GetMeshAnimator().setSequence(myAnimation, SequenceSwitchType.Normal);
                    return NodeResult.Success;
                }
            }
            // This is reached when myAnimation is null or the blackboard lookup gave null.
            meshAnimatorComponent.GetMeshAnimator().setSequence(meshAnimatorComponent.GetMeshAnimator().getDefaultSequence(), SequenceSwitchType.Normal);
            return NodeResult.Success;
        }
    }
}
