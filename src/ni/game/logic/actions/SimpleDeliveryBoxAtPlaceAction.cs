/*
 * When the conditions pass, settles a delivered box at its building. The building is read from the
 * box's blackboard. On the building's blackboard, the bird role entry is removed and the box role
 * flag is set. The box takes the building's layer, its spots get the minimal cost, and it is bound
 * through the descriptor manager with a null argument.
 */
using App;
using App.Processing;
using Components;
using Spots;
using ni.game.based;
using ni.game.logic.features;
using ni.game.spots;
using ni.game.units;
using ni.utils;
using UnityEngine;
using Entity = Core.Entity;

namespace ni.game.logic.actions {
    public class SimpleDeliveryBoxAtPlaceAction : ActionBase {
        public override ActionBase createInstance() {
            return new SimpleDeliveryBoxAtPlaceAction();
        }

        protected override bool process(FeatureBase feature, Core.Entity entity, ActionHandler complete) {
            GameContext.GetLogger(LogLevel.debug)?.Log("red", "Process BirdAtPlaceAction action, , feature:" + feature.getName().String);
            base.process(feature, entity, complete);

            if (checkAllConditions(entity)) {
                Core.Entity craftEntity = entity.get<BlackboardComponent>(BlackboardComponent.index).GetEntity(SystemStrings.str_building);
                if (craftEntity == null) {
                    // A box with no building is reported, and the action completes early without
                    // making any of the changes below.
                    Debug.LogError("Box must have its building");
                    complete.Invoke();
                    return true;
                }
                BlackboardComponent bbc = craftEntity.get<BlackboardComponent>(BlackboardComponent.index);
                bbc.RemoveValue(SimpleAirDeliveryFeature.str_birdRole);

                EntityTransform boxTransform = entity.get<EntityTransform>(EntityTransform.index);
                EntityTransform craftTransform = craftEntity.get<EntityTransform>(EntityTransform.index);

                // The box takes the building's layer before the cost of its spots changes.
                boxTransform.SetLayer(craftTransform.GetLayer());

                SpotManager.setSpotsCost(entity, SpotManager.MINIMAL_COST);

                boxTransform.SetLayer(craftTransform.GetLayer());

                GameContext.gameObjectDescriptorManager.bindEntity(entity, null);

                // Set last, so on the building's blackboard a box flag replaces the removed bird
                // entry.
                bbc.SetBool(SimpleAirDeliveryFeature.str_boxRole, true);
            }
            complete.Invoke();
            return true;
        }
    }
}
