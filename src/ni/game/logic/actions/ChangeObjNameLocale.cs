/*
 * Sets the entity's localized name from the inherited myObjName, but only when no localized name
 * has been set yet.
 */
using Spots;
using ni.game.logic.features;
using ni.utils;
using ni.utils.str;
using App;
using App.Processing;
using Core;
using Entity = Core.Entity;

namespace ni.game.logic.actions
{
    public class ChangeObjNameLocale : ActionBase {

        public override ActionBase createInstance() {
            return new ChangeObjNameLocale();
        }
       
        protected override bool process(FeatureBase feature, Entity entity, ActionHandler complete)
        {
            GameContext.GetLogger(LogLevel.debug)?.Log("red", "Process ChangeObjNameLocale action, entity: " +EntityUtils.getEntityNameForLog(entity) + ", objName=\"" + myObjName + "\", feature:"+feature.getName());
          
            base.process(feature, entity, complete);
            if (!EntityUtils.isEntityValid(entity))
            {
                GameContext.GetLogger(LogLevel.debug)?.Log("red", "ChangeObjNameLocale action error : entity is null or dead or marked as destroyed, entity : " + EntityUtils.getEntityNameForLog(entity));
                complete();
                return true;
            }
            
            // A null name skips the conditions check entirely.
            if (myObjName != null && checkAllConditions(entity))
            {
                var component = entity.get<BlackboardComponent>(BlackboardComponent.index);
                // The first write wins: an existing non-empty locale name is kept, so a second run
                // with a different name leaves the first in place.
                if (Str.isNullOrEmpty(component.GetNameLocale()))
                {
                    component.SetNameLocale(myObjName);
                }
            }
            complete();
            return true;
        }
    }
}
