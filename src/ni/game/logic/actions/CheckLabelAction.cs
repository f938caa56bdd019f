/*
 * Runs nested actions on a target entity when that target carries a given label. The target is the
 * processed entity, or with actionTarget byVar the entity stored under var on its blackboard.
 * BlackboardComponent.ContainsLabeledEntity decides the label test. When the nested actions start
 * they receive the completion callback and process returns false; otherwise it calls complete and
 * returns true.
 */
using ni.game.logic.features;
using ni.serialization;
using ni.utils;
using App;
using App.Processing;
using Collections;
using Core;
using Spots;
using Str = ni.utils.str.Str;
using Entity = Core.Entity;

namespace ni.game.logic.actions
{
    public class CheckLabelAction : ActionBase
    {
        private Str myVar;
        private Str myActionTarget;
        private Str myLabel;

        private readonly ItemList<ActionBase> myActions = new ItemList<ActionBase>(8);

        public override ActionBase createInstance()
        {
            return new CheckLabelAction();
        }

        protected override void saveToJson(JsonSerializer actionJson)
        {
            base.saveToJson(actionJson);
            actionJson.addNotEmpty("var", myVar);
            actionJson.addNotEmpty("actionTarget", myActionTarget);
            actionJson.addNotEmpty("label", myLabel);
            saveActionsToJson(actionJson, "actions", myActions);
        }

        public override void loadFromJson(JsonSerializer actionJson)
        {
            base.loadFromJson(actionJson);
            myVar = actionJson.getStr("var");
            myActionTarget = actionJson.getStr("actionTarget");
            myLabel = actionJson.getStr("label");
            loadActionsFromJson(actionJson, "actions", myActions);
        }

        protected override bool process(FeatureBase feature, Entity entity, ActionHandler complete)
        {
            GameContext.GetLogger(LogLevel.debug)?.Log("red", "Process CheckLabelAction, entity: " + EntityUtils.getEntityNameForLog(entity, true)
                + ", actionTarget=\"" + myActionTarget.String + "\", var =\"" + myVar.String + "\", label =\"" + myLabel.String + "\", feature:" + feature.getName().String);

            base.process(feature, entity, complete);
            
            if (!EntityUtils.isEntityValid(entity))
            {
                GameContext.GetLogger(LogLevel.debug)?.Log("red", $"CheckLabelAction error : entity is null or dead or marked as destroyed, entity : {EntityUtils.getEntityNameForLog(entity, true)}");
                complete();
                return true;
            }
            if (checkAllConditions(entity))
            {
                Entity target = null;
                // A missing blackboard is only logged; target stays null and the action falls
                // through to complete.
                if (myActionTarget == SystemStrings.str_byVar)
                {
                    var blackboardComponent = entity.GetComponent<BlackboardComponent>(BlackboardComponent.index);
                    if (blackboardComponent != null)
                    {
                        target = blackboardComponent.GetEntity(myVar);
                    }
                    else
                    {
                        GameContext.GetLogger(LogLevel.debug)?.Log("red", $"CheckLabelAction error : blackboardComponent == null, entity: {EntityUtils.getEntityNameForLog(entity, true)}");
                    }
                }
                else
                {
                    target = entity;
                }

                // All three tests must hold. An absent or dead target, or one without the label,
                // skips the nested actions.
                if (target != null && target.isAlive() && BlackboardComponent.ContainsLabeledEntity(target, myLabel))
                {
                    // Starts from index 0 of myActions and hands complete on, so it is not called
                    // here.
                    processAllActions(feature, myActions, target, complete, 0);
                    return false;
                }
            }

            complete();

            return true;
        }
    }
}
