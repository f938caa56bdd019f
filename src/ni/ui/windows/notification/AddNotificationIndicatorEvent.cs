/*
 * Fires notification-indicator events through the event router, using one reused instance per
 * overload: a profit event carrying a Str and a button event carrying a UIButtonType. Each call
 * overwrites the shared instance's property before sending. A listener that keeps the event object
 * therefore sees the value from the latest call.
 */
using ni.utils.str;
using ni.events;
using App;

namespace ni.ui.windows.notification
{
    public class AddNotificationIndicatorEvent : AbstractEvent
    {
        private static readonly AddNotificationIndicatorEvent _profitEvent = new AddNotificationIndicatorEvent();
        private static readonly AddNotificationIndicatorEvent _buttonEvent = new AddNotificationIndicatorEvent();
        public Str Profit { get; private set; }
        public UIButtonType UIButton { get; private set; }

        public static void fire(Str profit)
        {
            _profitEvent.Profit = profit;
            GameContext.eventRouter.fireEvent(_profitEvent);
        }

        public static void fire(UIButtonType button)
        {
            _buttonEvent.UIButton = button;
            GameContext.eventRouter.fireEvent(_buttonEvent);
        }
    }
}
