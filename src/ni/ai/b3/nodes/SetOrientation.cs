/*
 * Rotates a target entity from its current orientation to an angle taken from an AIVar over a time
 * span, moving it each tick by the fraction of time left. The first tick stores the duration and
 * the starting orientation in the stack entry. The tick that uses up the time snaps to the target
 * angle and succeeds.
 */
using App;
using Components;
using Core;
using ni.game.logic;
using ni.utils.log;
using ni.utils.math;
using Spots;
using UnityEngine;
using Entity = Core.Entity;

namespace ni.ai.b3.nodes {
    public class SetOrientation : Node {
        private readonly AIVar myTarget;
        private readonly AIVar myTargetValue;
        private readonly AIVar mySecondsToChange;

        public SetOrientation(AIVar target, AIVar targetValue, AIVar secondsToChange) : base("SetOrientation") {
            myTarget = target;
            myTargetValue = targetValue;
            mySecondsToChange = secondsToChange;
        }

        public override NodeResult doJob(Entity entity, Thought thought, BlackboardComponent blackboard, NodeResult childResult = NodeResult.Running) {
            var targetEntity = myTarget.getEntity(entity);
            var orientationComponent = targetEntity.getComponent<OrientationComponent>(OrientationComponent.index);
            var stackEntry = thought.getCurrentNode();
            if (!stackEntry.Bool) {
                stackEntry.Bool = true;
                stackEntry.Float = TypeConvert.asFloat(mySecondsToChange.getValue(entity));
                // The start angle is kept in whole degrees because the slot is an int, so it is
                // truncated. For example, 1.0 rad (about 57.3°) is stored as 57.
                stackEntry.Int = (int)(orientationComponent.GetOrientation() * Mathf.Rad2Deg);
            }

            var restOfSeconds = stackEntry.Float;
            restOfSeconds -= TimeManager.GetDeltaTime(true);
            var targetAngle = TypeConvert.asFloat(myTargetValue.getValue(entity));

            if (restOfSeconds <= 0) {
                orientationComponent.SetOrientation(targetAngle, false);
                return NodeResult.Success;
            }

            stackEntry.Float = restOfSeconds;

            // The duration and the target angle are read again each tick, so a change in either
            // variable alters the turn partway through.
            var timeInSeconds = TypeConvert.asFloat(mySecondsToChange.getValue(entity));
            var rate = restOfSeconds / timeInSeconds;
            // diffAngle is the rotation from the start to the target. Subtracting diffAngle * rate
            // from the target walks back along it, so rate 0.5 gives the midpoint.
            var diffAngle = NIMathUtils.calculateAngleForRotationRad(stackEntry.Int * Mathf.Deg2Rad, targetAngle);
            var angle = targetAngle - diffAngle * rate;
            orientationComponent.SetOrientation(angle, false);
            return NodeResult.Running;
        }
    }
}
