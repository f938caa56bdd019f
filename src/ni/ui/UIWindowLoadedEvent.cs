/*
 * Event announcing that a window has finished loading, carrying its path and object.
 */
using ni.events;
using ni.ui;
using ni.utils.str;

namespace ni.ui
{
    public class UIWindowLoadedEvent : AbstractEvent
    {
        public readonly Str windowPath;
        public readonly UIWindowBaseObject windowObject;

        public UIWindowLoadedEvent(Str windowPath, UIWindowBaseObject windowObject)
        {
            this.windowPath = windowPath;
            this.windowObject = windowObject;
        }
    }
}
