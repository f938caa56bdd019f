/*
 * Event announcing that a window object was added to a window layer.
 */
using ni.events;
using ni.game.based;

namespace ni.ui
{
    public class WindowAddedEvent : AbstractEvent
    {
        public BaseObject myWindow;

        public WindowAddedEvent(BaseObject window)
        {
            myWindow = window;
        }
    }
}
