/*
 * Removes the entity's checkmark through EntityUtils.destroyCheckmark when the entity is valid and
 * its conditions hold. It is the counterpart of AddCheckmarkAction.
 */
using ni.game.logic.features;
using ni.utils;
using App;
using App.Processing;
using Core;
using Entity = Core.Entity;

namespace ni.game.logic.actions {
    public class RemoveCheckmarkAction : ActionBase {

        public override ActionBase createInstance() {
            return new RemoveCheckmarkAction();
        }

        protected override bool process(FeatureBase feature, Entity entity, ActionHandler complete)
        {
            GameContext.GetLogger(LogLevel.debug)?.Log("red", "Process RemoveCheckmarkAction, entity: " +
                                        EntityUtils.getEntityNameForLog(entity) + "\", feature:"+feature.getName());
            base.process(feature, entity, complete);
            // An invalid entity returns early, but complete is still called so the caller's
            // sequence proceeds.
            if (!EntityUtils.isEntityValid(entity))
            {
                GameContext.GetLogger(LogLevel.debug)?.Log("red", "RemoveCheckmarkAction error : entity is null or dead or marked as destroyed, entity : " + EntityUtils.getEntityNameForLog(entity));
                complete();
                return true;
            }

            if (checkAllConditions(entity))
            {
                EntityUtils.destroyCheckmark(entity);
            }

            // complete runs and true is returned whether or not a checkmark was removed.
            complete();
            return true;
        }
    }
}
