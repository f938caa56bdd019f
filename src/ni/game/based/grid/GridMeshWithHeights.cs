/*
 * Builds the same per-tile quad grid as the XY version but on the XZ plane, with every vertex at
 * height 0. Each tile gets four vertices and two triangles, and the grid is centred on the origin.
 * The held Mesh comes from MeshUtils once and is cleared and refilled on every build. Normals and
 * UVs stay zero.
 */
using UnityEngine;
using ni.utils.mesh;

namespace ni.game.based.grid
{
	public class GridMeshWithHeights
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

		public void buildMesh(int xSize, int zSize, float tileSizeX, float tileSizeZ, float offset)
		{
			int tiles = xSize * zSize;
			int triangles = tiles * 6;
			int vertices = tiles * 4;

			Vector3[] _vert = new Vector3[vertices];
			Vector3[] _norm = new Vector3[vertices];
			Vector2[] _uv = new Vector2[vertices];
			int[] _tri = new int[triangles];

			int v = 0;
			for (int z = 0; z < zSize; z++)
				for (int x = 0; x < xSize; x++)
				{
					float fx = x - xSize / 2f;
					float fz = z - zSize / 2f;
					float fxfz = fx + fz;

					float fx1 = x + 1 - xSize / 2f;
					float fz1 = z + 1 - zSize / 2f;
					float fx1fz1 = fx1 + fz1;

					// Each corner (cx, cz) is placed at c*tileSize + (cx+cz)*offset. The ex -
					// offset and sz + offset terms below reproduce that formula for corners (x+1,
					// z) and (x, z+1). With offset 0, the quads exactly tile the grid.
					float sx = fx * tileSizeX + fxfz * offset;
					float sz = fz * tileSizeZ + fxfz * offset;

					float ex = fx1 * tileSizeX + fx1fz1 * offset;
					float ez = fz1 * tileSizeZ + fx1fz1 * offset;

					_vert[v + 0] = new Vector3(sx, 0f, sz);
					_vert[v + 1] = new Vector3(ex - offset, 0, sz + offset);
					_vert[v + 2] = new Vector3(ex, 0f, ez);
					_vert[v + 3] = new Vector3(sx + offset, 0f, ez - offset);
					v += 4;
				}

			int i = 0;
			v = 0;
			for (int t = 0; t < tiles; t++)
			{
				// += on the zeroed array acts as assignment. Quad v..v+3 becomes triangles (v,
				// v+2, v+1) and (v, v+3, v+2).
				_tri[i] += v;
				_tri[i + 0 + 2] += v + 1;
				_tri[i + 0 + 1] += v + 2;
				_tri[i + 3] += v;
				_tri[i + 3 + 2] += v + 2;
				_tri[i + 3 + 1] += v + 3;

				v += 4;
				i += 6;

			}

			if (myMesh == null)
			{
				myMesh = MeshUtils.getMesh();
			}
			myMesh.name = "grid.mesh";
			myMesh.Clear();
			myMesh.vertices = _vert;
			myMesh.triangles = _tri;
			myMesh.normals = _norm;
			myMesh.uv = _uv;
			myUV = _uv;
		}
	}
}
