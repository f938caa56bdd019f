// Stand-in for Unity's UnityEngine.UI.Toggle (Unity can't be had here): holds its on state and the
// graphic that shows it.
namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public class Toggle : Selectable
    {
        public Graphic graphic;

        public bool isOn { get; set; }
    }
}
