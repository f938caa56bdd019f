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

        public Collider collider
        {
            get { return myCollider; }
        }

        /// <summary>The collider's transform; null for an empty hit.</summary>
        public Transform transform
        {
            get { return myCollider == null ? null : myCollider.transform; }
        }

        /// <summary>Where the ray entered the collider's world bounds.</summary>
        public Vector3 point
        {
            get { return myPoint; }
        }

        /// <summary>The normal of the bounds' face that the ray entered.</summary>
        public Vector3 normal
        {
            get { return myNormal; }
        }

        public float distance
        {
            get { return myDistance; }
        }

        /// <summary>
        /// Hits are found on bounds, not on triangles, so there is no texture point: (0, 0), as Unity
        /// gives for colliders without a mesh.
        /// </summary>
        public Vector2 textureCoord
        {
            get { return Vector2.zero; }
        }

        /// <summary>-1 unless a MeshCollider was hit; for a MeshCollider its first triangle (hits are found on bounds).</summary>
        public int triangleIndex
        {
            get { return myTriangleIndex; }
        }
    }
}
