/*
 * Event that carries a worker's name as a Str in its public worker field.
 */
using ni.events;
using ni.utils.str;

namespace WorkNodes {
    public class WorkerNameEvent : AbstractEvent {
        public Str worker;

        public WorkerNameEvent(Str worker) {
            this.worker = worker;
        }
    }
}
