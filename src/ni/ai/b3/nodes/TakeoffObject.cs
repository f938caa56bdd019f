/*
 * Moves the entity from a blackboard start point to a stop point over a time span. Meanwhile its
 * layer moves from its starting layer to a target layer taken from an AIVar. Timing and the
 * starting layer are kept in the current stack entry, as in LandingOnObject. The tick that uses up
 * the time snaps position and layer and succeeds.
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
    public class TakeoffObject : Node {
        private readonly AIVar myTargetLayer;
        private readonly Str myStartPoint;
        private readonly Str myStopPoint;
        private readonly AIVar myTimeInSeconds;

        public TakeoffObject(AIVar targetLayer, Str startPoint, Str stopPoint, AIVar timeInSeconds) : base("TakeoffObject") {
            myTargetLayer = targetLayer;
            myStartPoint = startPoint;
            myStopPoint = stopPoint;
            myTimeInSeconds = timeInSeconds;
        }

        public override NodeResult doJob(Entity entity, Thought thought, BlackboardComponent blackboard, NodeResult childResult = NodeResult.Running) {
            var stackEntry = thought.getCurrentNode();
            var transformComponent = entity.getComponent<EntityTransform>(EntityTransform.index);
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
                transformComponent.SetLayer(TypeConvert.asInt(myTargetLayer.getValue(entity)));
                return NodeResult.Success;
            }
            var timeInSeconds = TypeConvert.asFloat(myTimeInSeconds.getValue(entity));
            var rate = restOfSeconds / timeInSeconds;
            var startPoint = blackboard.GetVector3(myStartPoint);
            var nextPoint = (startPoint - stopPoint) * rate + stopPoint;
            // Altitude is measured above the start point's y. For example, a start y of 2 and a
            // next y of 3 give an altitude of 1.
            transformComponent.SetAltitude(nextPoint.y - startPoint.y);
            // The target layer is read again each tick.
            var globalLayer = TypeConvert.asInt(myTargetLayer.getValue(entity));
            
            // The layer is the starting layer at rate 1 and globalLayer at rate 0. For example, a
            // start of 5, a target of 12 and rate 0.5 give 12 - (int)3.5 = 9.
            transformComponent.SetLayer(globalLayer - (int)((globalLayer - stackEntry.Int) * rate));
            transformComponent.SetPositionXY(nextPoint.x, nextPoint.y);
            stackEntry.Float = restOfSeconds;

            return NodeResult.Running;
        }
    }
}
