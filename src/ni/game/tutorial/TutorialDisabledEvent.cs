/*
 * Fires one shared, preallocated tutorial-disabled event instance through the game's event router.
 */
using ni.events;

namespace ni.game.tutorial
{
	public class TutorialDisabledEvent : AbstractEvent
	{
		private static readonly TutorialDisabledEvent _event = new TutorialDisabledEvent();

		public static void fire()
		{
			App.GameContext.eventRouter.fireEvent(_event);
		}
	}
}
