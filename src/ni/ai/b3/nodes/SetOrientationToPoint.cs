/*
 * Works like SetOrientation, except the target angle is recomputed every tick from the direction
 * between the target entity's 2D position and a point from an AIVar. If the entity or the point
 * moves, the aim changes during the turn. The first tick stores the duration and the starting
 * orientation in the stack entry. The tick that uses up the time snaps to the current target angle
 * and succeeds.
 */
using App;
using Components;
using Core;
using ni.game.logic;
using ni.utils.log;
using Spots;
using UnityEngine;
using ni.ai.steering;
using ni.utils.math;
using Entity = Core.Entity;

namespace ni.ai.b3.nodes {
    public class SetOrientationToPoint : Node {
        private readonly AIVar myTarget;
        private readonly AIVar myTargetPoint;
        private readonly AIVar mySecondsToChange;

        public SetOrientationToPoint(AIVar target, AIVar targetPoint, AIVar secondsToChange) : base("SetOrientationToPoint") {
            myTarget = target;
            myTargetPoint = targetPoint;
            mySecondsToChange = secondsToChange;
        }

        public override NodeResult doJob(Entity entity, Thought thought, BlackboardComponent blackboard, NodeResult childResult = NodeResult.Running) {
            var targetEntity = myTarget.getEntity(entity);
            var orientationComponent = targetEntity.getComponent<OrientationComponent>(OrientationComponent.index);
            var transformComponent = targetEntity.getComponent<EntityTransform>(EntityTransform.index);
            var stackEntry = thought.getCurrentNode();
            if (!stackEntry.Bool) {
                stackEntry.Bool = true;
                stackEntry.Float = TypeConvert.asFloat(mySecondsToChange.getValue(entity));
                // The start angle is truncated to whole degrees because it is stored in the int
                // slot.
                stackEntry.Int = (int)(orientationComponent.GetOrientation() * Mathf.Rad2Deg);
            }

            var restOfSeconds = stackEntry.Float;
            restOfSeconds -= TimeManager.GetDeltaTime(true);
            // The variable's value is cast to Vector3, and only its x and y are used.
            var targetPoint = (Vector3)myTargetPoint.getValue(entity);
            var entityPosition = transformComponent.GetPosition2D();
            var targetAngle = SteeringUtils.vectorToOrientation(new Vector2(targetPoint.x - entityPosition.x, targetPoint.y - entityPosition.y));

            if (restOfSeconds <= 0) {
                orientationComponent.SetOrientation(targetAngle, false);
                return NodeResult.Success;
            }

            stackEntry.Float = restOfSeconds;

            var timeInSeconds = TypeConvert.asFloat(mySecondsToChange.getValue(entity));
            var rate = restOfSeconds / timeInSeconds;
            // The turn runs from the stored start toward the freshly computed target. rate goes
            // from 1 to 0 as time runs out, so the angle approaches targetAngle.
            var diffAngle = NIMathUtils.calculateAngleForRotationRad(stackEntry.Int * Mathf.Deg2Rad, targetAngle);
            var angle = targetAngle - diffAngle * rate;
            orientationComponent.SetOrientation(angle, false);
            return NodeResult.Running;
        }
    }
}
