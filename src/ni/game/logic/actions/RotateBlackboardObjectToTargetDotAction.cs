/*
 * Turns an entity stored on the acting entity's blackboard toward a named dot on the acting
 * entity. var selects the blackboard entity, and dot names the point, whose position comes from
 * DotsComponent.GetDotPosition on the acting entity. The rotation is skipped when the acting
 * entity is invalid, the conditions fail, the blackboard is missing, the target is null or the dot
 * name is empty. complete is invoked on every path.
 */
using App;
using App.Processing;
using Spots;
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
using Entity = Core.Entity;

namespace ni.game.logic.actions {
    public class RotateBlackboardObjectToTargetDotAction : ActionBase {
        private Str myVar;
        private Str myDot;

        public override ActionBase createInstance() {
            return new RotateBlackboardObjectToTargetDotAction();
        }

        protected override void saveToJson(JsonSerializer actionJson) {
            base.saveToJson(actionJson);
            actionJson.addNotEmpty("var", myVar);
            actionJson.addNotEmpty("dot", myDot);
        }

        public override void loadFromJson(JsonSerializer actionJson) {
            base.loadFromJson(actionJson);
            myVar = actionJson.getStr("var");
            myDot = actionJson.getStr("dot");
        }

        protected override bool process(FeatureBase feature, Core.Entity entity, ActionHandler complete) {
            // The trace is logged before base processing and before the validity check, so an
            // invalid entity is still logged.
            GameContext.GetLogger(LogLevel.debug)?.Log("red", "Process RotateBlackboardObjectToTargetDotAction, entity: " + EntityUtils.getEntityNameForLog(entity) +
                                ", var=\"" + myVar.String + "\", dot =\"" + myDot.String + "\", feature:" + feature.getName().String);

            base.process(feature, entity, complete);

            // Guards the component reads below, and still invokes complete and returns true so the
            // caller is not left waiting.
            if (!EntityUtils.isEntityValid(entity)) {
                GameContext.GetLogger(LogLevel.debug)?.Log("red", "RotateBlackboardObjectToTargetDotAction error : entity is null or dead or marked as destroyed, entity : " + EntityUtils.getEntityNameForLog(entity));
                complete.Invoke();
                return true;
            }

            if (checkAllConditions(entity)) {
                var bbc = entity.get<BlackboardComponent>(BlackboardComponent.index);
                if (bbc != null) {
                    Core.Entity targetEntity = bbc.GetEntity(myVar);
                    if (targetEntity != null && !Str.isNullOrEmpty(myDot)) {
                        // The entity that rotates is the blackboard target, not the acting entity,
                        // while the point is measured on the acting entity's dot.
                        EntityUtils.rotateEntityToPoint(targetEntity, DotsComponent.GetDotPosition(entity, myDot));
                    }
                }
            }

            complete.Invoke();

            return true;
        }
    }
}
