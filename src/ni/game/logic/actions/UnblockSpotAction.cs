/*
 * Unblocks the spots held by the entity's GameObjectDescriptorComponent. When the conditions pass
 * and busy spots exist, the unblock runs from the path finder's async queue. Its callback marks
 * the descriptor as unblocked and invokes complete, so process returns false. An invalid entity,
 * failed conditions or no busy spots all complete at once and return true.
 */
using App;
using App.Processing;
using Components;
using ni.events;
using ni.game.based;
using ni.game.logic.features;
using ni.game.logic.workqueue;
using ni.game.spots;
using ni.game.units;
using ni.utils;
using ni.serialization;
using UnityEngine;
using Entity = Core.Entity;

namespace ni.game.logic.actions {
    public class UnblockSpotAction : ActionBase {

        public override ActionBase createInstance() {
            return new UnblockSpotAction();
        }

        protected override bool process(FeatureBase feature, Core.Entity entity, ActionHandler complete) {
            GameContext.GetLogger(LogLevel.debug)?.Log("red", "Process UnblockSpotAction, entity: " + EntityUtils.getEntityNameForLog(entity) + ", feature:" + feature.getName().String);
            base.process(feature, entity, complete);

            if (!EntityUtils.isEntityValid(entity)) {
                GameContext.GetLogger(LogLevel.debug)?.Log("red", "UnblockSpotAction error : entity is null or dead or marked as destroyed, entity : " + EntityUtils.getEntityNameForLog(entity));
                complete.Invoke();
                return true;
            }

            if (checkAllConditions(entity)) {
                // A valid entity that passes the conditions must carry this descriptor component.
                var gdc = entity.get<GameObjectDescriptorComponent>(GameObjectDescriptorComponent.index);
                if (gdc.HasBusySpots()) {
                    // In this branch, complete is called only inside the UnblockSpots callback,
                    // after SetIsUnblocked(true).
                    GameContext.pathFinder.queueAsyncJob(() => {
                        gdc.UnblockSpots(() => {
                            gdc.SetIsUnblocked(true);
                            complete.Invoke();
                        });
                    });
                    return false;
                }
            }

            complete.Invoke();
            return true;
        }
    }
}
