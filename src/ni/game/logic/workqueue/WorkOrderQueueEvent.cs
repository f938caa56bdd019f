/*
 * Event carrying a worker role and a count, both set by the sender.
 */
using ni.events;
using ni.utils.str;
using ni.utils.math;

namespace ni.game.logic.workqueue {
	public class WorkOrderQueueEvent : AbstractEvent {
		public Str WorkerRole;
		public int Count;
	}
}
