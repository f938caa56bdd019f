/*
 * Event carrying a resource name and the amount it was set to; both fields stay writable after
 * construction.
 */
using ni.events;
using ni.utils.math;
using ni.utils.str;
using UnityEngine;

namespace ni.game.gameresources.events
{
    public class ResourceSetEvent : AbstractEvent
    {
        public Str RESOURCE_NAME = Str.Empty;
        public float AMOUNT;

        public ResourceSetEvent(Str resourceName, float amount)
        {
            RESOURCE_NAME = resourceName;
            AMOUNT = amount;
        }
    }
}
