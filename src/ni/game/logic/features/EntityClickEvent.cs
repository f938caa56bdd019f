/*
 * Immutable AbstractEvent payload that carries a single entity and nothing else.
 */
using Core;
using ni.events;

namespace ni.game.logic.features
{
    public class EntityClickEvent : AbstractEvent
    {
        public readonly Entity myEntity;

        public EntityClickEvent(Entity entity)
        {
            myEntity = entity;
        }
    }
}
