/*
 * Spends the feature's cost and, when that cost has any entries, fires a
 * ResourcesRemovedAtPositionEvent at the entity's position. Neither base processing nor a
 * condition check runs, and completion is immediate.
 */
using App;
using App.Processing;
using Components;
using ni.events;
using ni.game.based;
using ni.game.logic.features;
using ni.game.logic.workqueue;
using ni.game.units;
using ni.utils;
using ni.utils.calc;

namespace ni.game.logic.actions {
    public class SpendCostAction : ActionBase {

        public override ActionBase createInstance() {
            return new SpendCostAction();
        }

        protected override bool process(FeatureBase feature, Core.Entity entity, ActionHandler complete) {
            GameContext.GetLogger(LogLevel.debug)?.Log("red", "Process SpendResourcesAction, entity: " + EntityUtils.getEntityNameForLog(entity));
            // Spending happens on every run, and the event only reports it. An empty cost fires no
            // event. The entity must have an EntityTransform.
            feature.spendCost();
            EntityTransform posComp = entity.get<EntityTransform>(EntityTransform.index);
            var cost = feature.getCost();
            if (cost.Count > 0) {
                GameContext.eventRouter.fireEvent(new ResourcesRemovedAtPositionEvent(cost, posComp.GetPosition()));
            }
            complete.Invoke();
            return true;
        }
    }
}
