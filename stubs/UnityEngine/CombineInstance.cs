// Stand-in for Unity's UnityEngine.CombineInstance (Unity can't be had here): one mesh for Mesh.CombineMeshes and where to put it.
namespace UnityEngine
{
    public struct CombineInstance
    {
        public Mesh mesh;
        public Matrix4x4 transform;
    }
}
