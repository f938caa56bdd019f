// Stand-in for Unity's UnityEngine.Bounds (Unity can't be had here): the members the game calls, real math.
using System;

namespace UnityEngine
{
    /// <summary>An axis-aligned box: a center and extents (half the size).</summary>
    public struct Bounds : IEquatable<Bounds>
    {
        private Vector3 myCenter;
        private Vector3 myExtents;

        public Bounds(Vector3 center, Vector3 size)
        {
            myCenter = center;
            myExtents = size * 0.5f;
        }

        public Vector3 center
        {
            get { return myCenter; }
        }

        public Vector3 size
        {
            get { return myExtents * 2f; }
        }

        public Vector3 extents
        {
            get { return myExtents; }
        }

        public Vector3 min
        {
            get { return myCenter - myExtents; }
            set { SetMinMax(value, max); }
        }

        public Vector3 max
        {
            get { return myCenter + myExtents; }
            set { SetMinMax(min, value); }
        }

        public void SetMinMax(Vector3 min, Vector3 max)
        {
            myExtents = (max - min) * 0.5f;
            myCenter = min + myExtents;
        }

        /// <summary>Grows the box to hold point.</summary>
        public void Encapsulate(Vector3 point)
        {
            SetMinMax(Vector3.Min(min, point), Vector3.Max(max, point));
        }

        /// <summary>Grows the box to hold bounds.</summary>
        public void Encapsulate(Bounds bounds)
        {
            Encapsulate(bounds.center - bounds.extents);
            Encapsulate(bounds.center + bounds.extents);
        }

        /// <summary>
        /// Whether ray meets the box; distance is how far along the ray it enters (negative when the
        /// origin is inside the box, as in Unity).
        /// </summary>
        public bool IntersectRay(Ray ray, out float distance)
        {
            Vector3 lo = min;
            Vector3 hi = max;
            double tMin = double.NegativeInfinity;
            double tMax = double.PositiveInfinity;
            if (!clipSlab(ray.origin.x, ray.direction.x, lo.x, hi.x, ref tMin, ref tMax)
                || !clipSlab(ray.origin.y, ray.direction.y, lo.y, hi.y, ref tMin, ref tMax)
                || !clipSlab(ray.origin.z, ray.direction.z, lo.z, hi.z, ref tMin, ref tMax)
                || tMax < 0.0)
            {
                distance = 0f;
                return false;
            }
            distance = (float)tMin;
            return true;
        }

        // Narrows [tMin, tMax], the stretch of the ray between the box's faces, by one axis's pair of
        // faces; false when nothing is left.
        private static bool clipSlab(double origin, double direction, double lo, double hi, ref double tMin, ref double tMax)
        {
            if (direction == 0.0)
                return origin >= lo && origin <= hi;
            double t1 = (lo - origin) / direction;
            double t2 = (hi - origin) / direction;
            if (t1 > t2)
            {
                double swap = t1;
                t1 = t2;
                t2 = swap;
            }
            if (t1 > tMin)
                tMin = t1;
            if (t2 < tMax)
                tMax = t2;
            return tMin <= tMax;
        }

        /// <summary>Approximate equality, as Unity compares the centers and extents as vectors.</summary>
        public static bool operator ==(Bounds lhs, Bounds rhs)
        {
            return lhs.center == rhs.center && lhs.extents == rhs.extents;
        }

        public static bool operator !=(Bounds lhs, Bounds rhs)
        {
            return !(lhs == rhs);
        }

        public override bool Equals(object other)
        {
            return other is Bounds && Equals((Bounds)other);
        }

        public bool Equals(Bounds other)
        {
            return center.Equals(other.center) && extents.Equals(other.extents);
        }

        public override int GetHashCode()
        {
            return center.GetHashCode() ^ (extents.GetHashCode() << 2);
        }

        public override string ToString()
        {
            return "Center: " + myCenter + ", Extents: " + myExtents;
        }
    }
}
