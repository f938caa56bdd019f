/*
 * Runs the nested actions only when the feature reports that it can do actions and spend. On
 * success, it fires ResourcesRemovedAtPositionEvent for a non-empty cost, hands complete to the
 * nested actions and returns false. Otherwise it invokes complete itself and returns true. Neither
 * base processing nor conditions run here.
 */
using App;
using App.Processing;
using Collections;
using Components;
using ni.animation.mesh;
using ni.events;
using ni.game.based;
using ni.game.logic.features;
using ni.game.logic.workqueue;
using ni.game.spots;
using ni.game.units;
using ni.utils;
using ni.utils.calc;
using ni.serialization;
using UnityEngine;

namespace ni.game.logic.actions {
    public class TrySpendAndDoAction : ActionBase {
        private readonly ItemList<ActionBase> myActions = new ItemList<ActionBase>(8);

        protected override void saveToJson(JsonSerializer json) {
            base.saveToJson(json);
            saveActionsToJson(json, "actions", myActions);
        }

        public override void loadFromJson(JsonSerializer json) {
            base.loadFromJson(json);
            loadActionsFromJson(json, "actions", myActions);
        }

        public override ActionBase createInstance() {
            return new TrySpendAndDoAction();
        }

        protected override bool process(FeatureBase feature, Core.Entity entity, ActionHandler complete) {
            GameContext.GetLogger(LogLevel.debug)?.Log("red", "Process DoActionsAndSpendAction, entity: " + EntityUtils.getEntityNameForLog(entity));

            // No spend call is made in this class; the event below is fired only after this check
            // passes.
            var can_do_action_and_spend = feature.canDoActionsAndSpend();
            if (can_do_action_and_spend) {
                EntityTransform posComp = entity.get<EntityTransform>(EntityTransform.index);
                var cost = feature.getCost();
                if (cost.Count > 0) {
                    GameContext.eventRouter.fireEvent(new ResourcesRemovedAtPositionEvent(cost, posComp.GetPosition()));
                }
                processAllActions(feature, myActions, entity, complete);
                // Returns false because complete is left to the nested actions, as in
                // UnblockSpotAction's async branch.
                return false;
            }

            complete.Invoke();
            return true;
        }
    }
}
