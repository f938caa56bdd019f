/*
 * Moves the entity over several ticks from a blackboard start point to a blackboard stop point,
 * while its draw layer falls toward one above the landing target's layer. The first tick stores a
 * started flag, the full duration and the entity's current layer in the thought's current stack
 * entry. Each later tick subtracts the frame delta and moves position, altitude and layer by the
 * fraction of time still left, then returns Running. When the time is used up it snaps to the stop
 * point and the final layer and reports Success.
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
    public class LandingOnObject : Node {
        private readonly AIVar myLandingPlace;
        private readonly Str myStartPoint;
        private readonly Str myStopPoint;
        private readonly AIVar myTimeInSeconds;

        public LandingOnObject(AIVar landingPlace, Str startPoint, Str stopPoint, AIVar timeInSeconds) : base("LandingOnObject") {
            this.myLandingPlace = landingPlace;
            this.myStartPoint = startPoint;
            this.myStopPoint = stopPoint;
            this.myTimeInSeconds = timeInSeconds;
        }

        public override NodeResult doJob(Entity entity, Thought thought, BlackboardComponent blackboard, NodeResult childResult = NodeResult.Running) {
            var stackEntry = thought.getCurrentNode();
            var transformComponent = entity.getComponent<EntityTransform>(EntityTransform.index);
            var targetTransformComponent = myLandingPlace.getEntity(entity).getComponent<EntityTransform>(EntityTransform.index);
            // This runs once per node run. Bool records that Float and Int already hold this run's
            // remaining time and starting layer, and the reads below depend on them.
            if (!stackEntry.Bool) {
                stackEntry.Bool = true;
                stackEntry.Float = TypeConvert.asFloat(myTimeInSeconds.getValue(entity));
                stackEntry.Int = transformComponent.GetLayer();
            }

            var restOfSeconds = stackEntry.Float;
            restOfSeconds -= TimeManager.GetDeltaTime(true);
            var stopPoint = blackboard.GetVector3(myStopPoint);

            if (restOfSeconds <= 0) {
                transformComponent.SetPositionXY(stopPoint.x, stopPoint.y);
                transformComponent.SetLayer(targetTransformComponent.GetLayer() + 1);
                return NodeResult.Success;
            }

            var timeInSeconds = TypeConvert.asFloat(myTimeInSeconds.getValue(entity));
            // rate falls from about 1 to 0 as time passes. For example, with 2 s total and 0.5 s
            // left it is 0.25, so the point lies a quarter of the way from the stop point back
            // toward the start.
            var rate = restOfSeconds / timeInSeconds;
            var startPoint = blackboard.GetVector3(myStartPoint);
            var nextPoint = (startPoint - stopPoint) * rate + stopPoint;
            transformComponent.SetAltitude(nextPoint.y - stopPoint.y);
            // The layer shrinks toward target layer + 1 as rate falls. For example, a starting
            // layer of 10, a target of 4 and rate 0.5 give 4 + 1 + (int)(6 * 0.5) = 8.
            transformComponent.SetLayer(targetTransformComponent.GetLayer() + 1 + ((int)((stackEntry.Int - targetTransformComponent.GetLayer()) * rate)));
            transformComponent.SetPositionXY(nextPoint.x, nextPoint.y);
            // The remaining time is written back only on the Running path. The Success branch
            // returns without touching it.
            stackEntry.Float = restOfSeconds;

            return NodeResult.Running;
        }
    }
}
