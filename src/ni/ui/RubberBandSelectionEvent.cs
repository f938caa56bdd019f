/*
 * Event carrying the viewport bounds that a finished rubber-band drag has selected.
 */
using ni.events;
using UnityEngine;

namespace ni.ui
{
    public class RubberBandSelectionEvent : AbstractEvent
    {
        public Bounds bounds;

        public RubberBandSelectionEvent(Bounds bounds)
        {
            this.bounds = bounds;
        }
    }
}
