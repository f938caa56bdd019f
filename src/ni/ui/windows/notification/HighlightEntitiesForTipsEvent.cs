/*
 * Fires a single reused event carrying a name-to-entity map and an arrow flag. The map reference
 * is stored as given, and each call overwrites both fields before firing.
 */
using ni.utils.str;
using ni.events;
using App;
using Core;
using Events;
using Entity = Core.Entity;

namespace ni.ui.windows.notification
{
    public class HighlightEntitiesForTipsEvent : AbstractEvent
    {
        private static readonly HighlightEntitiesForTipsEvent _event = new HighlightEntitiesForTipsEvent();
        public IIndexedMap<Str, Entity> Entities;
        public bool AddArrow;

        public static void fire(IIndexedMap<Str, Entity> entities, bool addArrow)
        {
            _event.Entities = entities;
            _event.AddArrow = addArrow;
            GameContext.eventRouter.fireEvent(_event);
        }
    }
}
