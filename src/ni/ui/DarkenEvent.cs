/*
 * Event whose single flag tells listeners whether darkening is on or off.
 */
using ni.events;

namespace ni.ui
{
    public class DarkenEvent : AbstractEvent
    {
        public readonly bool isDarken;

        public DarkenEvent(bool isDarken)
        {
            this.isDarken = isDarken;
        }
    }
}
