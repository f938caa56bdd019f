// Stand-in for Unity's UnityEngine.RenderMode (Unity can't be had here): how a canvas is drawn.
namespace UnityEngine
{
    public enum RenderMode
    {
        ScreenSpaceOverlay = 0,
        ScreenSpaceCamera = 1,
        WorldSpace = 2
    }
}
