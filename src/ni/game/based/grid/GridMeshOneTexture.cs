/*
 * Builds a flat grid in the XY plane, centred on the origin, whose tiles share a lattice of
 * (xSize+1)*(ySize+1) vertices, with two triangles per tile. A mesh can be injected with setMesh
 * before buildMesh. Otherwise one is fetched from MeshUtils on the first build, then cleared and
 * refilled on later builds. Normals and UVs are all zero.
 */
using UnityEngine;
using ni.utils.mesh;

namespace ni.game.based.grid
{
	public class GridMeshOneTexture
	{
		private Mesh myMesh;
		private Vector2[] myUV;

		public void setMesh(Mesh mesh)
		{
			myMesh = mesh;
		}

		public Mesh getMesh()
		{
			return myMesh;
		}

		public Vector2[] getUV()
		{
			return myUV;
		}

		public void buildMesh(int xSize, int ySize, float tileSizeX, float tileSizeY, float offset)
		{
			int numTiles = xSize * ySize * 2;

			int xSize1 = xSize + 1;
			int ySize1 = ySize + 1;
			int vertsSize = xSize1 * ySize1;

			float baseXOffset = (xSize * tileSizeX) / 2f;
			float baseYOffset = (ySize * tileSizeY) / 2f;

			Vector3[] vertices = new Vector3[vertsSize];
			Vector3[] normals = new Vector3[vertsSize];
			Vector2[] uv = new Vector2[vertsSize];
			int[] triangles = new int[numTiles * 3];

            for (int y = 0; y < ySize; y++)
            {
                for (int x = 0; x < xSize; x++)
                {
                    // Each cell writes six indices starting from its lattice index. With xSize 2
                    // (row stride 3), cell (1,0) gives triangles 1,5,4 and 1,2,5.
                    int tri = (y * xSize + x) * 6;
                    triangles[tri] = y * xSize1 + x;
                    triangles[tri + 2] = y * xSize1 + x + xSize1;
                    triangles[tri + 1] = y * xSize1 + x + xSize1 + 1;

                    triangles[tri + 3] = y * xSize1 + x;
                    triangles[tri + 5] = y * xSize1 + x + xSize1 + 1;
                    triangles[tri + 4] = y * xSize1 + x + 1;
                }
            }

            int iidx;
            for (int i = 0; i < ySize1; i++)
            {
                for (int j = 0; j < xSize1; j++)
                {
                    iidx = i * xSize1 + j;
                    // Rows run downward from the top edge, so lattice row 0 sits at +baseYOffset.
                    // With xSize 2 and tileSizeX 1, the columns land at x -1, 0 and 1.
                    vertices[iidx] = new Vector3(j * tileSizeX - baseXOffset, -i * tileSizeY + baseYOffset, 0);
                    uv[iidx] = new Vector2(0f, 0f);
                }
            }

			// Clear runs before the new arrays are assigned, so old index data never points past
			// the new vertex count.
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
		}
	}
}
