/*
 * Holds an action open until the game event router delivers a TriggerCompletedEvent whose
 * TRIGGER_ACTION equals the event name loaded from the "event" JSON key. process registers a
 * listener and returns false. The listener unregisters itself before calling the completion
 * handler. A destroy hook on the entity's mesh animator also unregisters the listener, so it does
 * not outlive the entity's visuals.
 */
using App;
using App.Processing;
using Components;
using Core;
using ni.events;
using ni.game.logic.features;
using ni.game.logic.workqueue;
using ni.serialization;
using ni.utils.str;
using Entity = Core.Entity;

namespace ni.game.logic.actions
{
    public class WaitEventAction : ActionBase

    {
        private Str myEvent;

        protected override void saveToJson(JsonSerializer json)
        {
            base.saveToJson(json);
            json.addNotEmpty("event", myEvent);
        }

        public override void loadFromJson(JsonSerializer json)
        {
            base.loadFromJson(json);
            myEvent = json.getStr("event");
        }


        public override ActionBase createInstance()
        {
            return new WaitEventAction();
        }

        protected override bool process(FeatureBase feature, Entity entity, ActionHandler complete)
        {
            GameContext.GetLogger(LogLevel.debug)
                ?.Log("red", "Process WaitAction action, , feature:" + feature.getName(),
                    ArrayExt.emptyObjectArray);

            base.process(feature, entity, complete);
            // Declared before assignment so the lambda can capture the variable and call unlisten
            // on its own registration.
            IListenerHolder listener = null;
            listener = GameContext.eventRouter
                .registerListener((TriggerCompletedEvent action) =>
                {
                    if (action.TRIGGER_ACTION.Equals(myEvent))
                    {
                        listener.unlisten();
                        complete();
                    }
                });

            // If the animator is destroyed first, only the listener is removed; this hook does not
            // call complete.
            entity.get<MeshAnimatorComponent>(MeshAnimatorComponent.index).GetMeshAnimator().addDestroyHandler(new HookHandler(() =>
            {
                listener.unlisten();
                listener = null;
            }), null);



            // False because completion is deferred to the listener, unlike the actions that call
            // complete() and then return true.
            return false;
        }
    }
}
