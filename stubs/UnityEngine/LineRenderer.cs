// Stand-in for Unity's UnityEngine.LineRenderer (Unity can't be had here): holds its points and
// widths; draws nothing.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class LineRenderer : Renderer
    {
        // Unity's new line: two points, one unit along z.
        private List<Vector3> myPositions = new List<Vector3> { Vector3.zero, Vector3.forward };

        public float startWidth = 1f;
        public float endWidth = 1f;
        public bool useWorldSpace = true;
        public bool loop;

        /// <summary>Growing adds points at the origin; shrinking drops the last ones.</summary>
        public int positionCount
        {
            get { return myPositions.Count; }
            set
            {
                if (value < myPositions.Count) myPositions.RemoveRange(value, myPositions.Count - value);
                while (myPositions.Count < value) myPositions.Add(Vector3.zero);
            }
        }

        /// <summary>An index past the points is ignored (Unity logs an error).</summary>
        public void SetPosition(int index, Vector3 position)
        {
            if (index >= 0 && index < myPositions.Count) myPositions[index] = position;
        }

        /// <summary>
        /// Fills mesh with the line as a strip of quads facing camera, as wide as the widths going
        /// from startWidth to endWidth (closed when loop is set). The vertices are in the points'
        /// own space; useTransform is not applied.
        /// </summary>
        public void BakeMesh(Mesh mesh, Camera camera, bool useTransform)
        {
            List<Vector3> points = new List<Vector3>(myPositions);
            if (loop && points.Count > 2) points.Add(points[0]);
            mesh.Clear();
            if (points.Count < 2) return;
            Vector3 view = camera.transform.forward;
            Vector3[] vertices = new Vector3[points.Count * 2];
            Vector2[] uv = new Vector2[vertices.Length];
            int[] triangles = new int[(points.Count - 1) * 6];
            for (int i = 0; i < points.Count; i++)
            {
                float along = (float) i / (points.Count - 1);
                Vector3 direction = points[Math.Min(i + 1, points.Count - 1)] - points[Math.Max(i - 1, 0)];
                Vector3 side = Vector3.Cross(direction, view).normalized * ((startWidth + (endWidth - startWidth) * along) * 0.5f);
                vertices[i * 2] = points[i] + side;
                vertices[i * 2 + 1] = points[i] - side;
                uv[i * 2] = new Vector2(along, 1f);
                uv[i * 2 + 1] = new Vector2(along, 0f);
                if (i == 0) continue;
                int t = (i - 1) * 6, v = (i - 1) * 2;
                triangles[t] = v;
                triangles[t + 1] = v + 2;
                triangles[t + 2] = v + 1;
                triangles[t + 3] = v + 1;
                triangles[t + 4] = v + 2;
                triangles[t + 5] = v + 3;
            }
            mesh.vertices = vertices;
            mesh.uv = uv;
            mesh.triangles = triangles;
        }

        internal override Component cloneComponent()
        {
            LineRenderer copy = (LineRenderer) base.cloneComponent();
            copy.myPositions = new List<Vector3>(myPositions);
            return copy;
        }
    }
}
