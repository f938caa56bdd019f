/*
 * Relays Unity pointer clicks on this object to every delegate added through addClickDelegate;
 * with none registered, a click does nothing.
 */
using UnityEngine.EventSystems;
using UnityEngine;
using App.Processing;


namespace ni.ui
{
    public class ClickAction : MonoBehaviour, IPointerClickHandler
    {
        public void OnPointerClick(PointerEventData eventData)
        {
            if (OnClick != null) 
                OnClick();
        }

        public void addClickDelegate(ActionHandler clickDelegate)
        {
            OnClick += clickDelegate;
        }

        public void removeClickDelegate(ActionHandler clickDelegate)
        {
            OnClick -= clickDelegate;
        }

        private ActionHandler OnClick;
    }
}
