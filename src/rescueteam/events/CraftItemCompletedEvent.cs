/*
 * An event type derived from AbstractEvent that keeps the item name passed to its constructor in
 * myItemName.
 */
using ni.events;
using ni.utils.str;

namespace rescueteam.events
{
	public class CraftItemCompletedEvent : AbstractEvent
	{
		public Str myItemName;
		
		public CraftItemCompletedEvent (Str itemName) : base ()
		{
			myItemName = itemName;
		}
	}
}
