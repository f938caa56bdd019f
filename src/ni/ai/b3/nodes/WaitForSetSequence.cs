/*
 * Behaviour-tree node that fetches the source entity's mesh animator on every tick. Built with a
 * sequence-name variable, it sets that sequence with a Normal switch and succeeds at once. Built
 * with a blackboard location and keys, it only waits: it reads the wanted sequence name, and
 * optionally a camera index, from another entity's blackboard and returns Running until the
 * animator matches both, checking the camera first.
 */
using UnityEngine;
using MeshAnimatorComponent = Components.MeshAnimatorComponent;
using Entity = Core.Entity;

using _Str = ni.utils.str.Str;
using _MeshAnimator = ni.animation.mesh.MeshAnimator;
using _SequenceSwitchType = ni.animation.mesh.SequenceSwitchType;
using BlackboardComponent = Spots.BlackboardComponent;

namespace ni.ai.b3.nodes
{
    public class WaitForSetSequence : Node
    {
        private readonly AIVar mySrcEntity;
        private readonly AIVar mySequenceNameLocation;
        private readonly AIVar mySequenceName;
        private readonly _Str myKeyForSequence;
        private readonly _Str myKeyForCameraIndex;

        /// <summary>
        /// Leaves mySequenceName null, which sends doJob down the waiting path; a null
        /// keyForCameraIndex turns the camera check off.
        /// </summary>
        public WaitForSetSequence(AIVar maEntity, AIVar sequenceNameLocation, _Str keyForSequence, _Str keyForCameraIndex = null) : base("WaitForSetSequence")
        {
            mySrcEntity = maEntity;
            mySequenceNameLocation = sequenceNameLocation;
            myKeyForSequence = keyForSequence;
            myKeyForCameraIndex = keyForCameraIndex;
        }

        /// <summary>
        /// Leaves the blackboard location and both keys null, but doJob returns before it reads
        /// them.
        /// </summary>
        public WaitForSetSequence(AIVar maEntity, AIVar sequenceName) : base("WaitForSetSequence")
        {
            mySrcEntity = maEntity;
            mySequenceName = sequenceName;
        }

        public override NodeResult doJob(Entity entity, Thought thought, BlackboardComponent blackboard, NodeResult childResult = NodeResult.Running)
        {
            Entity src = mySrcEntity.getEntity(entity);

            _MeshAnimator meshAnimator = src.getComponent<MeshAnimatorComponent>(MeshAnimatorComponent.index).GetMeshAnimator();

            if (mySequenceName != null)
            {
                meshAnimator.setSequence((_Str)mySequenceName.getValue(src), _SequenceSwitchType.Normal);

                return NodeResult.Success;
            }


            BlackboardComponent uiVarData = mySequenceNameLocation.getEntity(entity).getComponent<BlackboardComponent>(BlackboardComponent.index);
            // -1 means no camera condition and is also the fallback passed to GetInt, so a missing
            // key skips the check as well.
            int targetCameraIdx = -1;
            if (myKeyForCameraIndex != null)
            {

                targetCameraIdx = uiVarData.GetInt(myKeyForCameraIndex, -1);
            }

            if (targetCameraIdx != -1)
            {
                if (meshAnimator.getCameraIndex() != targetCameraIdx)
                {
                    return NodeResult.Running;
                }
            }

            _Str sequenceName = uiVarData.GetStr(myKeyForSequence);

            int sequenceIndex = meshAnimator.getSequenceIndex(sequenceName);

            if (meshAnimator.getCurrentSequenceIndex() != sequenceIndex)
            {
                return NodeResult.Running;
            }

            return NodeResult.Success;
        }
    }
}
