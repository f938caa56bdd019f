/*
 * Event carrying the Unity KeyCode of a key that was pressed down.
 */
using ni.events;
using UnityEngine;

namespace ni.ui
{
    public class KeyDownEvent : AbstractEvent
    {
        public readonly KeyCode myKeyCode;

        public KeyDownEvent(KeyCode keyCode)
        {
            myKeyCode = keyCode;
        }
    }
}
