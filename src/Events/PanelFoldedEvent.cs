/*
 * Carries a panel name; FoldedComponentPanel fires it when unfold is pressed.
 */
using ni.events;

namespace Events
{
	public class PanelFoldedEvent : AbstractEvent
	{
		public string name;

		public PanelFoldedEvent(string index)
		{
			name = index;
		}
	}
}
