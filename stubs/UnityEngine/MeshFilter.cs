// Stand-in for Unity's UnityEngine.MeshFilter (Unity can't be had here): holds the object's mesh.
namespace UnityEngine
{
    public class MeshFilter : Component
    {
        public Mesh sharedMesh;

        /// <summary>
        /// The same mesh as sharedMesh (nothing is drawn here, so no copy is made for this filter);
        /// as in Unity, a filter without a mesh is given a new, empty one.
        /// </summary>
        public Mesh mesh
        {
            get
            {
                if (sharedMesh == null) sharedMesh = new Mesh();
                return sharedMesh;
            }
            set { sharedMesh = value; }
        }
    }
}
