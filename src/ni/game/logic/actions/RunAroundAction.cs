/*
 * Sends the entity running to a random point on a circle around the position it held when the
 * action ran. process optionally applies an exact speed. It then stores the start position and a
 * first-run marker on the blackboard and calls doActions on a private internal feature. doActions
 * moves at once on the first call, and on later calls it schedules the move after a delay. A
 * blackboard cancel key makes a pending scheduled move skip. A FinishWorkOnItemEvent listener for
 * this entity writes that key and then unregisters itself. Radius, delay and an optional speed are
 * written to and read from JSON.
 */
using App;
using App.Processing;
using Components;
using Spots;
using ni.ai.steering;
using ni.events;
using ni.game.based;
using ni.game.logic.features;
using ni.game.logic.workqueue;
using ni.game.spots;
using ni.game.units;
using ni.utils;
using ni.utils.str;
using ni.serialization;
using UnityEngine;
using ni.utils.math;
using Entity = Core.Entity;

namespace ni.game.logic.actions {
    public class RunAroundAction : ActionBase {
        /// <summary>
        /// The scheduled callback tests only whether this key is present, not its bool value, and
        /// the same text names the scheduled job.
        /// </summary>
        private static readonly Str strRunAroundCancelFlag = Str.create("runAroundCancelFlag");
        /// <summary>
        /// Blackboard keys shared with the internal feature: a one-shot first-run marker and the
        /// center of the circle.
        /// </summary>
        public static readonly Str str_isFirstRun = Str.create("isFirstRun");
        public static readonly Str str_sourcePosition = Str.create("sourcePosition");

        /// <summary>
        /// One instance per action holds the radius and delay, while the per-entity start position
        /// and markers are read from each entity's blackboard.
        /// </summary>
        private readonly RunAroundInternalFeature myRunAroundInternalFeature = new RunAroundInternalFeature(Str.create("RunAroundInternalFeature"), 0, null);
        /// <summary>
        /// Holds the boolean result of _getFloat for "speed". It decides both whether the speed is
        /// saved and whether process applies it.
        /// </summary>
        private bool isSpeedChanged;
        private float mySpeed;

        protected override void saveToJson(JsonSerializer actionJson) {
            base.saveToJson(actionJson);
            actionJson.add("radius", myRunAroundInternalFeature.myRadius);
            actionJson.add("delay", myRunAroundInternalFeature.myDelay);
            if (isSpeedChanged)
                actionJson.add("speed", mySpeed);
        }

        public override void loadFromJson(JsonSerializer actionJson) {
            base.loadFromJson(actionJson);
            // When the keys are absent, the radius defaults to 0.5 and the delay to 500.
            myRunAroundInternalFeature.myRadius = actionJson.getFloat("radius", 0.5f);
            myRunAroundInternalFeature.myDelay = actionJson.getInt("delay", 500);
            isSpeedChanged = actionJson._getFloat("speed", out mySpeed, 0f);
        }

        public override ActionBase createInstance() {
            return new RunAroundAction();
        }

        protected override bool process(FeatureBase feature, Core.Entity entity, ActionHandler complete) {
            GameContext.GetLogger(LogLevel.debug)?.Log("red", "Process RunAroundAction, entity: " + EntityUtils.getEntityNameForLog(entity));
            base.process(feature, entity, complete);

            if (isSpeedChanged) {
                // When a speed is configured, the entity must have a SpeedComponent.
                entity.get<SpeedComponent>(SpeedComponent.index).SetExactSpeed(mySpeed);
            }

            EntityTransform transformComponent = entity.get<EntityTransform>(EntityTransform.index);
            BlackboardComponent bbc = entity.get<BlackboardComponent>(BlackboardComponent.index);
            // This marker makes the first doActions call move immediately instead of scheduling
            // the move.
            bbc.SetBool(str_isFirstRun, true);
            bbc.SetVector3(str_sourcePosition, transformComponent.GetPosition());
            // Runs the first move synchronously and consumes the isFirstRun marker.
            myRunAroundInternalFeature.doActions(entity);

            // Declared as null first so that the lambda can capture the variable and unregister
            // its own listener.
            IListenerHolder finishWorkOnItemEventListenerHolder = null;
            finishWorkOnItemEventListenerHolder = GameContext.eventRouter.registerListener(new EventCallback<FinishWorkOnItemEvent>((evt) => {
                // Events for other entities are ignored, and the listener stays registered until
                // this entity's event arrives.
                if (entity.Equals(evt.myEntity)) {
                    bbc.SetBool(strRunAroundCancelFlag, false);
                    finishWorkOnItemEventListenerHolder.unlisten();
                }
            }));

            // Invoked right after the first move is issued, without waiting for the entity to
            // arrive.
            complete.Invoke();

            return true;
        }

        private class RunAroundInternalFeature : FeatureBase {
            public float myRadius;
            public int myDelay;

            public RunAroundInternalFeature(Str bindingKey, int index, FeatureBindKeyChain chain) : base(bindingKey, index, chain) {
            }

            public override void doActions(Core.Entity entity, ActionHandler complete = null) {
                BlackboardComponent bbc = entity.get<BlackboardComponent>(BlackboardComponent.index);
                Vector3 sourcePosition = bbc.GetVector3(str_sourcePosition);
                // Removing the marker here means only the first call skips the delay.
                if (bbc.HasValue(str_isFirstRun)) {
                    bbc.RemoveValue(str_isFirstRun);
                    runAroundPosition(entity, sourcePosition);
                } else {
                    // Later calls wait myDelay and then move. If the cancel key is present, they
                    // remove it instead, so only that one pending move is cancelled.
                    GameContext.gameplayProcessor.Schedule(myDelay, () => {
                        if (!bbc.HasValue(strRunAroundCancelFlag)) {
                            runAroundPosition(entity, sourcePosition);
                        } else {
                            bbc.RemoveValue(strRunAroundCancelFlag);
                        }
                    }, strRunAroundCancelFlag.String, false);
                }
            }

            private void runAroundPosition(Core.Entity entity, Vector3 sourcePosition) {
                // Worked example: if rndFloat returns 0.25, the angle is π/2, so a radius of 0.5
                // gives the offset (0, 0.5) from the source position.
                float angle = NIMathUtils.rndFloat() * Mathf.PI * 2f;
                float x = Mathf.Cos(angle) * myRadius;
                float y = Mathf.Sin(angle) * myRadius;
                PathFollowerComponent pfc = entity.get<PathFollowerComponent>(PathFollowerComponent.index);
                // Clears the current trip so that the new point becomes the only checkpoint.
                pfc.ClearTrip();
                pfc.SetIsFollowing(true);
                // The source z is cast to int and passed in the argument slot where other code
                // here passes the entity's layer.
                pfc.AddCheckpoint(new SpotNode(-1, sourcePosition.x + x, sourcePosition.y + y, 0.1f,
                    (int)sourcePosition.z));
                Debug.LogError("OnFinish was fully removed from code, please rewrite code without it or ask morrow");
            }
        }
    }
}
