/*
 * Declares an event type that adds nothing to the AbstractEvent base it derives from.
 */
namespace Core {
    public class EditorEvent : ni.events.AbstractEvent {
    }
}
