/*
 * Writes a configured description into the entity's blackboard under the system description key
 * when the entity is valid and its conditions hold.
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
    public class ChangeDescriptionAction : ActionBase
    {
        /// <summary>
        /// Text from the "description" key, saved only when not empty and stored as loaded.
        /// </summary>
        private Str myDescription;

        public override ActionBase createInstance() {
            return new ChangeDescriptionAction();
        }

        protected override void saveToJson(serialization.JsonSerializer json)
        {
            base.saveToJson(json);
            json.addNotEmpty("description", myDescription);
        }

        public override void loadFromJson(serialization.JsonSerializer json) {
            base.loadFromJson(json);
            myDescription = json.getStr("description");

        }

        protected override bool process(FeatureBase feature, Entity entity, ActionHandler complete)
        {
            GameContext.GetLogger(LogLevel.debug)?.Log("red", "Process ChangeDescriptionAction, entity: " +EntityUtils.getEntityNameForLog(entity) + ", description=\"" + myDescription + "\", feature:"+feature.getName());
            
            base.process(feature, entity, complete);
            // An invalid entity ends the action early, and complete is still called.
            if (!EntityUtils.isEntityValid(entity))
            {
                GameContext.GetLogger(LogLevel.debug)?.Log("red", "ChangeDescriptionAction error : entity is null or dead or marked as destroyed, entity : " + EntityUtils.getEntityNameForLog(entity));
                complete();
                return true;
            }
            
            if (checkAllConditions(entity))
            {
                var blackboardComponent = entity.get<BlackboardComponent>(BlackboardComponent.index);
                // Stored under the shared SystemStrings key, not a per-action name.
                blackboardComponent.SetStr(SystemStrings.str_descriptionText,myDescription);
            }
            complete();
            return true;
        }
    }
}
