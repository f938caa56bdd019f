/*
 * Event carrying the Core.Entity building whose produced item was removed, set once at
 * construction.
 */
using ni.events;
using UnityEngine;

namespace ni.game.gameresources.events
{
    public class ProducedItemRemovedEvent : AbstractEvent
    {
        public readonly global::Core.Entity myBuilding;
        
        public ProducedItemRemovedEvent(global::Core.Entity building)
        {
            myBuilding = building;
        }
    }
}
