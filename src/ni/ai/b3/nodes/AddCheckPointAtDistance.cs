/*
 * Places a checkpoint on the line from a target point toward the entity's current position,
 * myDistance away from the target, and returns Success. For example, with the target at (0,0), the
 * entity at (10,0) and a distance of 3, the direction is (1,0) and the checkpoint lands at (3,0).
 */
using Components;
using ni.game.spots;
using Spots;
using UnityEngine;
using ni.ai.b3;

namespace ni.ai.b3.nodes
{
    public class AddCheckPointAtDistance : Node
    {
        private readonly AIVar myPoint;
        private readonly AIVar myLayer;
        private readonly float myDistance;
        /// <summary>
        /// Only the point and the distance are set here, so myLayer stays null.
        /// </summary>
        public AddCheckPointAtDistance(AIVar point, float distance) : base("AddCheckPointAtDistance")
        {
            myPoint = point;
            myDistance = distance;
        }

        public override NodeResult doJob(Core.Entity entity, Thought thought, BlackboardComponent blackboard, NodeResult childResult = NodeResult.Running)
        {
            PathFollowerComponent checkPoint = entity.GetComponent<PathFollowerComponent>(PathFollowerComponent.index);
            Vector3 targetPos = (Vector3)myPoint.getValue(entity);
            EntityTransform transformComponent = entity.GetComponent<EntityTransform>(EntityTransform.index);
            Vector3 currentPos = transformComponent.GetPosition();
            // Normalizing makes myDistance an absolute distance, whatever the gap between the
            // entity and the target.
            var dir = (currentPos - targetPos).normalized;
            Vector3 resultPos = targetPos + dir * myDistance;
            Debug.LogError("targetPos: " + targetPos + "; currentPos: " + currentPos + "; direction: " + dir + "; resultPos: " + resultPos);
            // The layer is passed as -1, and only x and y of the result are used.
            checkPoint.AddCheckpoint(new SpotNode(-1, resultPos.x, resultPos.y, 0.1f, -1, null));
            return NodeResult.Success;
        }
    }
}
