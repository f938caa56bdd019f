/*
 * Fires a notification naming the clicked object; a single static instance is reused, so each fire
 * overwrites BaseObject before dispatch.
 */
using App;
using ni.events;
using ni.game.based;

namespace ni.ui.controls
{
    public class ButtonClickedEvent : AbstractEvent
    {
        private static readonly ButtonClickedEvent _event = new ButtonClickedEvent();
        public BaseObject BaseObject;

        public static void fire(BaseObject baseObject)
        {
            _event.BaseObject = baseObject;
            GameContext.eventRouter.fireEvent(_event);
        }
    }
}
