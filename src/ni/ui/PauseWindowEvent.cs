/*
 * Event whose flag tells whether the pause window is open.
 */
using ni.events;

namespace ni.ui
{
    public class PauseWindowEvent : AbstractEvent
    {
        public bool isOpen;

        public PauseWindowEvent(bool isOpen)
        {
            this.isOpen = isOpen;
        }
    }
}
