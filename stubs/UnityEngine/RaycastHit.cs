// Stand-in for Unity's UnityEngine.RaycastHit (Unity can't be had here): what Physics' raycasts found.
namespace UnityEngine
{
    public struct RaycastHit
    {
        internal Collider myCollider;
        internal Vector3 myPoint;
        internal Vector3 myNormal;
        internal float myDistance;
        internal int myTriangleIndex;
        internal Vector2 myTextureCoord;

        public Collider collider
        {
            get { return myCollider; }
        }

        /// <summary>The collider's transform; null for an empty hit.</summary>
        public Transform transform
        {
            get { return myCollider == null ? null : myCollider.transform; }
        }

        /// <summary>Where the ray met a MeshCollider's triangle, or entered another collider's world bounds.</summary>
        public Vector3 point
        {
            get { return myPoint; }
        }

        /// <summary>The hit triangle's face normal, or the normal of the bounds' face that the ray entered.</summary>
        public Vector3 normal
        {
            get { return myNormal; }
        }

        public float distance
        {
            get { return myDistance; }
        }

        /// <summary>The mesh's uv at the point of a MeshCollider's hit; (0, 0) for other colliders, as in Unity.</summary>
        public Vector2 textureCoord
        {
            get { return myTextureCoord; }
        }

        /// <summary>The hit triangle of a MeshCollider (its indices are triangles[3i..3i+2]); -1 for other colliders.</summary>
        public int triangleIndex
        {
            get { return myTriangleIndex; }
        }
    }
}
