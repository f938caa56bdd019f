/*
 * Builds a Unity mesh of numTilesX by numTilesY separate triangles, each tile owning its own three
 * vertices, laid in the XY plane with rows running toward negative Y. Each pair of rows fills one
 * band of height h with interleaved point-down and point-up triangles; in even bands the
 * point-down row comes first, in odd bands the point-up row does, and the two layouts are offset
 * by half a side. The mesh object is created once and rebuilt in place on later calls; normals and
 * UVs stay at their zero defaults.
 */
using System;
using ni.game.based;
using ni.utils.debug;
using ni.utils.math;
using ni.utils.mesh;
using ni.utils.str;
using UnityEngine;

namespace ni.game.based.grid
{
    public class TrianglesGridMesh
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

        public void buildMesh(int numTilesX, int numTilesY, float triangleSideSize, float offset)
        {
            float triangleSideHeight = TriangleGeometryUtil.calculateEquilateralTriangleHeight(triangleSideSize);

            float halfTriangleSideSize = triangleSideSize / 2;

            // One triangle per tile and three unshared vertices each: 3 by 4 tiles give 12
            // triangles, 36 vertices and 36 indices.
            int totalTriangles = numTilesX * numTilesY;

            int num_tringle_vertices = totalTriangles * 3;
            // умножаем на 3, так как на треугольник 3 вершины
            int num_vertices = totalTriangles * 3;
            
            Vector3[] vertices = new Vector3[num_vertices];
            Vector3[] normals = new Vector3[num_vertices];
            Vector2[] uv = new Vector2[num_vertices];
            int[] triangles = new int[num_tringle_vertices];

            int n = 0;
            for (int y = 0; y < numTilesY; y++)
            {
                for (int x = 0; x < numTilesX; x++)
                {
                    // Two consecutive rows share a band: rows 4 and 5 both have zOffset 2, so
                    // their tops sit at -2h.
                    int zOffset = (int)Math.Floor(y / 2f);

                    // y % 4 picks orientation and half-side shift; every case lists its vertices
                    // in the same winding order, so all triangles face the same way.
                    switch (y % 4)
                    {
                        case 0:
                        {
                            float vx = x * triangleSideSize;
                            float vz = -zOffset * triangleSideHeight;
                            vertices[n + 0] = new Vector3(vx, vz, 0f);
                            vertices[n + 1] = new Vector3(vx + triangleSideSize, vz, 0f);
                            vertices[n + 2] = new Vector3(vx + halfTriangleSideSize, vz - triangleSideHeight, 0f);
                        }
                            break;
                        case 1:
                        {
                            float vx = x * triangleSideSize + halfTriangleSideSize;
                            float vz = -zOffset * triangleSideHeight;
                            vertices[n + 0] = new Vector3(vx + halfTriangleSideSize, vz, 0f);
                            vertices[n + 1] = new Vector3(vx + triangleSideSize, vz - triangleSideHeight, 0f);
                            vertices[n + 2] = new Vector3(vx, vz - triangleSideHeight, 0f);
                        }
                            break;
                        case 2:
                        {
                            float vx = x * triangleSideSize;
                            float vz = -zOffset * triangleSideHeight;
                            vertices[n + 0] = new Vector3(vx + halfTriangleSideSize, vz, 0f);
                            vertices[n + 1] = new Vector3(vx + triangleSideSize, vz - triangleSideHeight, 0f);
                            vertices[n + 2] = new Vector3(vx, vz - triangleSideHeight, 0f);
                        }
                            break;
                        case 3:
                        {
                            float vx = x * triangleSideSize + halfTriangleSideSize;
                            float vz = -zOffset * triangleSideHeight;
                            vertices[n + 0] = new Vector3(vx, vz, 0f);
                            vertices[n + 1] = new Vector3(vx + triangleSideSize, vz, 0f);
                            vertices[n + 2] = new Vector3(vx + halfTriangleSideSize, vz - triangleSideHeight, 0f);
                        }
                            break;
                    }
                    // Triangle
                    triangles[n + 0] += n + 0;
                    // Indices start at zero, so these additions store n, n+1 and n+2: each
                    // triangle references exactly its own consecutive vertices.
                    triangles[n + 1] += n + 1;
                    triangles[n + 2] += n + 2;
                    n += 3;
                }
            }

            if (myMesh == null)
            {
                myMesh = MeshUtils.getMesh();
            }

            myMesh.name = "grid.mesh";

            // Clear comes before assigning new arrays so existing triangle indices never refer
            // past a shorter vertex array.
            myMesh.Clear();
            myMesh.vertices = vertices;
            myMesh.triangles = triangles;
            myMesh.normals = normals;
            myMesh.uv = uv;

            myUV = uv;
        }
    }
}
