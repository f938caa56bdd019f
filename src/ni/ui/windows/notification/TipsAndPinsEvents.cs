/*
 * Defines two events that each reuse one static instance. The unhighlight event carries the entity
 * map whose highlights should be removed, replaced on every fire. The pins-position event carries
 * no data.
 */
#region

using UnityEngine;
using App;
using Core;
using Events;
using ni.events;
using ni.utils.str;
using Entity = Core.Entity;

#endregion

namespace ni.ui.windows.notification {
    public class UnHighlightEntitiesForTipsEvent : AbstractEvent {
        private static readonly UnHighlightEntitiesForTipsEvent _event = new UnHighlightEntitiesForTipsEvent();

        public IIndexedMap<Str, Entity> Entities;

        public static void fire(IIndexedMap<Str, Entity> entities) {
            _event.Entities = entities;
            GameContext.eventRouter.fireEvent(_event);
        }
    }

    public class UpdatePinsPositionEvent : AbstractEvent {
        private static readonly UpdatePinsPositionEvent _event = new UpdatePinsPositionEvent();
    
        public static void fire() {
            GameContext.eventRouter.fireEvent(_event);
        }
    }
}
