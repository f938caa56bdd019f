/*
 * Splits a simple 2D polygon into triangles by ear clipping and returns them as a flat array of
 * index triples into the input list. The signed area from area decides whether the working index
 * list V follows the input order or its reverse, so the polygon is walked counter-clockwise. Each
 * pass tests three consecutive vertices with snip, which uses insideTriangle to make sure no other
 * remaining vertex lies in the candidate ear. A valid ear is output and its middle vertex removed,
 * until only two vertices remain. Results are collected in a static list that is cleared at the
 * start of every call.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ni.utils.math.triangulation {
    public static class Triangulator {
        public static int[] triangulate(List<Vector2> points) {
            myTriangles.Clear();

            // allocate and initialize list of Vertices in polygon
            int n = points.Count;
            // Fewer than three points give an empty array.
            if (n < 3) return myTriangles.ToArray();
            int[] V = new int[n];

            // we want a counter-clockwise polygon in V
            int v, nv = n, count, m;
            // A positive shoelace area means counter-clockwise with y up; for example the square
            // (0,0),(1,0),(1,1),(0,1) gives area 1, so V stays 0,1,2,3.
            if (0.0f < area(points)) {
                for (m = 0; m < n; m++) V[m] = m;
            } else {
                for (m = 0; m < n; m++) V[m] = (n - 1) - m;
            }

            nv = n;
            // If 2*nv steps pass without clipping an ear, the loop gives up and returns the
            // triangles found so far, which skip the reversal at the end.
            count = 2 * nv;
            for (m = 0, v = nv - 1; nv > 2;) {
                // if we loop, it is probably a non-simple polygon
                if (count-- <= 0) {
                    return myTriangles.ToArray();
                }


                // three consecutive vertices in current polygon, <u,v,w>
                int u = v;
                if (nv <= u) u = 0; // previous
                v = u + 1;
                if (nv <= v) v = 0; // new v    
                int w = v + 1;
                if (nv <= w) w = 0; // next     

                if (snip(points, u, v, w, nv, V)) {
                    int a, b, c, s, t;

                    // true names of the vertices
                    a = V[u];
                    b = V[v];
                    c = V[w];

                    // output Triangle
                    myTriangles.Add(a);
                    myTriangles.Add(b);
                    myTriangles.Add(c);

                    // remove v from remaining polygon
                    for (s = v, t = v + 1; t < nv; s++, t++) V[s] = V[t];
                    nv--;

                    // resest error detection counter
                    count = 2 * nv;
                }
            }

            // Reversing the flat list flips each triple, for example a,b,c becomes c,b,a, so
            // triangles come out clockwise and in reverse order.
            myTriangles.Reverse();
            return myTriangles.ToArray();
        }

        /// <summary>
        /// Shoelace formula summing cross products of each edge from the last point round to the
        /// first; the result is positive for counter-clockwise order with y up.
        /// </summary>
        private static float area(List<Vector2> points) {
            int n = points.Count;
            float A = 0.0f;
            for (int p = n - 1, q = 0; q < n; p = q++) {
                Vector2 pval = points[p];
                Vector2 qval = points[q];
                A += pval.x * qval.y - qval.x * pval.y;
            }
            return (A * 0.5f);
        }

        // exists if points[u], points[v], and points[w] form a valid Triangle.
        private static bool snip(List<Vector2> points, int u, int v, int w, int n, int[] V) {
            Vector2 A = points[V[u]];
            Vector2 B = points[V[v]];
            Vector2 C = points[V[w]];

            // The cross product of AB and AC must be positive, at least Mathf.Epsilon, so reflex
            // and collinear corners are never clipped.
            if (Mathf.Epsilon > (((B.x - A.x) * (C.y - A.y)) - ((B.y - A.y) * (C.x - A.x)))) return false;
            
            for (int p = 0; p < n; p++) {
                // Only vertices still in the polygon, the first n slots of V, are checked, and the
                // three corners are skipped.
                if ((p == u) || (p == v) || (p == w)) continue;

                Vector2 P = points[V[p]];
                if (insideTriangle(A, B, C, P)) return false;
            }

            return true;
        }

        /// <summary>
        /// Checks that P lies on the left of, or on, each edge of a counter-clockwise triangle; for
        /// A(0,0), B(1,0), C(0,1), the point P(0.2,0.2) gives three non-negative cross products and
        /// counts as inside.
        /// </summary>
        public static bool insideTriangle(Vector2 A, Vector2 B, Vector2 C, Vector2 P) {
            float ax, ay, bx, by, cx, cy, apx, apy, bpx, bpy, cpx, cpy;
            float cCROSSap, bCROSScp, aCROSSbp;

            ax = C.x - B.x; ay = C.y - B.y;
            bx = A.x - C.x; by = A.y - C.y;
            cx = B.x - A.x; cy = B.y - A.y;
            apx = P.x - A.x; apy = P.y - A.y;
            bpx = P.x - B.x; bpy = P.y - B.y;
            cpx = P.x - C.x; cpy = P.y - C.y;

            aCROSSbp = ax * bpy - ay * bpx;
            cCROSSap = cx * apy - cy * apx;
            bCROSScp = bx * cpy - by * cpx;

            return ((aCROSSbp >= 0.0f) && (bCROSScp >= 0.0f) && (cCROSSap >= 0.0f));
        }

        /// <summary>
        /// Shared output buffer reused across calls; triangulate copies it with ToArray before
        /// returning.
        /// </summary>
        private static readonly List<int> myTriangles = new List<int>();
    }
}
