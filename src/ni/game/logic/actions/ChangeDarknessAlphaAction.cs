/*
 * Sets the level's darkness alpha to a configured value when the entity is valid and its
 * conditions hold. The entity only gates the change, which applies to the whole level.
 */
using ni.game.based;
using ni.game.logic.features;
using ni.utils;
using App;
using App.Processing;
using Core;
using Entity = Core.Entity;

namespace ni.game.logic.actions {
    public class ChangeDarknessAlphaAction : ActionBase {

        /// <summary>
        /// Passed to setDarknessAlpha as loaded; no range is enforced here.
        /// </summary>
        private float myAlpha;

        public override ActionBase createInstance() {
            return new ChangeDarknessAlphaAction();
        }

        protected override void saveToJson(ni.serialization.JsonSerializer json)
        {
            base.saveToJson(json);
            json.add("alpha", myAlpha);
        }

        public override void loadFromJson(serialization.JsonSerializer json) {
            base.loadFromJson(json);
            // A missing "alpha" key loads as 0.
            myAlpha = json.getFloat("alpha", 0);

        }

        protected override bool process(FeatureBase feature, Entity entity, ActionHandler complete)
        {
            GameContext.GetLogger(LogLevel.debug)?.Log("red", "Process changeDarknessAlphaAction, entity: " +
                                        EntityUtils.getEntityNameForLog(entity) + ", alpha=\"" + myAlpha + "\", feature:"+feature.getName());
            base.process(feature, entity, complete);
            
            // Even though the change is level-wide, an invalid entity cancels it. complete still
            // runs so the chain continues.
            if (!EntityUtils.isEntityValid(entity))
            {
                GameContext.GetLogger(LogLevel.debug)?.Log("red", "changeDarknessAlphaAction error : entity is null or dead or marked as destroyed, entity : " + EntityUtils.getEntityNameForLog(entity));
                complete();
                return true;
            }
            
            if (checkAllConditions(entity))
            {
                
                    var levelObject = LevelObject.getLevelObject();
                    // Without a level object, the action completes with no effect.
                    if (levelObject != null)
                    {
                        levelObject.setDarknessAlpha(myAlpha);
                    }
                
            }

            complete();
            return true;
        }
    }
}
