/*
 * An event type whose only data is a public Entity field.
 */
namespace ni.game.based {
    using ni.events;
    using Core;
    public class EntityLoadedEvent : AbstractEvent {
        public Entity entity;
    }
}
