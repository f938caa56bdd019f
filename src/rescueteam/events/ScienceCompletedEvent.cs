/*
 * An event type derived from AbstractEvent that stores the science name passed to its constructor
 * in myScienceName.
 */
using ni.events;
using ni.utils.str;

namespace rescueteam.events
{
	public class ScienceCompletedEvent : AbstractEvent
	{
		public Str myScienceName;
		
		public ScienceCompletedEvent (Str scienceName) : base ()
		{
			myScienceName = scienceName;
		}
	}
}
