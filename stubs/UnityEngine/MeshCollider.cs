// Stand-in for Unity's UnityEngine.MeshCollider (Unity can't be had here): its mesh's bounds in the
// object's local space are the box that Physics' raycasts test.
namespace UnityEngine
{
    public class MeshCollider : Collider
    {
        public Mesh sharedMesh;
        public MeshColliderCookingOptions cookingOptions;

        /// <summary>
        /// As in Unity, a MeshCollider added to an object takes the mesh of the object's MeshFilter,
        /// if any. For GameObject.AddComponent to call when the component is added.
        /// </summary>
        internal void onAdded()
        {
            MeshFilter filter = GetComponent<MeshFilter>();
            if (filter != null) sharedMesh = filter.sharedMesh;
        }

        internal override bool hasShape
        {
            get { return sharedMesh != null && sharedMesh.triangleIndexCount > 0; }
        }

        internal override Bounds worldBounds()
        {
            if (sharedMesh == null) return base.worldBounds();
            Bounds local = sharedMesh.bounds;
            return toWorld(local.center, local.size);
        }
    }
}
