/*
 * Carries a finished trigger's action and optional parameter to event listeners; both fields are
 * public and stay writable after construction.
 */
using ni.events;
using ni.utils.str;

namespace ni.game.logic
{
    public class TriggerCompletedEvent : AbstractEvent
    {
        public Str TRIGGER_ACTION;

		public object myParameter;

        public TriggerCompletedEvent(Str triggerAction, object parameter = null)
        {
            TRIGGER_ACTION = triggerAction;

			this.myParameter = parameter;
        }
    }
}
