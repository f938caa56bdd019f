// Stand-in for TextMesh Pro's TMPro.Extents (TextMesh Pro can't be had here): the corners of an area
// of laid out text.
using UnityEngine;

namespace TMPro
{
    public struct Extents
    {
        public Vector2 min;
        public Vector2 max;

        public Extents(Vector2 min, Vector2 max)
        {
            this.min = min;
            this.max = max;
        }
    }
}
