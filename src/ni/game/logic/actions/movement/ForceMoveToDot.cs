/*
 * Tweens an entity from its current 2D position to a destination, then runs two sets of follow-up
 * actions. The destination is a dot on the entity itself or on its work order's target. It can
 * instead come from a vector stored on that entity's blackboard. The entity can be turned to face
 * the destination, and its layer is shifted by a configured amount plus the dot's z. When the
 * tween finishes, actionsAtPlace run on the moved entity and actionsAtPlaceOnTarget run on the
 * work order's current target. The tween is started through TweenEngine and is also stored in the
 * entity's TweenRegistry under "forceMoveTween".
 */
using App;
using App.Processing;
using Collections;
using Components;
using Core;
using ni.game.logic.features;
using ni.game.logic.workqueue;
using ni.game.spots;
using ni.game.units;
using ni.serialization;
using ni.tween;
using ni.utils;
using ni.utils.str;
using Spots;
using UnityEngine;
using Entity = Core.Entity;
using TweenRegistry = Components.TweenRegistry;

namespace ni.game.logic.actions.movement
{
    public class ForceMoveToDot : ActionBase
    {
        /// <summary>
        /// Run on the moved entity when the tween finishes; they receive the completion handler.
        /// </summary>
        private readonly ItemList<ActionBase> myActions = new(8);
        /// <summary>
        /// Run on the work order's target when the tween finishes, without a completion handler.
        /// </summary>
        private readonly ItemList<ActionBase> myActionsOnTarget = new(8);

        private static readonly Str str_forceMoveTween = Str.create("forceMoveTween");
        private static readonly Str str_position = Str.create("Position");

        private Str myTargetDot;
        /// <summary>
        /// Travel time in seconds; JSON stores it as integer milliseconds.
        /// </summary>
        private float myTravelTime;
        /// <summary>
        /// Fixed layer shift added on every run.
        /// </summary>
        private int myDeltaLayer;
        /// <summary>
        /// Carries a dot's z from getDestinationPosition to forceMoveToPosition. It is applied
        /// there and reset to 0, so it does not build up across runs.
        /// </summary>
        private int myDotDeltaLayer;
        private bool mySelfTarget;
        private bool myChangeOrientation;
        private bool myIsLinearMovement;
        private bool myGetPositionFromBlackBoard;
        /// <summary>
        /// Added to the destination point only; the facing direction ignores it.
        /// </summary>
        private Vector2 myOffset;

        public override ActionBase createInstance()
        {
            return new ForceMoveToDot();
        }

        protected override void saveToJson(JsonSerializer actionJson)
        {
            base.saveToJson(actionJson);
            actionJson.addNotEmpty("targetDot", myTargetDot);
            // Truncated to whole milliseconds, so 0.2505 s is saved as 250.
            actionJson.add("travelTime", (int)(myTravelTime * 1000));
            actionJson.add("selfTarget", mySelfTarget);
            actionJson.add("changeOrientation", myChangeOrientation);
            actionJson.add("linear", myIsLinearMovement);
            actionJson.add("getPositionFromBlackBoard", myGetPositionFromBlackBoard);
            actionJson.add("xOffset", myOffset.x);
            actionJson.add("yOffset", myOffset.y);
            actionJson.add("deltaLayer", myDeltaLayer);
            saveActionsToJson(actionJson, "actionsAtPlace", myActions);
            saveActionsToJson(actionJson, "actionsAtPlaceOnTarget", myActionsOnTarget);
        }

        public override void loadFromJson(JsonSerializer actionJson)
        {
            base.loadFromJson(actionJson);
            myTargetDot = actionJson.getStr("targetDot");
            // The default of 300 ms loads as 0.3 s.
            myTravelTime = actionJson.getInt("travelTime", 300) / 1000f;
            mySelfTarget = actionJson.getBool("selfTarget", false);
            myChangeOrientation = actionJson.getBool("changeOrientation", false);
            myIsLinearMovement = actionJson.getBool("linear", false);
            myGetPositionFromBlackBoard = actionJson.getBool("getPositionFromBlackBoard", false);
            myOffset = new Vector2(actionJson.getFloat("xOffset"), actionJson.getFloat("yOffset"));
            myDeltaLayer = actionJson.getInt("deltaLayer");
            loadActionsFromJson(actionJson, "actionsAtPlace", myActions);
            loadActionsFromJson(actionJson, "actionsAtPlaceOnTarget", myActionsOnTarget);
        }

        protected override bool process(FeatureBase feature, Entity entity, ActionHandler complete)
        {
            GameContext.GetLogger(LogLevel.debug)
                ?.Log("red",
                    "Process ForceMoveToDot, entity: " + EntityUtils.getEntityNameForLog(entity) +
                    $", targetDot=\"{myTargetDot.String}\", travelTime = " +
                    myTravelTime + ", feature:" + feature.getName().String,
                    ArrayExt.emptyObjectArray);

            base.process(feature, entity, complete);

            if (!EntityUtils.isEntityValid(entity))
            {
                GameContext.GetLogger(LogLevel.debug)
                    ?.Log("red",
                        "ForceMoveToDot error : entity is null or dead or marked as destroyed, entity : " +
                        EntityUtils.getEntityNameForLog(entity),
                        ArrayExt.emptyObjectArray);

                complete();
                return true;
            }

            if (checkAllConditions(entity))
            {
                // Read before any move so the tween starts from the current position.
                Vector2 entityPos = entity.get<EntityTransform>(EntityTransform.index).GetPosition2D();

                Vector2 destinationPosition = getDestinationPosition(entity);

                forceMoveToPosition(feature, entity, complete, entityPos, destinationPosition);
            }

            // Runs as soon as the tween has been started, without waiting for the tween to finish.
            complete();
            return true;
        }

        /// <summary>
        /// Resolves the point to move to. Without a destination entity it returns the origin, so
        /// the entity would move to the origin plus myOffset.
        /// </summary>
        private Vector2 getDestinationPosition(Entity entity)
        {
            Entity destinationE = null;

            if (mySelfTarget)
            {
                destinationE = entity;
            }
            else
            {
                // When the action does not target itself, the destination is the target of the
                // entity's current work order, if there is one.
                UnitWorkComponent unitWork = entity.get<UnitWorkComponent>(UnitWorkComponent.index);
                if (unitWork != null)
                {
                    WorkOrder workOrder = unitWork.GetWorkOrder();
                    if (workOrder != null)
                    {
                        destinationE = workOrder.TargetEntity;
                    }
                }
            }

            if (destinationE == null)
            {
                return Vector2.zero;
            }

            if (myGetPositionFromBlackBoard)
            {
                BlackboardComponent bb = destinationE.get<BlackboardComponent>(BlackboardComponent.index);
                // The key is the dot name followed by "Position"; for example, targetDot "door"
                // reads "doorPosition".
                Str valueStr = Str.create(myTargetDot.String + str_position.String);
                // This branch does not set myDotDeltaLayer, so only myDeltaLayer shifts the layer.
                if (bb.HasValue(valueStr))
                {
                    // The stored Vector3 is narrowed to a Vector2, so z is dropped.
                    return bb.GetVector3(valueStr);
                }
                else
                {
                    return Vector2.zero;
                }
            }

            Dot dot = DotsComponent.FindDot(destinationE, myTargetDot);
            if (dot != null)
            {
                // The dot's z is added to the configured layer shift for this run only.
                myDotDeltaLayer = (int)dot.myPosition.z;
            }

            return DotsComponent.GetDotPosition(destinationE, myTargetDot);
        }

        public void forceMoveToPosition(FeatureBase feature, Entity entity, ActionHandler complete,
            Vector2 entityPos, Vector2 destinationPosition)
        {
            if (myChangeOrientation)
            {
                // Faces from the current position toward the dot position, without the offset.
                entity.get<OrientationComponent>(OrientationComponent.index).SetOrientationFromDirection(destinationPosition, entityPos);
            }

            EntityTransform tc = entity.get<EntityTransform>(EntityTransform.index);
            // Example: layer 5, deltaLayer 1 and a dot z of 2 give layer 8.
            tc.SetLayer(tc.GetLayer() + myDeltaLayer + myDotDeltaLayer);
            myDotDeltaLayer = 0;

            ITween destinationTween;

            if (myIsLinearMovement)
            {
                // The linear mode uses EaseLinear.easeNone; the other branch keeps
                // moveEntityTween's default easing.
                destinationTween = TweenEffects.moveEntityTween(entity,
                    entityPos, destinationPosition + myOffset, true, myTravelTime, ni.tween.ease.EaseLinear.easeNone);
            }
            else
            {
                destinationTween = TweenEffects.moveEntityTween(entity,
                    entityPos, destinationPosition + myOffset, true, myTravelTime);
            }

            // If no tween is created, neither set of follow-up actions runs.
            if (destinationTween != null)
            {
                destinationTween.setTweenCompletedDelegate(() =>
                {
                    processAllActions(feature, myActions, entity, complete);

                    UnitWorkComponent unitWork = entity.get<UnitWorkComponent>(UnitWorkComponent.index);
                    // The work order is read again when the tween ends, so the actions go to
                    // whatever the target is at that moment.
                    if (unitWork?.GetWorkOrder() != null &&
                        unitWork.GetWorkOrder().TargetEntity != null)
                    {
                        processAllActions(feature, myActionsOnTarget, unitWork.GetWorkOrder().TargetEntity);
                    }
                });


                // Rewound before it is added so that it plays from its start.
                destinationTween.rewind();
                TweenEngine.addTween(destinationTween);
                entity.get<TweenRegistry>(TweenRegistry.index).AddTween(str_forceMoveTween, destinationTween);
            }
        }
    }
}
