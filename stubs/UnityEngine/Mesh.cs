// Stand-in for Unity's UnityEngine.Mesh (Unity can't be had here): keeps its data, draws nothing.
// As in Unity, the array getters return copies, and assigning triangles recalculates the bounds.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Mesh : Object
    {
        private Vector3[] myVertices = new Vector3[0];
        private Vector3[] myNormals = new Vector3[0];
        private Vector2[] myUV = new Vector2[0];
        private Color[] myColors = new Color[0];
        private int[] myTriangles = new int[0];
        private Bounds myBounds;

        /// <summary>As in Unity, a new number of vertices resizes the normals, uv and colors that the mesh has (new entries zero).</summary>
        public Vector3[] vertices
        {
            get { return (Vector3[]) myVertices.Clone(); }
            set
            {
                myVertices = copy(value);
                resize(ref myNormals);
                resize(ref myUV);
                resize(ref myColors);
            }
        }

        public int vertexCount
        {
            get { return myVertices.Length; }
        }

        public Vector3[] normals
        {
            get { return (Vector3[]) myNormals.Clone(); }
            set { myNormals = copy(value); }
        }

        public Vector2[] uv
        {
            get { return (Vector2[]) myUV.Clone(); }
            set { myUV = copy(value); }
        }

        public Color[] colors
        {
            get { return (Color[]) myColors.Clone(); }
            set { myColors = copy(value); }
        }

        public Color32[] colors32
        {
            get { return Array.ConvertAll(myColors, c => (Color32) c); }
            set { myColors = value == null ? new Color[0] : Array.ConvertAll(value, c => (Color) c); }
        }

        /// <summary>Three vertex indices a triangle.</summary>
        public int[] triangles
        {
            get { return (int[]) myTriangles.Clone(); }
            set
            {
                myTriangles = copy(value);
                RecalculateBounds();
            }
        }

        internal int triangleIndexCount
        {
            get { return myTriangles.Length; }
        }

        /// <summary>The vertices themselves, not a copy, for MeshCollider's raycast to read.</summary>
        internal Vector3[] vertexData
        {
            get { return myVertices; }
        }

        /// <summary>The triangles themselves, not a copy, for MeshCollider's raycast to read.</summary>
        internal int[] triangleData
        {
            get { return myTriangles; }
        }

        /// <summary>The uv themselves, not a copy, for MeshCollider's raycast to read.</summary>
        internal Vector2[] uvData
        {
            get { return myUV; }
        }

        public Bounds bounds
        {
            get { return myBounds; }
            set { myBounds = value; }
        }

        private static T[] copy<T>(T[] source)
        {
            return source == null ? new T[0] : (T[]) source.Clone();
        }

        private void resize<T>(ref T[] data)
        {
            if (data.Length > 0) Array.Resize(ref data, myVertices.Length);
        }

        /// <summary>Empties the vertex data and triangles.</summary>
        public void Clear()
        {
            myVertices = new Vector3[0];
            myNormals = new Vector3[0];
            myUV = new Vector2[0];
            myColors = new Color[0];
            myTriangles = new int[0];
            myBounds = default(Bounds);
        }

        /// <summary>The box around the vertices.</summary>
        public void RecalculateBounds()
        {
            if (myVertices.Length == 0)
            {
                myBounds = default(Bounds);
                return;
            }
            Bounds result = new Bounds(myVertices[0], Vector3.zero);
            foreach (Vector3 v in myVertices) result.Encapsulate(v);
            myBounds = result;
        }

        /// <summary>Each vertex's normal: the sum of its triangles' normals, weighted by their area, normalized.</summary>
        public void RecalculateNormals()
        {
            Vector3[] result = new Vector3[myVertices.Length];
            for (int i = 0; i + 2 < myTriangles.Length; i += 3)
            {
                int a = myTriangles[i], b = myTriangles[i + 1], c = myTriangles[i + 2];
                Vector3 face = Vector3.Cross(myVertices[b] - myVertices[a], myVertices[c] - myVertices[a]);
                result[a] += face;
                result[b] += face;
                result[c] += face;
            }
            for (int i = 0; i < result.Length; i++) result[i] = result[i].normalized;
            myNormals = result;
        }

        /// <summary>
        /// Replaces the data with the given meshes put together, each moved by its transform (all
        /// into one sub-mesh, as Unity's defaults do). A part that a mesh lacks is filled with
        /// zeros (white for colors) where other meshes have it.
        /// </summary>
        public void CombineMeshes(CombineInstance[] combine)
        {
            List<Vector3> vertices = new List<Vector3>();
            List<Vector3> normals = new List<Vector3>();
            List<Vector2> uv = new List<Vector2>();
            List<Color> colors = new List<Color>();
            List<int> triangles = new List<int>();
            bool anyNormals = false, anyUV = false, anyColors = false;
            foreach (CombineInstance part in combine)
            {
                Mesh mesh = part.mesh;
                if (mesh == null) continue;
                Matrix4x4 m = part.transform;
                Vector3 origin = m.MultiplyPoint3x4(Vector3.zero);
                int first = vertices.Count;
                for (int i = 0; i < mesh.myVertices.Length; i++)
                {
                    vertices.Add(m.MultiplyPoint3x4(mesh.myVertices[i]));
                    normals.Add(i < mesh.myNormals.Length ? (m.MultiplyPoint3x4(mesh.myNormals[i]) - origin).normalized : Vector3.zero);
                    uv.Add(i < mesh.myUV.Length ? mesh.myUV[i] : Vector2.zero);
                    colors.Add(i < mesh.myColors.Length ? mesh.myColors[i] : Color.white);
                }
                anyNormals |= mesh.myNormals.Length > 0;
                anyUV |= mesh.myUV.Length > 0;
                anyColors |= mesh.myColors.Length > 0;
                foreach (int index in mesh.myTriangles) triangles.Add(first + index);
            }
            myVertices = vertices.ToArray();
            myNormals = anyNormals ? normals.ToArray() : new Vector3[0];
            myUV = anyUV ? uv.ToArray() : new Vector2[0];
            myColors = anyColors ? colors.ToArray() : new Color[0];
            myTriangles = triangles.ToArray();
            RecalculateBounds();
        }
    }
}
