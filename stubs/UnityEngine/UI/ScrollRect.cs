// Stand-in for Unity's UnityEngine.UI.ScrollRect (Unity can't be had here): holds its content,
// viewport, scrollbar and settings; nothing scrolls here.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public class ScrollRect : UIBehaviour
    {
        public enum MovementType
        {
            Unrestricted,
            Elastic,
            Clamped
        }

        public enum ScrollbarVisibility
        {
            Permanent,
            AutoHide,
            AutoHideAndExpandViewport
        }

        public RectTransform content { get; set; }

        public RectTransform viewport { get; set; }

        public bool horizontal { get; set; } = true;

        public MovementType movementType { get; set; } = MovementType.Elastic;

        public float scrollSensitivity { get; set; } = 1f;

        /// <summary>
        /// Setting the bar here only stores it, unlike Unity, whose setter also hooks the bar's
        /// value changes to the content's scroll position.
        /// </summary>
        public Scrollbar verticalScrollbar { get; set; }

        public ScrollbarVisibility verticalScrollbarVisibility { get; set; }

        public float verticalScrollbarSpacing { get; set; }
    }
}
