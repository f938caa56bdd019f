// Stand-in for Unity's UnityEngine.UI.Dropdown (Unity can't be had here): holds its caption, item
// text and template; no list opens here.
namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public class Dropdown : Selectable
    {
        public Text captionText { get; set; }

        public Text itemText { get; set; }

        public RectTransform template { get; set; }
    }
}
