/*
 * Publishes the addition of a worker base through a single static event instance. Each Publish
 * overwrites its field before firing, so listeners should read workerBase during dispatch.
 */
using App;
using ni.events;
using ni.game.logic;

namespace Core
{
    public class WorkerBaseAddedEvent : AbstractEvent   {
        public WorkerBase workerBase;

        static readonly WorkerBaseAddedEvent _event = new WorkerBaseAddedEvent();

        public static void Publish(WorkerBase workerBase) {
            _event.workerBase = workerBase;
            GameContext.eventRouter.fireEvent(_event);
        }
    }
}
