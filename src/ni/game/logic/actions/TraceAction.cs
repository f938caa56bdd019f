/*
 * An action that runs only the base processing step and completes synchronously. Its JSON methods
 * add no fields beyond the base ones.
 */
using App.Processing;
using ni.game.based;
using ni.game.logic.features;
using ni.utils;
using ni.serialization;
using UnityEngine;
using Entity = Core.Entity;

namespace ni.game.logic.actions {
    public class TraceAction : ActionBase {
        public TraceAction(string message = "") {
        }

        public override ActionBase createInstance() {
            return new TraceAction();
        }

        protected override void saveToJson(JsonSerializer actionJson) {
            base.saveToJson(actionJson);
        }

        public override void loadFromJson(JsonSerializer actionJson) {
            base.loadFromJson(actionJson);
        }

        /// <summary>
        /// Returns true after invoking complete, as the other synchronous actions in these files
        /// do.
        /// </summary>
        protected override bool process(FeatureBase feature, Core.Entity entity, ActionHandler complete) {
            base.process(feature, entity, complete);
            complete.Invoke();
            return true;
        }
    }
}
