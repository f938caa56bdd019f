// Stand-in for Unity's UnityEngine.SphereCollider (Unity can't be had here): a ball in the object's local space.
using System;

namespace UnityEngine
{
    public class SphereCollider : Collider
    {
        public Vector3 center = Vector3.zero;
        public float radius = 0.5f;

        /// <summary>As in Unity, the radius grows with the largest axis of the object's scale.</summary>
        internal override Bounds worldBounds()
        {
            Vector3 scale = transform.lossyScale;
            float worldRadius = radius * Math.Max(Math.Abs(scale.x), Math.Max(Math.Abs(scale.y), Math.Abs(scale.z)));
            return new Bounds(transform.TransformPoint(center), Vector3.one * (2f * worldRadius));
        }
    }
}
