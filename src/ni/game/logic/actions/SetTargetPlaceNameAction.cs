/*
 * Defines an action whose process runs only the base step and then invokes complete. Its JSON save
 * and load add no fields beyond the base ones.
 */
using App.Processing;
using ni.events;
using ni.game.based;
using ni.game.logic.features;
using ni.game.logic.workqueue;
using ni.game.units;
using ni.utils;
using ni.utils.str;
using ni.serialization;
using UnityEngine;
using Entity = Core.Entity;

namespace ni.game.logic.actions {
    public class SetTargetPlaceNameAction : ActionBase {
        public override ActionBase createInstance() {
            return new SetTargetPlaceNameAction();
        }

        protected override void saveToJson(JsonSerializer actionJson) {
            base.saveToJson(actionJson);
        }

        public override void loadFromJson(JsonSerializer actionJson) {
            base.loadFromJson(actionJson);
        }

        /// <summary>
        /// Returns true after invoking complete, so the action finishes synchronously.
        /// </summary>
        protected override bool process(FeatureBase feature, Core.Entity entity, ActionHandler complete) {
            base.process(feature, entity, complete);

            complete.Invoke();
            return true;
        }
    }
}
