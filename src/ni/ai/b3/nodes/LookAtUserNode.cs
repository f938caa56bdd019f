/*
 * Turns the entity's orientation toward the constant DirectionAtUser in steps of pi/8, waiting the
 * configured delay between steps. It succeeds once the angle equals that direction. The time of
 * the next step is kept in the stack entry's Float, where zero means nothing is scheduled yet.
 */
using App;
using Components;
using Core;
using ni.game.logic;
using ni.utils.log;
using ni.utils.math;
using ni.utils.str;
using Spots;
using UnityEngine;
using Entity = Core.Entity;
namespace ni.ai.b3.nodes {
    public class LookAtUserNode : Node {
        private readonly float myDelay;
        const float DirectionAtUser = (3.0f * Mathf.PI) / 2; //(3pi/2)
        const float cameraAngle = 0.125f * Mathf.PI; //pi/8

        /// <summary>
        /// The delay is given in milliseconds and stored in seconds, so 250 becomes 0.25.
        /// </summary>
        public LookAtUserNode(int millisecs) : base("LookAtUserNode") {
            myDelay = millisecs / 1000.0f;
        }

        public override NodeResult doJob(Entity entity, Thought thought, BlackboardComponent blackboard, NodeResult childResult = NodeResult.Running) {
            var stackEntry = thought.getCurrentNode();
            if (NIMathUtils.zero(stackEntry.Float)) {
                stackEntry.Float = TimeManager.GetRealtimeSinceStartup(true) + myDelay;
            }
            if (stackEntry.Float - TimeManager.GetRealtimeSinceStartup(true) >= 0) {
                return NodeResult.Running;
            }
            var orientationComponent = entity.getComponent<OrientationComponent>(OrientationComponent.index);
            var angle = orientationComponent.GetOrientation();
            // Negative angles are shifted up by 2pi so they compare in the same range as
            // DirectionAtUser. For example, -pi/2 becomes 3pi/2 and succeeds at once.
            if (angle < 0) {
                angle += 2.0f * Mathf.PI;
            }
            if (NIMathUtils.equal(DirectionAtUser, angle)) {
                return NodeResult.Success;
            }

            // The step goes toward the target from whichever side the angle is on. It is clamped
            // so it never passes DirectionAtUser.
            if (DirectionAtUser - angle > 0) {
                angle += cameraAngle;
                if (angle > DirectionAtUser) {
                    angle = DirectionAtUser;
                }
            }
            else {
                angle -= cameraAngle;
                if (angle < DirectionAtUser) {
                    angle = DirectionAtUser;
                }
            }

            orientationComponent.SetOrientation(angle, false);
            // The next step is scheduled a full delay after this turn.
            stackEntry.Float = TimeManager.GetRealtimeSinceStartup(true) + myDelay;
            return NodeResult.Running;
        }
    }
}
