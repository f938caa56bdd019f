// Stand-in for Unity's UnityEngine.Canvas (Unity can't be had here): holds its render mode and
// draws nothing. A root canvas that is not in world space has the screen's size (see RectTransform).
namespace UnityEngine
{
    [RequireComponent(typeof(RectTransform))]
    public sealed class Canvas : Behaviour
    {
        public RenderMode renderMode { get; set; } = RenderMode.ScreenSpaceOverlay;

        /// <summary>True when no canvas sits above this one.</summary>
        internal bool isRootCanvas
        {
            get { return transform.parent == null || transform.parent.GetComponentInParent<Canvas>() == null; }
        }
    }
}
