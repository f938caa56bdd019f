/*
 * Event that carries the entity which has just received electricity.
 */
using Core;
using ni.events;

namespace rescueteam.logic
{
    public class ElectricityAddedEvent : AbstractEvent
    {
        public readonly Entity myEntity;

        public ElectricityAddedEvent(Entity entity)
        {
            myEntity = entity;
        }
    }
}
