/*
 * Fires a single reused event carrying an entity and an index. Each call overwrites both fields
 * before sending, so the object holds only the latest values.
 */
using App;
using Core;
using Entity = Core.Entity;

namespace ni.ui.windows.notification
{
    public class AddPinEvent : ni.events.AbstractEvent
    {
        private static readonly AddPinEvent _event = new AddPinEvent();
        public Entity myEntity;
        public int myIndex;
        
        public static void fire(Entity entity, int index)
        {
            _event.myEntity = entity;
            _event.myIndex = index;
            GameContext.eventRouter.fireEvent(_event);
        }
    }
}
