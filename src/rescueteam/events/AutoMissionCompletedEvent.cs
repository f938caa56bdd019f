/*
 * A parameterless event type derived from AbstractEvent; it carries no data of its own.
 */
using ni.events;
using ni.utils.str;

namespace rescueteam.events
{
	public class AutoMissionCompletedEvent : AbstractEvent
	{
		public AutoMissionCompletedEvent () : base ()
		{

		}
	}
}
