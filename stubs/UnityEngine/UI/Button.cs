// Stand-in for Unity's UnityEngine.UI.Button (Unity can't be had here): a selectable with its click
// event. Nothing here sends UI clicks, so onClick fires only when invoked.
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public class Button : Selectable
    {
        public class ButtonClickedEvent : UnityEvent
        {
        }

        private ButtonClickedEvent myOnClick = new ButtonClickedEvent();

        public ButtonClickedEvent onClick
        {
            get { return myOnClick; }
            set { myOnClick = value; }
        }
    }
}
