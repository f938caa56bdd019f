using ni.events;

namespace Core
{
    /// <summary>
    /// Posted when the entity engine removes an entity, while its components are still attached.
    /// </summary>
    public class EntityRemovedEvent : AbstractEvent
    {
        public readonly Entity myEntity;

        public EntityRemovedEvent(Entity entity)
        {
            myEntity = entity;
        }
    }
}
