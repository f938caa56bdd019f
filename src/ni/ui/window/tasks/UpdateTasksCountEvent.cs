/*
 * Fires a shared event with no payload through the global router to signal that task counts
 * changed.
 */
using App;
using ni.events;

namespace ni.ui.window.tasks
{
    public class UpdateTasksCountEvent : AbstractEvent
    {
        private readonly static UpdateTasksCountEvent _event = new UpdateTasksCountEvent();

        public static void fire()
        {
            GameContext.eventRouter.fireEvent(_event);
        }
    }
}
