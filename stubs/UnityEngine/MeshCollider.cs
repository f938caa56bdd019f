// Stand-in for Unity's UnityEngine.MeshCollider (Unity can't be had here): a ray hits its mesh's
// triangles, moved into world space by the object's transform; the mesh's bounds are the collider's box.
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

        /// <summary>
        /// The nearest of the mesh's triangles that the ray crosses (either face, Möller–Trumbore) into
        /// hit: its distance, point, face normal, index (triangles[3i..3i+2]) and the mesh's uv
        /// interpolated at the point ((0, 0) for a mesh without uv); its edges and corners count as
        /// its own. False when the ray crosses none.
        /// </summary>
        internal bool raycast(Ray ray, ref RaycastHit hit)
        {
            Vector3 position, worldScale;
            Quaternion rotation;
            transform.world(out position, out rotation, out worldScale);
            Vector3[] vertices = sharedMesh.vertexData;
            // The world places are kept between casts: a fog grid has tens of thousands of vertices and is cast at every frame.
            if (myWorldVertices == null || myWorldVertices.Length != vertices.Length) myWorldVertices = new Vector3[vertices.Length];
            Vector3[] world = myWorldVertices;
            for (int i = 0; i < vertices.Length; i++) world[i] = position + rotation * Transform.scale(worldScale, vertices[i]);
            int[] triangles = sharedMesh.triangleData;
            Vector2[] uv = sharedMesh.uvData;
            bool found = false;
            for (int i = 0; i + 2 < triangles.Length; i += 3)
            {
                Vector3 a = world[triangles[i]];
                Vector3 ab = world[triangles[i + 1]] - a;
                Vector3 ac = world[triangles[i + 2]] - a;
                Vector3 p = Vector3.Cross(ray.direction, ac);
                float det = dot(ab, p);
                if (det == 0f) continue;
                Vector3 s = ray.origin - a;
                float u = dot(s, p) / det;
                if (u < -EdgeTolerance || u > 1f + EdgeTolerance) continue;
                Vector3 q = Vector3.Cross(s, ab);
                float v = dot(ray.direction, q) / det;
                if (v < -EdgeTolerance || u + v > 1f + EdgeTolerance) continue;
                float distance = dot(ac, q) / det;
                if (distance < 0f || (found && distance >= hit.myDistance)) continue;
                found = true;
                hit.myDistance = distance;
                hit.myPoint = ray.origin + ray.direction * distance;
                hit.myNormal = Vector3.Cross(ab, ac).normalized;
                hit.myTriangleIndex = i / 3;
                hit.myTextureCoord = uv.Length == 0 ? Vector2.zero
                    : uv[triangles[i]] * (1f - u - v) + uv[triangles[i + 1]] * u + uv[triangles[i + 2]] * v;
            }
            return found;
        }

        private Vector3[] myWorldVertices;

        // A ray through an edge or a corner hits the triangle, though float rounding puts it a hair outside.
        private const float EdgeTolerance = 1e-5f;

        private static float dot(Vector3 a, Vector3 b)
        {
            return a.x * b.x + a.y * b.y + a.z * b.z;
        }
    }
}
