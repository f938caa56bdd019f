/*
 * Fires one shared, preallocated open-fog-screen event instance through the game's event router.
 */
using ni.events;

namespace ni.game.tutorial
{
	public class TutorialOpenFogScreenEvent : AbstractEvent
	{
		static readonly TutorialOpenFogScreenEvent _event = new TutorialOpenFogScreenEvent();

		public static void fire()
		{
			App.GameContext.eventRouter.fireEvent(_event);
		}
	}
}
