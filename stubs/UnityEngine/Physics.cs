// Stand-in for Unity's UnityEngine.Physics (Unity can't be had here): raycasts against each enabled
// collider on an active object, nearest first: a MeshCollider's triangles, another collider's world
// bounds. This is how the game finds what the mouse is over.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Physics
    {
        /// <summary>Every layer but "Ignore Raycast" (layer 2).</summary>
        public const int DefaultRaycastLayers = ~(1 << 2);

        private static readonly List<RaycastHit> ourHits = new List<RaycastHit>();

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            return Raycast(new Ray(origin, direction), out hitInfo, maxDistance, layerMask);
        }

        /// <summary>The nearest hit.</summary>
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            castAll(ray, maxDistance, layerMask);
            hitInfo = ourHits.Count > 0 ? ourHits[0] : default(RaycastHit);
            return ourHits.Count > 0;
        }

        public static int RaycastNonAlloc(Vector3 origin, Vector3 direction, RaycastHit[] results, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            return RaycastNonAlloc(new Ray(origin, direction), results, maxDistance, layerMask);
        }

        /// <summary>As many hits as results holds, nearest first; the number stored.</summary>
        public static int RaycastNonAlloc(Ray ray, RaycastHit[] results, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            castAll(ray, maxDistance, layerMask);
            int count = Math.Min(ourHits.Count, results.Length);
            ourHits.CopyTo(0, results, 0, count);
            return count;
        }

        // Fills ourHits with every hit, nearest first (equal distances in the order of the scene's
        // objects). As in Unity, a collider other than a MeshCollider that the ray starts inside is not
        // hit; a MeshCollider is hit on its triangles, and a ray that crosses its bounds but none of
        // them does not hit it.
        private static void castAll(Ray ray, float maxDistance, int layerMask)
        {
            ourHits.Clear();
            foreach (Collider collider in EngineLoop.colliders())
            {
                GameObject go = collider.gameObject;
                if (!go.activeInHierarchy || (layerMask & (1 << go.layer)) == 0) continue;
                if (!collider.enabled || !collider.hasShape) continue;
                Bounds bounds = collider.bounds;
                float distance;
                if (!bounds.IntersectRay(ray, out distance)) continue;
                RaycastHit hit = new RaycastHit();
                hit.myCollider = collider;
                MeshCollider meshCollider = collider as MeshCollider;
                if (meshCollider != null)
                {
                    if (!meshCollider.raycast(ray, ref hit)) continue;
                }
                else
                {
                    if (distance < 0f) continue;
                    hit.myDistance = distance;
                    hit.myPoint = ray.origin + ray.direction * distance;
                    hit.myNormal = faceNormal(bounds, hit.myPoint);
                    hit.myTriangleIndex = -1;
                }
                distance = hit.myDistance;
                if (distance > maxDistance) continue;
                int at = ourHits.Count;
                while (at > 0 && ourHits[at - 1].myDistance > distance) at--;
                ourHits.Insert(at, hit);
            }
        }

        // The outward normal of the bounds' face nearest to a point on the box.
        private static Vector3 faceNormal(Bounds bounds, Vector3 point)
        {
            Vector3 min = bounds.min;
            Vector3 max = bounds.max;
            float[] gaps = { point.x - min.x, max.x - point.x, point.y - min.y, max.y - point.y, point.z - min.z, max.z - point.z };
            Vector3[] normals = { new Vector3(-1f, 0f, 0f), Vector3.right, new Vector3(0f, -1f, 0f), Vector3.up, Vector3.back, Vector3.forward };
            int nearest = 0;
            for (int i = 1; i < gaps.Length; i++)
            {
                if (Math.Abs(gaps[i]) < Math.Abs(gaps[nearest])) nearest = i;
            }
            return normals[nearest];
        }
    }
}
