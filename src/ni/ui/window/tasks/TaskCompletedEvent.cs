/*
 * Broadcasts a task completion through the global event router, carrying the completed task and
 * the current quest completion counts.
 */
using App;
using ni.events;

namespace ni.ui.window.tasks
{
    public class TaskCompletedEvent : AbstractEvent
    {
        /// <summary>
        /// One shared instance is refilled by each fire call, so its values are only meaningful
        /// during that dispatch.
        /// </summary>
        private readonly static TaskCompletedEvent _event = new TaskCompletedEvent();

        private int myCompletedQuestTasksCount;

        public int MyCompletedQuestTasksCount => myCompletedQuestTasksCount;

        private int myTotalQuestTasksCount;

        public int TotalQuestTasksCount => myTotalQuestTasksCount;
        private Task myTask;

        public Task Task => myTask;
        
        public static void fire(int completedQuestTasksCount, int totalQuestTasksCount, Task comletedTask)
        {
            _event.myCompletedQuestTasksCount = completedQuestTasksCount;
            _event.myTotalQuestTasksCount = totalQuestTasksCount;
            _event.myTask = comletedTask;
            GameContext.eventRouter.fireEvent(_event);
        }
    }
}
