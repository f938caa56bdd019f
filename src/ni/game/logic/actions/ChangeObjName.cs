/*
 * Renames the entity through GameObjectDescriptorManager.changeObjName using the inherited
 * myObjName. It does so only when the entity is valid, a name is set and the conditions hold.
 */
using ni.game.logic.features;
using ni.utils;
using App;
using App.Processing;
using Core;
using Entity = Core.Entity;

namespace ni.game.logic.actions {
    public class ChangeObjName : ActionBase {

        public override ActionBase createInstance() {
            return new ChangeObjName();
        }

        /// <summary>
        /// Reads no keys of its own; all loading is left to ActionBase.
        /// </summary>
        public override void loadFromJson(ni.serialization.JsonSerializer json) {
            base.loadFromJson(json);
        }
        
        protected override bool process(FeatureBase feature, Entity entity, ActionHandler complete)
        {
            GameContext.GetLogger(LogLevel.debug)?.Log("red", "Process ChangeObjName action, entity: " +EntityUtils.getEntityNameForLog(entity) + ", objName=\"" + myObjName + "\", feature:"+feature.getName());
          
            base.process(feature, entity, complete);
            if (!EntityUtils.isEntityValid(entity))
            {
                GameContext.GetLogger(LogLevel.debug)?.Log("red", "ChangeObjName action error : entity is null or dead or marked as destroyed, entity : " + EntityUtils.getEntityNameForLog(entity));
                complete();
                return true;
            }
            
            // A null name short-circuits before checkAllConditions, so the conditions are not
            // evaluated and nothing changes.
            if (myObjName != null && checkAllConditions(entity))
            {
                GameObjectDescriptorManager.changeObjName(entity, myObjName);
            }
            complete();
            return true;
        }
    }
}
