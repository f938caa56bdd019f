/*
 * Fires one shared, preallocated tutorial-enabled event instance through the game's event router.
 */
using ni.events;

namespace ni.game.tutorial
{
	public class TutorialEnabledEvent : AbstractEvent
	{
		private static readonly TutorialEnabledEvent _event = new TutorialEnabledEvent();

		public static void fire()
		{
			App.GameContext.eventRouter.fireEvent(_event);
		}
	}
}
