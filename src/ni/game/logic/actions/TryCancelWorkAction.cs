/*
 * Asks UnitWorkQueue to cancel the entity's current work item after base processing, without
 * checking conditions, and then completes at once.
 */
using App;
using App.Processing;
using ni.events;
using ni.game.based;
using ni.game.logic.features;
using ni.game.logic.workqueue;
using ni.game.units;
using ni.utils;
using ni.serialization;
using UnityEngine;
using Entity = Core.Entity;

namespace ni.game.logic.actions {
    public class TryCancelWorkAction : ActionBase {
        public override ActionBase createInstance() {
            return new TryCancelWorkAction();
        }

        protected override bool process(FeatureBase feature, Core.Entity entity, ActionHandler complete) {
            GameContext.GetLogger(LogLevel.debug)?.Log("red", "Process TryCancelWorkAction action, , feature:" + feature.getName());
            base.process(feature, entity, complete);
            // Called on every run; the action's conditions are not consulted before cancelling.
            UnitWorkQueue.tryCancelWorkOnItem(entity);
            complete.Invoke();
            return true;
        }
    }
}
