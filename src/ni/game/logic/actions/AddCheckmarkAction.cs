/*
 * Adds a checkmark to its entity through EntityUtils when the entity is valid and its conditions
 * hold.
 */
using ni.game.logic.features;
using ni.utils;
using App;
using App.Processing;
using Core;
using Entity = Core.Entity;

namespace ni.game.logic.actions {
    public class AddCheckmarkAction : ActionBase {
        public override ActionBase createInstance() {
            return new AddCheckmarkAction();
        }

        protected override bool process(FeatureBase feature, Entity entity, ActionHandler complete)
        {
            GameContext.GetLogger(LogLevel.debug)?.Log("red", "Process AddCheckmarkAction, entity: " +
                                        EntityUtils.getEntityNameForLog(entity) + "\", feature:"+feature.getName());
            base.process(feature, entity, complete);
            // An invalid entity ends the action early, but complete is still called so the
            // caller's chain is not left waiting.
            if (!EntityUtils.isEntityValid(entity))
            {
                GameContext.GetLogger(LogLevel.debug)?.Log("red", "AddCheckmarkAction error : entity is null or dead or marked as destroyed, entity : " + EntityUtils.getEntityNameForLog(entity));
                complete();
                return true;
            }

            // Conditions are evaluated only after the validity test has passed, so
            // checkAllConditions is never given an invalid entity.
            if (checkAllConditions(entity)) {
                EntityUtils.addCheckmark(entity);
            }
            complete();
            return true;
        }
    }
}
