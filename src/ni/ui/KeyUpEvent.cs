/*
 * Event carrying the Unity KeyCode of a key that was released.
 */
using ni.events;
using UnityEngine;

namespace ni.ui
{
    public class KeyUpEvent : AbstractEvent
    {
        public KeyCode myKeyCode;

        public KeyUpEvent(KeyCode keyCode)
        {
            myKeyCode = keyCode;
        }
    }
}
