/*
 * Adds a configured label to the entity's blackboard and announces it with an AddLabelActionEvent.
 */
using Spots;
using ni.game.logic.features;
using ni.utils;
using ni.utils.str;
using App;
using App.Processing;
using Core;
using Entity = Core.Entity;

namespace ni.game.logic.actions {
    public class AddLabelAction : ActionBase {

        /// <summary>
        /// Label text from the "label" key. saveToJson always writes it with add, not the
        /// addNotEmpty used by sibling actions.
        /// </summary>
        private Str myLabel;

        public override ActionBase createInstance() {
            // Copies the label into the new instance, so a copy made from a loaded action keeps
            // its label even before its own loadFromJson runs.
            return new AddLabelAction() {myLabel=myLabel};
        }
        
        protected override void saveToJson(serialization.JsonSerializer actionJson)
        {
            base.saveToJson(actionJson);
            actionJson.add("label", myLabel);
        }

        public override void loadFromJson(serialization.JsonSerializer actionJson) {
            base.loadFromJson(actionJson);
            myLabel = actionJson.getStr("label");
        }

        protected override bool process(FeatureBase feature, Entity entity, ActionHandler complete)
        {
            GameContext.GetLogger(LogLevel.debug)?.Log("red", "Process AddLabelAction, entity: " +
                                        EntityUtils.getEntityNameForLog(entity) + ", label =\""+myLabel + "\", feature:"+feature.getName());
            base.process(feature, entity, complete);
            if (!EntityUtils.isEntityValid(entity))
            {
                GameContext.GetLogger(LogLevel.debug)?.Log("red", "AddLabelAction error : entity is null or dead or marked as destroyed, entity : " + EntityUtils.getEntityNameForLog(entity));
                complete();
                return true;
            }
            
            if (checkAllConditions(entity)) {
                var labels = entity.get<BlackboardComponent>(BlackboardComponent.index);
                // Entities without a blackboard are skipped without a log entry. The event fires
                // only after AddLabel has run and carries the same label and entity.
                if (labels != null) {
                    labels.AddLabel(myLabel);
                    GameContext.eventRouter.fireEvent(new AddLabelActionEvent(myLabel, entity));
                }
            }
            complete();
            return true;
        }
    }
}
