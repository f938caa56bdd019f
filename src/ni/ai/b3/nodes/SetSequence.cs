/*
 * Sets a target entity's animator sequence, either from an AIVar or from a string on another
 * entity's blackboard. In the blackboard form it can also set a camera index read from the same
 * blackboard. The constructor decides the path: only the two-argument form sets mySequenceName,
 * and a non-null value selects the direct path.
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
    public class SetSequence : Node {
        private readonly AIVar myTarget;
        private readonly AIVar mySequenceNameLocation;
        private readonly AIVar mySequenceName;
        private readonly Str myKeyForSequence;
        private readonly Str myKeyForCameraIndex;

        /// <summary>
        /// This is the blackboard form, and it leaves mySequenceName null.
        /// </summary>
        public SetSequence(AIVar target, AIVar sequenceNameLocation, Str keyForSequence,Str keyForCameraIndex = null) : base("SetSequence") {
            myTarget = target;
            mySequenceNameLocation = sequenceNameLocation;
            myKeyForSequence = keyForSequence;
            myKeyForCameraIndex = keyForCameraIndex;
        }
        
        /// <summary>
        /// This is the direct form. Its AIVar is evaluated against the target entity, not the
        /// running entity.
        /// </summary>
        public SetSequence(AIVar target, AIVar sequenceName) : base("SetSequence") {
            myTarget = target;
            mySequenceName = sequenceName;
        }
        
        public override NodeResult doJob(Entity entity, Thought thought, BlackboardComponent blackboard, NodeResult childResult = NodeResult.Running) {
            var targetEntity = myTarget.getEntity(entity);
            var meshAnimator = targetEntity.getComponent<MeshAnimatorComponent>(MeshAnimatorComponent.index).GetMeshAnimator();
            if (mySequenceName != null) {
                meshAnimator.setSequence((Str) mySequenceName.getValue(targetEntity), SequenceSwitchType.Normal);
                return NodeResult.Success;
            }
            var blackboardComponent = mySequenceNameLocation.getEntity(entity).getComponent<BlackboardComponent>(BlackboardComponent.index);
            var sequence = blackboardComponent.GetStr(myKeyForSequence);
            // -1 means no camera change. A missing key name, or a key without a value, leaves it
            // at -1.
            var camera = -1;
            if (myKeyForCameraIndex != null) {
                camera = blackboardComponent.GetInt(myKeyForCameraIndex, -1);
            }
            // The camera index is applied before the sequence is set.
            if (camera != -1) {
                meshAnimator.setCameraIndex(camera);
            }

            meshAnimator.setSequence(sequence, SequenceSwitchType.Normal);
            return NodeResult.Success;
        }
    }
}
