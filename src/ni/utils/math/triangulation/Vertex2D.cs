/*
 * Holds a fixed 2D coordinate plus a counter that callers raise and lower, with each method
 * returning the updated count.
 */
using UnityEngine;

namespace ni.utils.math.triangulation {
    public class Vertex2D {
        public Vector2 Coordinate { get; }
        private int myReference;
        public int ReferenceCount => myReference;
        public Vertex2D(Vector2 coord) {
            this.Coordinate = coord;
        }
        public int AddReference() { return ++myReference; }
        public int ReleaseReference() { return --myReference; }
        
    }
}
