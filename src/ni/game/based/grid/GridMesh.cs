/*
 * Builds a flat grid mesh in the XY plane, centred on the origin, where every tile owns four
 * vertices and two triangles, so neighbouring tiles share no vertices. The held Mesh comes from
 * MeshUtils on the first build and is cleared and refilled on later builds. Normals and UVs stay
 * zero, and getUV returns the array the mesh was given.
 */
using UnityEngine;
using ni.utils.mesh;

namespace ni.game.based.grid
{
	public class GridMesh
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

		public void buildMesh(int xSize, int ySize, float tileSizeX, float tileSizeY, float offset)
		{
			int tiles = xSize * ySize;
			int triangles = tiles * 6;
			int vertices = tiles * 4;

			Vector3[] _vert = new Vector3[vertices];
			Vector3[] _norm = new Vector3[vertices];
			Vector2[] _uv = new Vector2[vertices];
			int[] _tri = new int[triangles];

			int v = 0;
			for (int y = 0; y < ySize; y++)
				for (int x = 0; x < xSize; x++)
				{
					// Indices are shifted by half the grid to centre it: with xSize 2, tileSizeX 1
					// and offset 0, tile 0 spans x -1..0 and tile 1 spans 0..1.
					float fx = x - xSize / 2f;
					float fy = y - ySize / 2f;
					float fxfy = fx + fy;

					float fx1 = x + 1 - xSize / 2f;
					float fy1 = y + 1 - ySize / 2f;
					float fx1fy1 = fx1 + fy1;

					float sx = fx * tileSizeX + fxfy * offset;
					float sy = fy * tileSizeY + fxfy * offset;

					float ex = fx1 * tileSizeX + fx1fy1 * offset;
					float ey = fy1 * tileSizeY + fx1fy1 * offset;

					_vert[v + 0] = new Vector3(sx, sy, 0);
					// Each corner (cx, cy) sits at c*tileSize + (cx+cy)*offset on both axes. ex -
					// offset and sy + offset equal that formula for corner (x+1, y), and vertex 3
					// likewise for (x, y+1).
					_vert[v + 1] = new Vector3(ex - offset, sy + offset, 0);
					_vert[v + 2] = new Vector3(ex, ey, 0);
					_vert[v + 3] = new Vector3(sx + offset, ey - offset, 0);
					v += 4;
				}

			int i = 0;
			v = 0;
			for (int t = 0; t < tiles; t++)
			{
				// The array starts zeroed, so += acts as assignment. Quad v..v+3 becomes triangles
				// (v, v+2, v+1) and (v, v+3, v+2).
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
