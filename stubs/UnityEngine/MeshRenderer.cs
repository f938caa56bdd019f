// Stand-in for Unity's UnityEngine.MeshRenderer (Unity can't be had here): the renderer of an object's MeshFilter mesh; draws nothing.
namespace UnityEngine
{
    public class MeshRenderer : Renderer
    {
    }
}
