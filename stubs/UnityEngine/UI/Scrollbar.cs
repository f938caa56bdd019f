// Stand-in for Unity's UnityEngine.UI.Scrollbar (Unity can't be had here): a scroll view's bar;
// nothing scrolls here.
namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public class Scrollbar : Selectable
    {
    }
}
