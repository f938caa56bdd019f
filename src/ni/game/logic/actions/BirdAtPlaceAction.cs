/*
 * When its conditions hold, deactivates the entity's base object and clears the path its path
 * follower was walking.
 */
using Components;
using ni.game.logic.features;
using ni.utils;
using App;
using App.Processing;
using Core;
using Entity = Core.Entity;

namespace ni.game.logic.actions {
    public class BirdAtPlaceAction : ActionBase {

        public override ActionBase createInstance() {
            return new BirdAtPlaceAction();
        }

        protected override bool process(FeatureBase feature, Entity entity, ActionHandler complete)
        {
            GameContext.GetLogger(LogLevel.debug)?.Log("red", "Process BirdAtPlaceAction action, , feature:"+feature.getName());
            base.process(feature, entity, complete);
            

            if (checkAllConditions(entity)) {
                // The object is deactivated first and the path cleared second. Both steps run
                // together or not at all, depending only on checkAllConditions.
                entity.get<EntityTransform>(EntityTransform.index).GetBaseObject().setActive(false);
                entity.get<PathFollowerComponent>(PathFollowerComponent.index).ClearPath();
            }
            complete();
            return true;
        }
    }
}
