// Stand-in for Unity's UnityEngine.CanvasRenderer (Unity can't be had here): the part that would
// draw a UI element on its canvas; here it draws nothing.
namespace UnityEngine
{
    public sealed class CanvasRenderer : Component
    {
    }
}
