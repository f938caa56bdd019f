using ni.events;

namespace Core
{
    /// <summary>
    /// Posted when the entity engine removes an entity, while its components are still attached.
    /// </summary>
    public class EntityEvent2 : AbstractEvent
    {
        public readonly Entity myEntity;

        public EntityEvent2(Entity entity)
        {
            myEntity = entity;
        }
    }
}
