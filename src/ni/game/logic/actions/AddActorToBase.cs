/*
 * When its conditions hold, adds one worker of a configured role to the base and fires a
 * count-changed event. The exception is when no worker of that role exists yet and a first-spawn
 * variable is configured; then it only increments that logic variable. It calls complete and
 * returns true in every case.
 */
using ni.game.logic.features;
using App;
using App.Processing;
using Components;
using Core;
using ni.game.logic.workqueue;
using ni.utils.str;
using Entity = Core.Entity;

namespace ni.game.logic.actions {
    public class AddActorToBase : ActionBase {

        private Str myActorRole;
        private Str myFirstSpawnVar;

        public override ActionBase createInstance() {
            return new AddActorToBase();
        }

        protected override void saveToJson(ni.serialization.JsonSerializer json)
        {
            base.saveToJson(json);
            json.addNotEmpty("actorRole", myActorRole);
            json.addNotEmpty("firstSpawnVar", myFirstSpawnVar);
        }

        public override void loadFromJson(serialization.JsonSerializer json) {
            base.loadFromJson(json);
            myActorRole = json.getStr("actorRole");
            myFirstSpawnVar = json.getStr("firstSpawnVar");
        }

        protected override bool process(FeatureBase feature, Entity entity, ActionHandler complete)
        {
            base.process(feature, entity, complete);

            if (checkAllConditions(entity))
            {
                // The cast to object makes this a reference comparison with the shared Str.Empty
                // instance. Example: with zero workers of the role and a first-spawn variable set,
                // the variable goes up by 1 and no worker is registered. With one existing worker,
                // the else branch registers another.
                if (UnitWorkComponent.CountAllWorkers(myActorRole) == 0 && (object)myFirstSpawnVar != (object)Str.Empty)
                {
                    GameContext.logicManager.getVariable(myFirstSpawnVar).inc(1);
                }
                else
                {
                    UnitWorkQueue.registerWorkersAmount(myActorRole, 1);
                    
                    // The count is read after registerWorkersAmount has run.
                    GameContext.eventRouter.fireEvent(
                        new WorkersAmountAtBaseChangedEvent(myActorRole, UnitWorkComponent.CountWorkersAtBase(myActorRole)));
                }
            }
            
            complete();
            return true;
        }
    }
}
