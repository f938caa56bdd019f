/*
 * Event carrying just a worker role, set once in its constructor.
 */
using ni.utils.str;
using ni.events;

namespace ni.game.logic.workqueue {
	public class WorkerParkedEvent : AbstractEvent {
		public Str myWorkerRole;
		public WorkerParkedEvent (Str workerRole) {
			this.myWorkerRole = workerRole;
		}
	}
}
