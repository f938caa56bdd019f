/*
 * Removes all worker bases from the entity's WorkerBaseComponent when the action's conditions
 * pass, and logs at debug level when that component is absent. A removeIndicator flag is written
 * to and read from JSON with the action's other settings. complete is invoked synchronously
 * whether or not anything was removed.
 */
using App;
using App.Processing;
using Components;
using ni.game.logic.features;
using ni.serialization;
using Entity = Core.Entity;

namespace ni.game.logic.actions {
    public class RemoveWorkerBaseAction : ActionBase {
        private bool removeIndicator;

        public override ActionBase createInstance() {
            return new RemoveWorkerBaseAction();
        }

        protected override void saveToJson(JsonSerializer actionJson) {
            base.saveToJson(actionJson);
            actionJson.add("removeIndicator", removeIndicator);
        }

        public override void loadFromJson(JsonSerializer actionJson) {
            base.loadFromJson(actionJson);
            // An absent key loads as true, so action data without the flag behaves as if it were
            // set.
            removeIndicator = actionJson.getBool("removeIndicator", true);
        }


        protected override bool process(FeatureBase feature, Core.Entity entity, ActionHandler complete) {
            base.process(feature, entity, complete);
            if (checkAllConditions(entity)) {
                var workerBase = entity.get<WorkerBaseComponent>(WorkerBaseComponent.index);
                if (workerBase != null) {
                    workerBase.RemoveAllBases();
                }
                else {
                    GameContext.GetLogger(LogLevel.debug)?.Log("red", "RemoveWorkerBaseAction error : workerBase == null" + ni.utils.EntityUtils.getEntityNameForLog(entity));
                }
            }
            // Reached on every path, including failed conditions and a missing component, so the
            // caller is always signaled before the method returns true.
            complete.Invoke();
            return true;
        }
    }
}
