/*
 * Event carrying the Core.Entity building whose item production should restart, fixed at
 * construction.
 */
using ni.events;
using UnityEngine;

namespace ni.game.gameresources.events
{
    public class RestartItemProductionEvent : AbstractEvent
    {
        public readonly global::Core.Entity myBuilding;
        
        public RestartItemProductionEvent(global::Core.Entity building)
        {
            myBuilding = building;
        }
    }
}
