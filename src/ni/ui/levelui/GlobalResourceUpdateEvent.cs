/*
 * Event naming which SpecialResource changed. The string constructor parses an enum name and
 * leaves the default value if parsing fails.
 */
using ni.events;
using ni.game.based;

namespace ni.ui.levelui
{
	public class GlobalResourceUpdateEvent : AbstractEvent
	{
		public readonly SpecialResource ResName;

		public GlobalResourceUpdateEvent(SpecialResource resName)
		{
			ResName = resName;
		}

		public GlobalResourceUpdateEvent(string resName)
		{
			System.Enum.TryParse(resName, out ResName);
		}
	}
}
