/*
 * Runs the feature's actions when a matching game event arrives. bind registers a listener with
 * the event router and parks the returned handle on the entity's descriptor under an id built from
 * the feature's name and id. unbind removes the listener by that same id. JSON picks which event
 * type to wait for, the trigger name to match, and whether a trigger listener stops after its
 * first match.
 */
using App;
using Components;
using Core;
using ni.serialization;
using ni.utils.str;
using Entity = Core.Entity;

namespace ni.game.logic.features
{
    public class OnTriggerEventFeature : FeatureBase
    {
        private enum ListenerType
        {
            TriggerCompleted = 0,
            WorkerBaseReadyForRemove = 1,
        }
        
        private Str myTriggerEvent;
        private Str myDataId;
        private bool myUnlistenAfterTrigger;
        private ListenerType myListener;

        public OnTriggerEventFeature(Str bindingKey, int index, FeatureBindKeyChain chain) : base(bindingKey, index, chain)
        {
        }

        public override void loadFromJson(JsonSerializer json)
        {
            base.loadFromJson(json);
            myTriggerEvent = json.getStr("event");
            // Defaults to one-shot when the field is absent.
            myUnlistenAfterTrigger = json.getBool("unlistenAfterTrigger", true);
            // Built once at load, so bind, unbind and the listeners all use the same descriptor
            // key.
            myDataId = Str.create(getName().String + getId().ToString());
            myListener = json.getEnum("listener", ListenerType.TriggerCompleted);
        }

        public override void bind(Entity entity)
        {
            base.bind(entity);
            initializeListener(entity);
        }

        public override void unbind(Entity entity)
        {
            base.unbind(entity);
            entity.get<GameObjectDescriptorComponent>(GameObjectDescriptorComponent.index).RemoveListener(myDataId);
        }
        
        private void initializeListener(Entity entity)
        {
            GameObjectDescriptorComponent godc = entity.get<GameObjectDescriptorComponent>(GameObjectDescriptorComponent.index);
            switch (myListener)
            {
                case ListenerType.TriggerCompleted:
                    godc.AddListener(myDataId, GameContext.eventRouter.registerListener<TriggerCompletedEvent>(delegate(TriggerCompletedEvent action)
                    {
                        // Trigger names are compared by Str reference, so the event must carry the
                        // same Str instance that was loaded.
                        if (ReferenceEquals(action.TRIGGER_ACTION, myTriggerEvent))
                        {
                            if (myUnlistenAfterTrigger)
                            {
                                // The listener is removed before doActions runs, so it is already
                                // gone while the actions execute.
                                godc.RemoveListener(myDataId);
                            }

                            doActions(entity);
                        }
                    }));
                    break;
                case ListenerType.WorkerBaseReadyForRemove:
                    godc.AddListener(myDataId, GameContext.eventRouter.registerListener<WorkerBaseReadyForRemove>(delegate(WorkerBaseReadyForRemove action)
                    {
                        // This listener is always one-shot for its own entity;
                        // unlistenAfterTrigger is not consulted here.
                        if (entity.Equals(action.Entity))
                        {
                            godc.RemoveListener(myDataId);
                            doActions(entity);
                        }
                    }));
                    break;
                default:
                    GameContext.GetLogger(LogLevel.debug)?.Log("OnTriggerEventFeature, listener=" + myListener + ", not implemented");
                    break;
            }
        }
    }
}
