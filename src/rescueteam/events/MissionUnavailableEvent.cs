/*
 * A parameterless event type derived from AbstractEvent, with no fields of its own.
 */
using ni.events;
using ni.utils.str;

namespace rescueteam.events
{
	public class MissionUnavailableEvent : AbstractEvent
	{
		public MissionUnavailableEvent () : base ()
		{

		}
	}
}
