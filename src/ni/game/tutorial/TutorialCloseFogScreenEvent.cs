/*
 * Fires one shared, preallocated close-fog-screen event instance through the game's event router.
 */
using ni.events;

namespace ni.game.tutorial
{
	public class TutorialCloseFogScreenEvent : AbstractEvent
	{
		static readonly TutorialCloseFogScreenEvent _event = new TutorialCloseFogScreenEvent();

		public static void fire()
		{
			App.GameContext.eventRouter.fireEvent(_event);
		}
	}
}
