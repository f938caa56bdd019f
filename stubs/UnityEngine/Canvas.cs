// Stand-in for Unity's UnityEngine.Canvas (Unity can't be had here): holds its render mode and
// draws nothing. A root canvas that is not in world space has the screen's size (see RectTransform)
// and its place.
namespace UnityEngine
{
    [RequireComponent(typeof(RectTransform))]
    public sealed class Canvas : Behaviour
    {
        private RenderMode myRenderMode = RenderMode.ScreenSpaceOverlay;

        /// <summary>
        /// A root canvas set to draw over the screen is placed as Unity places it: its rect (the
        /// screen) has its lower left corner at the world's origin, so world positions below it are
        /// screen points.
        /// </summary>
        public RenderMode renderMode
        {
            get { return myRenderMode; }
            set
            {
                myRenderMode = value;
                if (value != RenderMode.WorldSpace && isRootCanvas)
                    transform.position = new Vector3(Screen.width / 2f, Screen.height / 2f, 0f);
            }
        }

        /// <summary>True when no canvas sits above this one.</summary>
        internal bool isRootCanvas
        {
            get { return transform.parent == null || transform.parent.GetComponentInParent<Canvas>() == null; }
        }
    }
}
