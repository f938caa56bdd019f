// Stand-in for Unity's UnityEngine.UI.Graphic (Unity can't be had here): a UI element's colour and
// rectangle; it draws nothing.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public abstract class Graphic : UIBehaviour
    {
        private Color myColor = Color.white;

        public virtual Color color
        {
            get { return myColor; }
            set { myColor = value; }
        }

        public RectTransform rectTransform
        {
            get { return transform as RectTransform; }
        }
    }
}
