/*
 * A filled polygon drawn as a mesh from an ordered outline of points in local coordinates;
 * consecutive points are joined and the last point joins back to the first. Editing methods change
 * the point list and refresh a bounding box. The mesh, collider and editor gizmo lines are rebuilt
 * only in onApplyModifications, which triangulates the outline. Queries cover point-in-polygon
 * tests with and without the object's rotation and scale, nearest-edge distances and overlap
 * between outlines. Points persist as a "points" array of x/y values, and reading them back
 * rebuilds the mesh.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Vector2 = UnityEngine.Vector2;
using App;
using ni.animation.mesh;
using ni.game.based;
using ni.serialization;
using ni.utils.draw;
using ni.utils.math;
using ni.utils.math.triangulation;
using ni.utils.material;
using ni.utils.mesh;

namespace ni.ui.controls {
    // отрисовка меша по точкам
    public class MeshPolygon : MeshAnimator {
        /// <summary>
        /// Outline in drawing order. setPoints makes the caller's list this storage, and
        /// getPolyPoints hands it out live.
        /// </summary>
        private List<PolyPoint> myPolyPoints = new List<PolyPoint>();

        private Color myLinesColor = Color.black; // цвет линий
        public void setGizmoLinesColor(Color color) {
            myLinesColor = color;
        }

        /// <summary>
        /// Reused buffers. The first holds the original corners during roundCorners; the second
        /// receives transformed points in containsPointNotIgnoreTransform, so each call overwrites
        /// the previous result.
        /// </summary>
        private readonly List<PolyPoint> myPolyPointsCache = new List<PolyPoint>();
        private readonly List<Vector2> myCachePoints = new List<Vector2>();

        protected Color myBorderColor = Color.white;
        protected Line myBorder;
        
        /// <summary>
        /// Read only in editor mode by onApplyModifications, which creates or destroys the per-edge
        /// lines; toggling it has no effect until the mesh is rebuilt.
        /// </summary>
        public bool ShowGizmoLines { get; set; } = false;

        /// <summary>
        /// The shader is set once because the mesh is refilled at runtime. Clearing the mesh drops
        /// any geometry left from an earlier use of the object; it is then rebuilt from the points.
        /// </summary>
        public override void onObjectCreated() {
            base.onObjectCreated();
            // т.к. динамически наполняемый мешь - шейдер можно назначить сразу и никогда не нужно будет менять, т.к. после смерти объект улетает в кэш
            _sys_getViewObject().GetComponent<MeshRenderer>().material.shader = MaterialUtils.shaderHSBA;
            Mesh mesh = getMesh();
            if (mesh != null) {
                mesh.Clear();
            }
            // The points read from the description (before this) get their mesh and collider back.
            applyModifications();
        }

        /// <summary>
        /// The fill alpha changes only when a renderer holder exists. If a border has been drawn,
        /// it is recoloured with its stored colour and the same alpha through Line's material pool.
        /// </summary>
        public override void setAlpha(float value) {
            if (rendererHolder != null) {
                alpha = value;
                updateShader();
            }
            if (myBorder != null) {
                float alpha = value;
                myBorder.setColor(myBorderColor, alpha);
            }
        }

        protected override void onDestroyEvent() {
            removeRubberSquares();
            base.onDestroyEvent();
        }

        /// <summary>
        /// Bounds of the points, refreshed by calculateAABB; containsPoint uses them to reject
        /// points early.
        /// </summary>
        private Vector2 myMin;
        private Vector2 myMax;

        public int getIndex(PolyPoint polyPoint) {
            return myPolyPoints.IndexOf(polyPoint);
        }

        // только относительные точки
        public bool containsPoint(Vector2 p) {
            if (p.x < myMin.x || p.x > myMax.x || p.y < myMin.y || p.y > myMax.y) {
                return false;
            }

            int polyPointsCount = myPolyPoints.Count;
            bool isInside = false;

            for (int i = 0, j = (polyPointsCount - 1); i < polyPointsCount; j = i++) {
                Vector2 p0 = myPolyPoints[i].Position;
                if (p0 == p) {
                    return true; // точка на ребре => принадлежит
                }

                Vector2 p1 = myPolyPoints[j].Position;
                if (((p0.y > p.y) != (p1.y > p.y)) &&
                    (p.x < (p1.x - p0.x) * (p.y - p0.y) / (p1.y - p0.y) + p0.x)) {
                    isInside = !isInside;
                }
            }
            return isInside;
        }

        /// <summary>
        /// p must be relative to the object's position but in rotated and scaled space, because the
        /// outline is rotated and scaled with no translation before the same even-odd test. There
        /// is no bounding-box shortcut here.
        /// </summary>
        public bool containsPointNotIgnoreTransform(Vector2 p) {
            // учитывает трансформацию (скейл + поворот) мешей
            List<Vector2> absolutePoints = getAbsolutePointsAsVector2(myCachePoints); // учитывает трансформацию
            int absolutePointsCount = absolutePoints.Count;
            bool isContains = false;
            for (int i = 0, j = (absolutePointsCount - 1); i < absolutePointsCount; j = i++) {
                Vector2 p0 = absolutePoints[i];
                if (p0 == p) {
                    return true; // точка на ребре => принадлежит
                }

                Vector2 p1 = absolutePoints[j];
                if (((p0.y > p.y) != (p1.y > p.y)) &&
                    (p.x < (p1.x - p0.x) * (p.y - p0.y) / (p1.y - p0.y) + p0.x)) {
                    isContains = !isContains;
                }
            }
            if (isContains) {
                return true;
            }
            return false;
        }

        
        /// <summary>
        /// Clears the caller's list, then fills it with local positions and returns it.
        /// </summary>
        public List<Vector2> getPointsAsVector2(List<Vector2> result) {
            result.Clear();
            for (int i = 0, length = myPolyPoints.Count; i < length; i++) {
                result.Add(myPolyPoints[i].Position);
            }
            return result;
        }
        
        /// <summary>
        /// Each point is rotated by the transform's z angle, then multiplied componentwise by
        /// lossyScale, then shifted by deltaPosition. Because rotation comes first, a non-uniform
        /// scale stretches the already rotated shape along x and y.
        /// </summary>
        public List<Vector2> getAbsolutePointsAsVector2(List<Vector2> result, Vector2 deltaPosition = default) {
            Transform transform1 = transform;
            Vector2 scale = (Vector2)transform1.lossyScale;
            float angle = transform1.eulerAngles.z;
            int pointsCount = myPolyPoints.Count;
            result.Clear();
            for (int i = 0; i < pointsCount; i++) {
                result.Add(NIMathUtils.rotateVector2(myPolyPoints[i].Position, angle) * scale + deltaPosition);
            }
            return result;
        }

        /// <summary>
        /// With no points the box stays inverted (min at float.MaxValue, max at float.MinValue), so
        /// containsPoint then returns false for every point.
        /// </summary>
        private void calculateAABB() {
            myMin.Set(float.MaxValue, float.MaxValue);
            myMax.Set(float.MinValue, float.MinValue);

            for (int i = myPolyPoints.Count - 1; i >= 0; i--) {
                Vector2 pos = myPolyPoints[i].Position;
                if (myMin.x > pos.x) {
                    myMin.x = pos.x;
                }

                if (myMax.x < pos.x) {
                    myMax.x = pos.x;
                }

                if (myMin.y > pos.y) {
                    myMin.y = pos.y;
                }

                if (myMax.y < pos.y) {
                    myMax.y = pos.y;
                }
            }
        }

        /// <summary>
        /// Keeps a reference to the given list rather than a copy, so the caller's later changes
        /// alter the outline without refreshing the bounds. Like every point edit here, it leaves
        /// the mesh unchanged until onApplyModifications.
        /// </summary>
        public void setPoints(List<PolyPoint> points) {
            myPolyPoints = points;
            calculateAABB();
        }

        public void addPoints(List<PolyPoint> points) {
            for (int i = 0; i < points.Count; i++) {
                myPolyPoints.Add(points[i]);
            }
            calculateAABB();
        }
        
        public void addPoint(PolyPoint point) {
            myPolyPoints.Add(point);
            calculateAABB();
        }

        public IReadOnlyList<PolyPoint> getPolyPoints() {
            return myPolyPoints;
        }

        /// <summary>
        /// The first two points are appended as given. A third point collinear with them is
        /// refused: null comes back and nothing is added. For the orientation coded 2, the first
        /// two points are swapped before appending, so a three-point outline never keeps that
        /// orientation. From the fourth point on, the point goes after the nearest segment; if that
        /// makes the outline cross itself, it moves to the alternative index findNearestSegment
        /// reported.
        /// </summary>
        public PolyPoint insertPoint(Vector2 point) {
            if (myPolyPoints.Count < 2) {
                PolyPoint polyPoint1 = new PolyPoint(point);
                myPolyPoints.Add(polyPoint1);
                calculateAABB();
                return polyPoint1;
            }

            if (myPolyPoints.Count == 2) {
                int orientation = SegmentsMath.orientation(myPolyPoints[0].Position, myPolyPoints[1].Position, point);
                if (orientation == 0) {
                    return null;
                }

                if (orientation == 2) {
                    PolyPoint tmp = myPolyPoints[0];
                    myPolyPoints[0] = myPolyPoints[1];
                    myPolyPoints[1] = tmp;
                }

                PolyPoint polyPoint2 = new PolyPoint(point);
                myPolyPoints.Add(polyPoint2);
                calculateAABB();
                return polyPoint2;
            }

            if (myPolyPoints.Count >= 3) {
                PolyPoint polyPoint3 = new PolyPoint(point);

                int index2;
                int index = SegmentsMath.findNearestSegment(myPolyPoints, point, true, out index2);
                _addPoint(index, polyPoint3);

                if (!valid()) {
                    myPolyPoints.Remove(polyPoint3);
                    _addPoint(index2, polyPoint3);
                }

                calculateAABB();
                return polyPoint3;
            }
            return null;
        }

        /// <summary>
        /// Puts the point right after index, between that point and its successor. For the last
        /// index the successor is point 0 on the closing edge, and the point is appended.
        /// </summary>
        private void _addPoint(int index, PolyPoint polyPoint) {
            if (index == myPolyPoints.Count - 1) {
                myPolyPoints.Add(polyPoint);
            }
            else {
                myPolyPoints.Insert(index + 1, polyPoint);
            }
        }

        public void removePoints() {
            myPolyPoints.Clear();
            calculateAABB();
        }

        /// <summary>
        /// Keeps at least a triangle: with three or fewer points nothing is removed and false comes
        /// back.
        /// </summary>
        public bool removePoint(PolyPoint polyPoint) {
            if (myPolyPoints.Count > 3) {
                myPolyPoints.Remove(polyPoint);
                calculateAABB();
                return true;
            }
            return false;
        }

        public int getPointsCount() {
            return myPolyPoints.Count;
        }

        public PolyPoint getPoint(int index) {
            return myPolyPoints[index];
        }

        /// <summary>
        /// Destroys the RubberSquare of each point that has one and clears the reference; the
        /// points themselves stay.
        /// </summary>
        public void removeRubberSquares() {
            for (int i = 0; i < myPolyPoints.Count; i++) {
                PolyPoint polyPoint = myPolyPoints[i];
                if (polyPoint.RubberSquare != null) {
                    polyPoint.RubberSquare.destroy();
                    polyPoint.RubberSquare = null;
                }
            }
        }

        /// <summary>
        /// Index triple that replaces the old triangles before new vertices are assigned in
        /// onApplyModifications.
        /// </summary>
        static readonly int[] oneTriangle = new[]{0,1,2};
        /// <summary>
        /// Editor mode shows the gizmo lines in color, sets the fill alpha to 0.2 and sets RGBT to
        /// the colour at full alpha. Leaving it hides the lines and makes the fill fully
        /// transparent. The lines follow only on the next onApplyModifications.
        /// </summary>
        public virtual void setEditorMode(bool editorMode, Color color) {
            if (editorMode) {
                ShowGizmoLines = true;
                setGizmoLinesColor(color); // изменяем цвет линий в edit_mode
                setAlpha(0.2f);
                RGBT = new Vector4(color.r, color.g, color.b, 1f);
            } else {
                ShowGizmoLines = false;
                setAlpha(0f);
            }
        }

        /// <summary>
        /// Checks that no two non-adjacent edges cross, and three or fewer points always pass. With
        /// five points, edge 0-1 is tested against 2-3 and 3-4, and edge 1-2 against 3-4. The
        /// closing edge 4-0 is tested against 1-2 and 2-3, while edges sharing a point are skipped.
        /// A failure is logged with the indices.
        /// </summary>
        public bool valid() {
            if (myPolyPoints.Count <= 3) {
                return true;
            }

            Vector2 p0 = myPolyPoints[myPolyPoints.Count - 1].Position;
            Vector2 p1 = myPolyPoints[0].Position;
            for (int x = 0; x < myPolyPoints.Count - 1; x++) {
                Vector2 p2 = myPolyPoints[x].Position;
                Vector2 p3 = myPolyPoints[x + 1].Position;

                for (int y = x + 2; y < myPolyPoints.Count - 1; y++) {
                    Vector2 p4 = myPolyPoints[y].Position;
                    Vector2 p5 = myPolyPoints[y + 1].Position;

                    if (SegmentsMath.isIntersected(p2, p3, p4, p5)) {
                        Debug.LogError("1 invalid: " + x + " " + y);
                        return false;
                    }
                }

                if (x > 0 && x < myPolyPoints.Count - 2 &&
                    SegmentsMath.isIntersected(p2, p3, p0, p1)) {
                    Debug.LogError("2 invalid: " + x + " " + myPolyPoints.Count);
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Treats the points as an open chain: each edge is tested against every later non-adjacent
        /// edge, and there is no closing edge from the last point to the first.
        /// </summary>
        public static bool hasIntersectedSegments(List<PolyPoint> polyPoints) {
            for (int x = 0; x < polyPoints.Count - 1; x++) {
                Vector2 p2 = polyPoints[x].Position;
                Vector2 p3 = polyPoints[x + 1].Position;

                for (int y = x + 2; y < polyPoints.Count - 1; y++) {
                    Vector2 p4 = polyPoints[y].Position;
                    Vector2 p5 = polyPoints[y + 1].Position;

                    if (SegmentsMath.isIntersected(p2, p3, p4, p5)) {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Tests segment p0-p1 against the chain's edges from point 0 up to the edge ending at the
        /// second-to-last point; the edge ending at the last point is not tested.
        /// </summary>
        public static bool hasIntersectedSegments(List<PolyPoint> polyPoints, Vector2 p0, Vector2 p1) {
            for (int x = 0; x < polyPoints.Count - 2; x++) {
                Vector2 p2 = polyPoints[x].Position;
                Vector2 p3 = polyPoints[x + 1].Position;

                if (SegmentsMath.isIntersected(p0, p1, p2, p3)) {
                    return true;
                }
            }

            return false;
        }


        /// <summary>
        /// проверка пересечения рёбер
        /// </summary>
        public static bool hasIntersectedSegments(List<Vector2> meshPoints1, List<Vector2> meshPoints2) {
            // Vertices are compared rather than edges. The result is true when a vertex of either
            // list is found inside the other outline or equal to one of its vertices, checked in
            // both directions.
            return _hasIntersectedSegments(meshPoints1, meshPoints2) || _hasIntersectedSegments(meshPoints2, meshPoints1);
        }

        /// <summary>
        /// Runs the vertices of meshPoints2 through the same crossing test as containsPoint,
        /// against meshPoints1 as a closed outline, and stops at the first hit.
        /// </summary>
        private static bool _hasIntersectedSegments(List<Vector2> meshPoints1, List<Vector2> meshPoints2) {
            int meshPoints1Count = meshPoints1.Count;
            bool isContains = false;
            for (int i = 0; i < meshPoints2.Count; i++) {
                Vector2 p = meshPoints2[i];
                for (int i0 = 0, i1 = meshPoints1Count - 1; i0 < meshPoints1Count; i1 = i0++) {
                    Vector2 p0 = meshPoints1[i0];
                    if (p0 == p) {
                        return true; // точка на ребре => принадлежит
                    }

                    Vector2 p1 = meshPoints1[i1];
                    if (((p0.y > p.y) != (p1.y > p.y)) &&
                        (p.x < (p1.x - p0.x) * (p.y - p0.y) / (p1.y - p0.y) + p0.x)) {
                        isContains = !isContains;
                    }
                }
                if (isContains) {
                    return true;
                }
            }

            return false;
        }


        /// <summary>
        /// Moves the point along the perpendicular to the nearest edge by a length equal to its
        /// distance plus 0.001. For example, at distance 0.5 it moves 0.501 toward the
        /// edge, which takes it just past the rim.
        /// </summary>
        public Vector2 getPointOutsideRim(Vector2 point) {
            Vector2 p0;
            Vector2 p1;
            SegmentsMath.findNearestSegmentDistance(myPolyPoints, point, true, out p0, out p1);

            // If the point already lies on the nearest edge, the offset is zero, normalized stays
            // zero, and the point comes back unchanged.
            Vector2 offset = SegmentsMath.getSegmentPointFromPerpendicular(p0, p1, point) - point;

            float offsetMagnitude = offset.magnitude;
            offset = offset.normalized * (offsetMagnitude + 0.001f) + point; // толкаем точку от движения
            return offset;
        }

        public float getEdgeSqrDistance(Vector2 pos) {
            return SegmentsMath.findNearestSegmentSqrDistance(myPolyPoints, pos, true);
        }

        public float getEdgeDistance(Vector2 pos) {
            return SegmentsMath.findNearestSegmentDistance(myPolyPoints, pos, true);
        }

        /// <summary>
        /// Needs drawBorder to have run first; before that there is no border Line.
        /// </summary>
        public void setBorderColor(Color borderColor, float alpha = 1f) {
            myBorder.setColor(borderColor, alpha);
        }

        public void setBorderWidth(float width) {
            LineRenderer lineRenderer = myBorder.getLineRenderer();
            lineRenderer.startWidth = width;
            lineRenderer.endWidth = width;
        }

        /// <summary>
        /// Creates a new Line child and copies the current outline into it as a closed loop, 0.08
        /// wide, in local space. The positions are a snapshot: nothing in this class moves the
        /// border afterwards.
        /// </summary>
        public void drawBorder(Color borderColor, float alpha) {
            myBorderColor = borderColor;
            myBorder = createObject<Line>();
            myBorder.setColor(myBorderColor, alpha);
            LineRenderer lineRenderer = myBorder.getLineRenderer();
            lineRenderer.useWorldSpace = false;
            Transform borderTransform = myBorder.transform;
            borderTransform.SetParent(transform);
            borderTransform.localPosition = default;
            borderTransform.localScale = Vector3.one;

            Vector2 borderOffset = default;
            lineRenderer.positionCount = myPolyPoints.Count;
            lineRenderer.startWidth = 0.08f;
            lineRenderer.endWidth = 0.08f;
            lineRenderer.loop = true;
            for (int i = 0; i < myPolyPoints.Count; i++) {
                PolyPoint point = myPolyPoints[i];
                lineRenderer.SetPosition(i, new Vector3(point.Position.x + borderOffset.x, point.Position.y + borderOffset.y));
            }
        }

        /// <summary>
        /// Fewer than three points cannot form a triangle, so this return leaves the previous mesh
        /// and gizmo lines in place.
        /// </summary>
        protected override void onApplyModifications() {
            if (myPolyPoints.Count < 3) {
                return;
            }
            calculateAABB();

            List<Vector2> points = new List<Vector2>(myPolyPoints.Count);

            for (int i = 0; i < myPolyPoints.Count; i++) {
                PolyPoint polyPoint = myPolyPoints[i];
                points.Add(polyPoint.Position);

                // Each point owns the gizmo line for the edge that starts at it, and the last
                // point's edge wraps to point 0. Lines are created once, parented in local space
                // and reused, then destroyed when gizmos are turned off.
                if (GameContext.EditorMode) {
                    if (ShowGizmoLines) {
                        LineRenderer lineRenderer = polyPoint.LineRenderer;
                        if (lineRenderer == null) {
                            lineRenderer = DrawUtils.createLine(default, default);
                            lineRenderer.useWorldSpace = false;
                            lineRenderer.material = new Material(MaterialUtils.shaderUnlitColor);

                            Transform tr = lineRenderer.transform;
                            tr.SetParent(transform);
                            tr.localPosition = default;
                            tr.localScale = Vector3.one;
                            polyPoint.LineRenderer = lineRenderer;
                        }
                        lineRenderer.material.color = myLinesColor;
                        int nextIndex = i + 1;
                        if (nextIndex == myPolyPoints.Count) {
                            nextIndex = 0;
                        }

                        Vector2 next = myPolyPoints[nextIndex].Position;
                        lineRenderer.startWidth = 0.02f;
                        lineRenderer.endWidth = 0.02f;
                        Vector2 borderOffset = default;
                        lineRenderer.SetPosition(0, new Vector3(polyPoint.Position.x + borderOffset.x, polyPoint.Position.y + borderOffset.y));
                        lineRenderer.SetPosition(1, new Vector3(next.x + borderOffset.x, next.y + borderOffset.y));
                    } else if (polyPoint.LineRenderer != null) {
                        staticDestroy(polyPoint.LineRenderer);
                        polyPoint.LineRenderer = null;
                    }
                }
            }
 
            int[] triangles = Triangulator.triangulate(points);
            Vector3[] vertices = new Vector3[points.Count];

            for (int i = 0; i < vertices.Length; i++) {
                vertices[i] = new Vector3(points[i].x, points[i].y, 0);
            }

            Mesh mesh = getMesh();

            // Unity rejects a vertex array shorter than the highest index in the current
            // triangles, so shrinking from 8 to 5 points would leave old triangles pointing past
            // the new array. Setting the triangles to 0,1,2 first stays valid for any array of
            // three or more vertices, which the early return guarantees.
            if (mesh.vertices.Length != 0) {
                mesh.triangles = oneTriangle;
            }
            mesh.vertices = vertices;
            mesh.triangles = triangles;
            mesh.RecalculateNormals();
            mesh.RecalculateBounds();

            getCollider();
            MeshFilter meshFilter = _sys_getViewObject().GetComponent<MeshFilter>();
            MeshCollider meshCollider = _sys_getViewObject().GetComponent<MeshCollider>();

            // The filter and the collider both get this same mesh; reassigning sharedMesh makes
            // the collider use the new geometry.
            meshFilter.mesh = mesh;
            meshCollider.sharedMesh = mesh;

            updateShader();
            updateSequenceFrames(mesh);
        }
        
        /// <summary>
        /// Copies the rebuilt vertices and UVs only into sequences that have exactly one frame;
        /// sequences with several frames are left unchanged.
        /// </summary>
        private void updateSequenceFrames(Mesh mesh) {
            for (int i = 0; i < mySequences.size(); i++) {
                if (mySequences.get(i).myFrames.Length == 1) {
                    // бывают RCL с несколькими sequence, в которых только один Frame. Тогда нужно обновить fram-ы тоже
                    Frame frame = mySequences.get(i).myFrames[0];
                    frame.vertices = mesh.vertices;
                    frame.uv = mesh.uv;
                }
            }
        }

        /// <summary>
        /// Only positions are written; rubber squares and gizmo lines are not saved, and
        /// unSerializeExtra builds fresh points from these values.
        /// </summary>
        public override void serializeExtra(JsonSerializer serializer) {
            JsonSerializer.Array array = serializer.addArray("points");
            for (int i = 0; i < myPolyPoints.Count; i++) {
                PolyPoint polyPoint = myPolyPoints[i];
                JsonSerializer serializer1 = array.addItem();
                serializer1.add("x", polyPoint.Position.x);
                serializer1.add("y", polyPoint.Position.y);
            }
        }

        /// <summary>
        /// The points read replace the existing ones (serializeExtra writes them all). If the
        /// "points" array is absent, nothing changes and the mesh is not rebuilt.
        /// </summary>
        public override void unSerializeExtra(JsonSerializer serializer) {
            JsonSerializer.Array array = serializer.getJsonSerializerArray("points");
            if (array != null) {
                myPolyPoints.Clear();
                for (int i = 0; i < array.size(); i++) {
                    JsonSerializer serializer1 = array.getItem(i);
                    PolyPoint point = new PolyPoint(new Vector2(serializer1.getFloat("x"), serializer1.getFloat("y")));
                    myPolyPoints.Add(point);
                }
                applyModifications();
            }
        }

        /// <summary>
        /// Arc resolution passed to MeshUtils.createRoundCornerPoints for each corner.
        /// </summary>
        private const int pointsInCircleSector = 12;

        /// <summary>
        /// A negative winding sum reverses the list, so every outline is rounded with the same
        /// winding. The cache keeps the original corners. Interior corners go from the end toward
        /// index 1, so replacing corner i with arc points shifts only points after it, and the
        /// indices still to visit stay correct. The last corner did move, so its index is found
        /// with IndexOf; corner 0 comes last and never moves. An empty outline throws, and the mesh
        /// is not rebuilt here.
        /// </summary>
        public void roundCorners(float radius, bool isometric) {
            float summ = 0;
            for (int i = 0, size = myPolyPoints.Count - 1; i < size; i++) {
                summ += SegmentsMath.getClockwiseChecker(myPolyPoints[i].Position, myPolyPoints[i+1].Position);
            }
            summ += SegmentsMath.getClockwiseChecker(myPolyPoints[myPolyPoints.Count - 1].Position, myPolyPoints[0].Position);
            if (summ < 0) {
                myPolyPoints.Reverse();
            }
            
            myPolyPointsCache.Clear();
            for(int i = 0, size = myPolyPoints.Count; i < size; i++) {
                myPolyPointsCache.Add(myPolyPoints[i]);
            }
            List<Vector2> circleSectorMeshVertexes = new List<Vector2>(pointsInCircleSector);
            for (int i = myPolyPointsCache.Count - 2; i >= 1; i--) {
              
                PolyPoint a = myPolyPointsCache[i-1];
                PolyPoint b = myPolyPointsCache[i];
                PolyPoint c = myPolyPointsCache[i+1];
                
                roundCorner(a.Position, b.Position, c.Position, i, radius, circleSectorMeshVertexes, isometric);
            }

            int bIndex = myPolyPoints.IndexOf(myPolyPointsCache[myPolyPointsCache.Count - 1]);
            roundCorner(myPolyPointsCache[myPolyPointsCache.Count - 2].Position,
                        myPolyPointsCache[myPolyPointsCache.Count - 1].Position,
                        myPolyPointsCache[0].Position, bIndex, radius, circleSectorMeshVertexes, isometric);
            
            roundCorner(myPolyPointsCache[myPolyPointsCache.Count - 1].Position,
                        myPolyPointsCache[0].Position,
                        myPolyPointsCache[1].Position, 0, radius, circleSectorMeshVertexes, isometric);
        }

        /// <summary>
        /// Replaces the point at bIndex with the arc points in order, so 12 arc points grow the
        /// outline by 11. An empty result leaves the corner sharp. The buffer is cleared for the
        /// next corner.
        /// </summary>
        private void roundCorner(Vector2 a, Vector2 b, Vector2 c, int bIndex, float radius, List<Vector2> circleSectorMeshVertexes, bool isometric) {
            MeshUtils.createRoundCornerPoints(a, b, c, radius, pointsInCircleSector, circleSectorMeshVertexes, isometric);
            if (circleSectorMeshVertexes.Count == 0) {
                return;
            }
                    
            myPolyPoints.RemoveAt(bIndex);
            for(int j = 0; j < circleSectorMeshVertexes.Count; j++) {
                myPolyPoints.Insert(bIndex + j, new PolyPoint(circleSectorMeshVertexes[j]));
            }
            circleSectorMeshVertexes.Clear();
        }
        
    }
}
