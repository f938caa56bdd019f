/*
 * Builds a height-mapped triangle grid over pointsX by pointsZ shared vertices in the XZ plane,
 * each odd row shifted by half a side and raised by a sample from a flat elevation array. Every
 * strip between two point rows is split into two triangle rows of pointsX - 1 triangles, and the
 * index pattern repeats every four triangle rows because the shifted row alternates between the
 * lower and upper edge of the strip. The mesh is created once, rebuilt in place, and its normals
 * are recomputed from the geometry.
 */
using ni.game.based;
using ni.utils.debug;
using ni.utils.math;
using ni.utils.mesh;
using ni.utils.str;
using UnityEngine;

namespace ni.game.based.grid
{
    public class TrianglesGridMeshWithHeights
    {
        private Mesh myMesh;
        private Vector2[] myUV;

        public Mesh getMesh()
        {
            return myMesh;
        }

        public Vector2[] getUV()
        {
            return myUV;
        }

        public void buildMesh(int pointsX, int pointsZ, float triangleSideSize, int offsetX, int offsetY, float[] elevation, int dim)
        {
            float triangleSideHeight = TriangleGeometryUtil.calculateEquilateralTriangleHeight(triangleSideSize);
            float halfTriangleSideSize = triangleSideSize / 2;

            int totalPoints = pointsX * pointsZ;
            int trianglesInRow = pointsX - 1;
            int numRows = (pointsZ - 1) * 2;
            // For 3 by 3 points: 9 vertices, 2 triangles per row, 4 triangle rows, 8 triangles and
            // 24 indices.
            int totalTriangles = trianglesInRow * numRows;
            
            Vector3[] vertices = new Vector3[totalPoints];
            Vector3[] normals = new Vector3[totalPoints];
            Vector2[] uv = new Vector2[totalPoints];
            int[] triangles = new int[totalTriangles * 3];

            int n = 0;
            for (int z = 0; z < pointsZ; z++)
            {
                int zOffset = z % 2;
                for (int x = 0; x < pointsX; x++)
                {
                    // точка является верхушкой одного треугольника ( нижняя часть ) и комбинацией нескольких треугольников ( верхняя часть )
                    float vx = x * triangleSideSize + zOffset * halfTriangleSideSize;
                    float vz = z * triangleSideHeight;
                    // Reads a pointsX by pointsZ window of a heightmap with row width dim,
                    // starting at column offsetX and row offsetY; the array must cover index
                    // (offsetY + pointsZ - 1) * dim + offsetX + pointsX - 1. Heights are scaled by
                    // 200.
                    int index = (offsetY + z) * dim + offsetX + x;
                    vertices[n] = new Vector3(vx, elevation[index] * 200, vz);
                    n++;
                }
            }

            int t = 0;
            for (int z = 0; z < numRows; z++)
            {
                for (int x = 0; x < trianglesInRow; t += 3, x++)
                {
                    // Cases 0 and 1 cover strips whose lower point row is unshifted, cases 2 and 3
                    // strips whose upper row is unshifted; e.g. case 3 with z 3 and x 1 on 3 by 3
                    // points stores indices 4, 8, 5 at t+0, t+1, t+2.
                    switch (z % 4)
                    {
                        case 0:
                        {
                            int x0 = x;
                            int z1 = z / 2;
                            int v11 = z1 * pointsX + x0;
                            triangles[t + 0] = v11;
                            triangles[t + 2] = v11 + 1;
                            triangles[t + 1] = (z1 + 1) * pointsX + x0;
                        }
                            break;
                        case 1:
                        {
                            int x0 = x;
                            int z1 = (z - 1) / 2 + 1;
                            int v11 = z1 * pointsX + x0;
                            triangles[t + 0] = (z1 - 1) * pointsX + x0 + 1;
                            triangles[t + 2] = v11 + 1;
                            triangles[t + 1] = v11;
                        }
                            break;
                        case 2:
                        {
                            int x0 = x;
                            int z1 = z / 2 + 1;
                            int v11 = z1 * pointsX + x0;
                            triangles[t + 0] = (z1 - 1) * pointsX + x0;
                            triangles[t + 2] = v11 + 1;
                            triangles[t + 1] = v11;
                        }
                            break;
                        case 3:
                        {
                            int x0 = x;
                            int z1 = (z - 1) / 2;
                            int v11 = z1 * pointsX + x0;
                            triangles[t + 0] = v11;
                            triangles[t + 2] = v11 + 1;
                            triangles[t + 1] = (z1 + 1) * pointsX + x0 + 1;
                        }
                            break;
                    }
                }
            }

            if (myMesh == null)
            {
                myMesh = MeshUtils.getMesh();
            }

            myMesh.name = "grid.mesh";

            myMesh.Clear();
            myMesh.vertices = vertices;
            myMesh.triangles = triangles;
            myMesh.normals = normals;
            myMesh.uv = uv;

            myUV = uv;

            // The zero normals assigned above are replaced here with ones derived from the
            // triangles.
            myMesh.RecalculateNormals();
        }
    }
}
