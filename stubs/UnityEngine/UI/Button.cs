// Stand-in for Unity's UnityEngine.UI.Button (Unity can't be had here): a selectable with its click
// event, which a UI click (StandaloneInputModule) fires while the button is interactable.
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Button : Selectable, IPointerClickHandler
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

        public void OnPointerClick(PointerEventData eventData)
        {
            if (interactable) myOnClick.Invoke();
        }
    }
}
