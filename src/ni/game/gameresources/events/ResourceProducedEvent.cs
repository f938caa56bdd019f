/*
 * Event reporting an amount of a named resource and, optionally, the object that produced it; the
 * producer stays null when omitted and only the amount is readonly.
 */
using ni.events;
using ni.game.based;
using ni.utils.math;
using ni.utils.str;
using UnityEngine;

namespace ni.game.gameresources.events
{
    public class ResourceProducedEvent : AbstractEvent
    {
        public Str RESOURCE_NAME;
        public BaseObject RESOURCE_PRODUCER;
        public readonly float AMOUNT;

        public ResourceProducedEvent(Str resourceName, float amount, BaseObject producer = null)
        {
            RESOURCE_NAME = resourceName;
            RESOURCE_PRODUCER = producer;
            AMOUNT = amount;
        }
    }
}
