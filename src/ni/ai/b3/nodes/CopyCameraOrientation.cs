/*
 * Copies the facing of one entity's mesh animator to another's, even when the two animators have a
 * different number of camera views. The source camera index becomes an angle, and the angle
 * becomes the destination index.
 */
using ni.ai.b3;
using Components;
using Spots;
using UnityEngine;

namespace ni.ai.b3.nodes
{
    public class CopyCameraOrientation : Node
    {
        private readonly AIVar mySrcEntity;
        private readonly AIVar myDestEntity;
        public CopyCameraOrientation(AIVar srcEntity, AIVar destEntity) : base("CopyCameraOrientation")
        {
            mySrcEntity = srcEntity;
            myDestEntity = destEntity;
        }

        public override NodeResult doJob(Core.Entity entity, Thought thought, BlackboardComponent blackboard, NodeResult childResult = NodeResult.Running)
        {
            Core.Entity src = mySrcEntity.getEntity(entity);
            Core.Entity dest = myDestEntity.getEntity(entity);

            var srcAnimator = src.GetComponent<MeshAnimatorComponent>(MeshAnimatorComponent.index).GetMeshAnimator();
            // The source index and camera count are turned into an angle in radians, then
            // converted to degrees.
            float angle = OrientationComponent.ComputeOrientationAngle(srcAnimator.getCameraIndex(), srcAnimator.getCamerasCount()) * Mathf.Rad2Deg;
            var destAnimator = dest.GetComponent<MeshAnimatorComponent>(MeshAnimatorComponent.index).GetMeshAnimator();
            // The angle is turned back into radians and mapped onto the destination's camera
            // count.
            destAnimator.setCameraIndex(OrientationComponent.ComputeOrientationIndex(angle * Mathf.Deg2Rad, destAnimator.getCamerasCount()));

            return NodeResult.Success;
        }
    }
}
