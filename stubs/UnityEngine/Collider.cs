// Stand-in for Unity's UnityEngine.Collider (Unity can't be had here): a shape on an object whose
// world bounds Physics' raycasts test; it simulates nothing.
namespace UnityEngine
{
    public class Collider : Component
    {
        private bool myEnabled = true;

        public bool enabled
        {
            get { return myEnabled; }
            set { myEnabled = value; }
        }

        /// <summary>The shape's box in world space.</summary>
        public Bounds bounds
        {
            get { return worldBounds(); }
        }

        /// <summary>Whether there is a shape to hit (a MeshCollider needs a mesh with triangles).</summary>
        internal virtual bool hasShape
        {
            get { return true; }
        }

        internal virtual Bounds worldBounds()
        {
            return new Bounds(transform.position, Vector3.zero);
        }

        /// <summary>The world box around a box in the object's local space, through its 8 corners.</summary>
        internal Bounds toWorld(Vector3 localCenter, Vector3 localSize)
        {
            Vector3 extents = localSize * 0.5f;
            Vector3 position, worldScale;
            Quaternion rotation;
            transform.world(out position, out rotation, out worldScale);
            Bounds result = new Bounds(position + rotation * Transform.scale(worldScale, localCenter - extents), Vector3.zero);
            for (int corner = 1; corner < 8; corner++)
            {
                Vector3 offset = new Vector3((corner & 1) != 0 ? extents.x : -extents.x, (corner & 2) != 0 ? extents.y : -extents.y, (corner & 4) != 0 ? extents.z : -extents.z);
                result.Encapsulate(position + rotation * Transform.scale(worldScale, localCenter + offset));
            }
            return result;
        }
    }
}
