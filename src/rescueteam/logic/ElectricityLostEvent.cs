/*
 * Event that carries the entity which has just lost electricity.
 */
using Core;
using ni.events;

namespace rescueteam.logic
{
    public class ElectricityLostEvent : AbstractEvent
    {
        public readonly Entity myEntity;

        public ElectricityLostEvent(Entity entity)
        {
            myEntity = entity;
        }
    }
}
