// Stand-in for Unity's UnityEngine.Ray (Unity can't be had here): the members the game calls, real math.
namespace UnityEngine
{
    /// <summary>A half-line: an origin and a direction of length 1.</summary>
    public struct Ray
    {
        private Vector3 myOrigin;
        private Vector3 myDirection;

        /// <summary>The direction is normalized, as in Unity.</summary>
        public Ray(Vector3 origin, Vector3 direction)
        {
            myOrigin = origin;
            myDirection = direction.normalized;
        }

        public Vector3 origin
        {
            get { return myOrigin; }
        }

        public Vector3 direction
        {
            get { return myDirection; }
        }

        public override string ToString()
        {
            return "Origin: " + myOrigin + ", Dir: " + myDirection;
        }
    }
}
