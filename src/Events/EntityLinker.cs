/*
 * An event type that adds no data to AbstractEvent.
 */
using ni.events;

namespace Events {
  public class EntityLinker : AbstractEvent {
  }
}
