/*
 * Keeps a pool of Unity meshes and builds simple procedural geometry from them: quads, filled
 * circles, circle sectors, and plain point lists for circles, arcs and rounded corners. getMesh
 * takes a free mesh or makes a new one and marks it busy. freeMesh clears it and puts it back for
 * reuse. createPlaneMesh also adds rendering and collider components to an object's view and frees
 * its mesh when that object is destroyed. The other mesh builders return pooled meshes the caller
 * must free. createRoundCornerPoints uses calculateAngles and createCircleSectorMeshVertexes to
 * fit an arc into the corner between two segments.
 */
using System.Collections.Generic;
using Collections;
using ni.events;
using ni.game.based;
using ni.utils.math;
using UnityEngine;

namespace ni.utils.mesh {
    public static class MeshUtils {

        /// <summary>
        /// Meshes given back through freeMesh wait here until getMesh hands them out again.
        /// </summary>
        private static readonly ObjectPool<Mesh> myFreeMeshes = new ObjectPool<Mesh>(2000);
        /// <summary>
        /// Meshes handed out by getMesh and not yet freed; getMeshCount adds this set to the pool
        /// size.
        /// </summary>
        private static readonly HashSet<Mesh> myBusyMeshes = new HashSet<Mesh>();

        public class EntryValueComparer : Comparer<HashMap<string, int>.Entry> {
            public override int Compare(HashMap<string, int>.Entry x, HashMap<string, int>.Entry y) {
                // Sorts entries by ascending Value: a negative result puts x first.
                return x.Value - y.Value;
            }
        }

        public static Mesh getMesh() {
            var m = myFreeMeshes.pop();
            // When the pool yields nothing, a fresh mesh is made, so the number of meshes grows
            // with demand.
            if (m == null) {
                m = new Mesh();
            }

            myBusyMeshes.Add(m);
            return m;
        }

        public static void freeMesh(Mesh mesh) {
            if (mesh != null) {
                // Clear drops all vertex and triangle data, so a reused mesh starts empty; null is
                // ignored.
                myBusyMeshes.Remove(mesh);
                mesh.Clear();
                mesh.name = "free";
                myFreeMeshes.release(mesh);
            }
        }

        public static void report() {
        }

        public static int getMeshCount() {
            return myFreeMeshes.getItemsCount() + myBusyMeshes.Count;
        }

        /// <summary>
        /// sizeX and sizeY are half-extents: sizeX 1 and sizeY 0.5 give a 2 by 1 quad centred on
        /// the origin at z 0.01.
        /// </summary>
        public static Mesh createPlaneMesh(BaseObject targetObject, float sizeX, float sizeY) {
            var obj = targetObject._sys_getViewObject();
            obj.AddComponent<MeshRenderer>();
            var mf = obj.AddComponent<MeshFilter>();
            obj.AddComponent<MeshCollider>();
            var mesh = getMesh();
            mesh.name = "Scripted_Plane_New_Mesh";

            // Corners run bottom-left, bottom-right, top-right, top-left, and the UVs below map
            // them in that order to the texture's 0..1 corners.
            var vertices = new[] {
                new Vector3(-sizeX, -sizeY, 0.01f),
                new Vector3(sizeX, -sizeY, 0.01f),
                new Vector3(sizeX, sizeY, 0.01f),
                new Vector3(-sizeX, sizeY, 0.01f)
            };

            mesh.vertices = vertices;

            var uv = new[] {
                Vector2.zero,
                new Vector2(1, 0),
                Vector2.one,
                new Vector2(0, 1),
            };

            mesh.uv = uv;

            // Two triangles split the quad along its 0-2 diagonal, wound clockwise as seen by a
            // camera looking along +z, which Unity renders as the front face.
            var tris = new[] {
                0, 2, 1,
                0, 3, 2
            };

            mesh.triangles = tris;
            mesh.RecalculateNormals();

            mf.mesh = mesh;

            // Returns the mesh to the pool when targetObject is destroyed, so callers need not
            // free it themselves.
            targetObject.addDestroyHandler(new HookHandler(() => {
                freeMesh(mesh);
            }), null);

            return mesh;
        }

        /// <summary>
        /// Same quad as createPlaneMesh with equal half-extents; size 1 gives a 2 by 2 square. No
        /// components or destroy hook are added, so the caller must pass the mesh to freeMesh.
        /// </summary>
        public static Mesh createSquareMesh(float size = 1f) {
            var mesh = getMesh();
            mesh.name = "Scripted_Plane_New_Mesh";

            var vertices = new[] {
                new Vector3(-size, -size, 0.01f),
                new Vector3(size, -size, 0.01f),
                new Vector3(size, size, 0.01f),
                new Vector3(-size, size, 0.01f)
            };

            mesh.vertices = vertices;

            var uv = new[] {
                new Vector2(0, 0),
                new Vector2(1, 0),
                new Vector2(1, 1),
                new Vector2(0, 1),
            };

            mesh.uv = uv;

            var tris = new[] {
                0, 2, 1,
                0, 3, 2
            };

            mesh.triangles = tris;
            mesh.RecalculateNormals();

            return mesh;
        }

        /// <summary>
        /// Appends numOfPoints points, starting at the top (0, radius) and turning 360/numOfPoints
        /// degrees counterclockwise each time. With 4 points and radius 1 it adds (0,1), (-1,0),
        /// (0,-1), (1,0).
        /// </summary>
        public static List<Vector3> createCircleMeshVertexes(int numOfPoints, float radius, List<Vector3> vertexList) {

            float step = 360f / numOfPoints;
            Quaternion quat = Quaternion.Euler(0.0f, 0.0f, step);
            vertexList.Add(new Vector3(0f, radius, 0f));
            for (int i = 0; i < (numOfPoints - 1) ; i++) {
                vertexList.Add(quat * vertexList[vertexList.Count - 1]);
            }

            return vertexList;
        }

        /// <summary>
        /// Builds a triangle fan around centre vertex 0, giving numOfPoints triangles and
        /// numOfPoints + 2 vertices. With 4 points the last vertex (index 5) lands back on (0,
        /// radius), repeating vertex 1 to close the ring. The mesh gets no normals or UVs.
        /// </summary>
        public static Mesh createCircleMesh(int numOfPoints, float radius) {

            float step = 360f / numOfPoints;
            var quat = Quaternion.Euler(0.0f, 0.0f, step);
            var vertexList = new List<Vector3>();
            var triangles = new List<int>();

            vertexList.Add(Vector3.zero);
            vertexList.Add(new Vector3(0f, radius, 0f));
            vertexList.Add(quat * vertexList[1]);
            
            triangles.Add(0);
            triangles.Add(2);
            triangles.Add(1);

            // Each triangle (0, new, previous) is added before its new vertex, so vertexList.Count
            // is the index the next vertex will take.
            for (var i = 0; i < (numOfPoints - 1) ; i++) {
                triangles.Add(0);
                triangles.Add(vertexList.Count);
                triangles.Add(vertexList.Count - 1);

                vertexList.Add(quat * vertexList[vertexList.Count - 1]);
            }
            
            var mesh = getMesh();

            mesh.name = "circle.mesh";
            mesh.vertices = vertexList.ToArray();
            mesh.triangles = triangles.ToArray();

            return mesh;
        }

        #region [==========CIRCLE_SECTOR==========]

        /// <summary>
        /// Turns two segment orientations into an arc starting 90 degrees before A and ending 90
        /// degrees after B, and returns its sweep. For A 0 and B 90, a0 becomes 270 and a1 becomes
        /// 180, pushed to 540, so the sweep is 270.
        /// </summary>
        private static float calculateAngles(float orientationA, float orientationB, out float a0, out float a1) {
            a0 = orientationA - 90;
            a1 = orientationB + 90;

            if (a0 < 0) {
                a0 = a0 + 360f;
            }

            if (a0 > a1) {
                a1 = a1 + 360f;
            }

            return a1 - a0;
        }

        /// <summary>
        /// vAB and vBC both point into corner b: one runs from a, the other from c.
        /// </summary>
        public static void createRoundCornerPoints(Vector2 a, Vector2 b, Vector2 c, float radius,
                int numOfPoints, List<Vector2> sectorList, bool isometric) {

            //AB
            var vAB = b - a;
            //BC
            var vBC = b - c;

            //orientation of segments
            var orientationAB = SegmentsMath.orientationDegPositive(vAB);
            var orientationBC = SegmentsMath.orientationDegPositive(vBC);

            var sectorAngle = calculateAngles(orientationAB, orientationBC, out var startAngle, out var endAngle);
            // Sweeps above 360 are folded back into a single turn.
            if (sectorAngle > 360)
                sectorAngle -= 360;

            // A sweep over 180 would take the long way round. Swapping the orientations gives the
            // short arc: the 270 example becomes 90. Reversing the list afterwards keeps the
            // points in their first order.
            var isStraight = sectorAngle > 180;

            if (isStraight) {
                var oh = orientationAB;
                orientationAB = orientationBC;
                orientationBC = oh;
                sectorAngle = calculateAngles(orientationAB, orientationBC, out startAngle, out endAngle);
            }

            // The enlarged radius also sets the centre distance below, so the arc moves as well as
            // grows.
            if (isometric && sectorAngle < 90) radius *= 4f;

            // The reverse and the shift loop act on the whole of sectorList, including points it
            // held before this call.
            createCircleSectorMeshVertexes(startAngle, sectorAngle, numOfPoints, radius, sectorList);

            if (isStraight) {
                sectorList.Reverse();
            }

            var vAngle = Vector2.Angle(vAB, vBC) / 2f * Mathf.Deg2Rad;
            // This is the distance from b to the centre of a circle touching both segments. For a
            // right angle the half-angle is 45 degrees, so len = radius / 0.707, about 1.41 ×
            // radius.
            var len = radius / Mathf.Sin(vAngle);

            // The sum of the two directions runs along the bisector toward b, so b - cBMid lies
            // inside the corner. Each arc point, built around the origin, is moved onto that
            // centre.
            var cBMid = (vAB.normalized + vBC.normalized).normalized * len;
            for (var i = 0; i < sectorList.Count; i++) {
                var item = sectorList[i];
                item += b - cBMid;
                sectorList[i] = item;
            }
        }

        /// <summary>
        /// step = sectorAngle / (numOfPoints - 1), so the first and last points land exactly on the
        /// arc's ends. Start 0, sweep 90, 3 points with radius r gives (r,0), the 45-degree point,
        /// and (0,r).
        /// </summary>
        public static List<Vector2> createCircleSectorMeshVertexes(float startAngle, float sectorAngle
                , int numOfPoints, float radius, List<Vector2> vertexList) {

            var numOfSectors = numOfPoints-1;
            float step = sectorAngle / numOfSectors;
                        
            var quatStart = Quaternion.Euler(0.0f, 0.0f, startAngle);
            var quat = Quaternion.Euler(0.0f, 0.0f, step);
            var v0 = quatStart * new Vector3(radius, 0f, 0f);
            
            vertexList.Add(v0);
            for (int i = 0; i < numOfSectors; i++) {
                var v = quat * (Vector3)vertexList[vertexList.Count - 1];
                vertexList.Add(v);
            }

            return vertexList;
        }

        /// <summary>
        /// Fan around centre vertex 0 with numOfPoints rim vertices and numOfPoints - 1 triangles.
        /// The loop runs once fewer than in createCircleMesh because vertex 2 is already placed,
        /// and the open arc needs no closing vertex.
        /// </summary>
        public static Mesh createCircleSectorMesh(float startAngle, float sectorAngle, int numOfPoints, float radius) {
            var numOfSectors = numOfPoints-1;
            float step = sectorAngle / numOfSectors;
                        
            var quatStart = Quaternion.Euler(0.0f, 0.0f, startAngle);
            var quat = Quaternion.Euler(0.0f, 0.0f, step);
            var vertexList = new List<Vector3>();
            var triangles = new List<int>();

            vertexList.Add(Vector3.zero);
            var v0 = quatStart * new Vector3(radius, 0f, 0f);
            vertexList.Add(v0);
            vertexList.Add(quat * vertexList[1]);
            
            triangles.Add(0);
            triangles.Add(2);
            triangles.Add(1);

            for (int i = 0; i < numOfSectors - 1; i++) {
                triangles.Add(0);
                triangles.Add(vertexList.Count);
                triangles.Add(vertexList.Count - 1);

                vertexList.Add(quat * vertexList[vertexList.Count - 1]);
            }
            
            var mesh = getMesh();


            mesh.name = "circle.mesh";
            mesh.vertices = vertexList.ToArray();
            mesh.triangles = triangles.ToArray();
            
            return mesh;
        }
        
        #endregion
    }
}
