/*
 * Dispatches a pin-removal event for one entity through a single shared event instance, whose
 * entity field is overwritten on each fire.
 */
using App;
using Core;
using ni.events;
using UnityEngine;
using Entity = Core.Entity;

namespace ni.ui.windows.notification {
    public class RemovePinEvent : AbstractEvent {
        private static readonly RemovePinEvent _event = new RemovePinEvent();

        public Entity myEntity;

        public static void fire(Entity entity) {
            _event.myEntity = entity;
            GameContext.eventRouter.fireEvent(_event);
        }
    }
}
