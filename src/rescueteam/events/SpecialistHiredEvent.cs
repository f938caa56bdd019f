/*
 * An event type derived from AbstractEvent that stores the specialist role passed to its
 * constructor in mySpecialistRole.
 */
using ni.events;
using ni.utils.str;

namespace rescueteam.events
{
	public class SpecialistHiredEvent : AbstractEvent
	{
		public Str mySpecialistRole;

		public SpecialistHiredEvent (Str specialistRole) : base ()
		{
			mySpecialistRole = specialistRole;
		}
	}
}
