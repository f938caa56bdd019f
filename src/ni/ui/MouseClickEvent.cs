/*
 * Event recording a mouse click; its flag is true for the left button.
 */
using ni.events;

namespace ni.ui
{
    public class MouseClickEvent : AbstractEvent
    {
        public readonly bool isLeftButtonClick;

        public MouseClickEvent(bool isLeftBtnClick)
        {
            isLeftButtonClick = isLeftBtnClick;
        }
    }
}
