// Stand-in for Unity's UnityEngine.Rect (Unity can't be had here): the members the game calls, real math.
using System;
using System.Globalization;

namespace UnityEngine
{
    /// <summary>A 2D rectangle: a corner (x, y) and a width and height, which may be negative.</summary>
    public struct Rect : IEquatable<Rect>
    {
        private float myXMin;
        private float myYMin;
        private float myWidth;
        private float myHeight;

        public Rect(float x, float y, float width, float height)
        {
            myXMin = x;
            myYMin = y;
            myWidth = width;
            myHeight = height;
        }

        public Rect(Vector2 position, Vector2 size)
        {
            myXMin = position.x;
            myYMin = position.y;
            myWidth = size.x;
            myHeight = size.y;
        }

        public float x
        {
            get { return myXMin; }
        }

        public float y
        {
            get { return myYMin; }
            set { myYMin = value; }
        }

        public float width
        {
            get { return myWidth; }
        }

        public float height
        {
            get { return myHeight; }
        }

        public Vector2 size
        {
            get { return new Vector2(myWidth, myHeight); }
        }

        /// <summary>The right edge, x + width.</summary>
        public float xMax
        {
            get { return myWidth + myXMin; }
        }

        /// <summary>The far edge in y, y + height.</summary>
        public float yMax
        {
            get { return myHeight + myYMin; }
        }

        public override bool Equals(object other)
        {
            return other is Rect && Equals((Rect)other);
        }

        public bool Equals(Rect other)
        {
            return x.Equals(other.x) && y.Equals(other.y) && width.Equals(other.width) && height.Equals(other.height);
        }

        public override int GetHashCode()
        {
            return x.GetHashCode() ^ (width.GetHashCode() << 2) ^ (y.GetHashCode() >> 2) ^ (height.GetHashCode() >> 1);
        }

        public override string ToString()
        {
            NumberFormatInfo nf = CultureInfo.InvariantCulture.NumberFormat;
            return "(x:" + x.ToString("F2", nf) + ", y:" + y.ToString("F2", nf) + ", width:" + width.ToString("F2", nf) + ", height:" + height.ToString("F2", nf) + ")";
        }
    }
}
