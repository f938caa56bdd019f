/*
 * Keeps an editable polyline of PolyPoints that links terrain. It is drawn through the inherited
 * line renderer and hit-tested through a MeshCollider baked from that renderer. Points arrive
 * through addPolypoints, insertPoint or unSerializeExtra. onApplyModifications copies them into
 * the renderer and then refreshes the collider, which in editor mode also creates the two end
 * spots and re-runs testConnection. testConnection raycasts at each end point to find the terrain
 * layer it touches, and each end spot shows the result by frame. serializeExtra writes the class
 * name and the points, which the owning TerrainPolygons reads back to recreate this type.
 */
using System.Collections.Generic;
using App;
using ni.game.based;
using ni.utils.colliders;
using UnityEngine;

namespace ni.ui.controls
{
    public class TerrainConnector: Line, ITerrainPart
    {
        /// <summary>
        /// Line width applied to both ends of the renderer when points are loaded in
        /// unSerializeExtra.
        /// </summary>
        protected const float WIDTH = 0.25f;

        public int getPointsCount()
        {
            return myPolyPoints.Count;
        }

        public void addPolypoints(List<PolyPoint> polyPoints)
        {
            myPolyPoints.AddRange(polyPoints);
        }

        /// <summary>
        /// Ordered path of the connector; index 0 and the last index are the two ends that
        /// testConnection checks.
        /// </summary>
        private readonly List<PolyPoint> myPolyPoints = new List<PolyPoint>();

        public PolyPoint getPoint(int index)
        {
            return myPolyPoints[index];
        }

        /// <summary>
        /// Editor-only markers for the first and last point; they stay null outside editor mode,
        /// and testSpot accepts a null spot.
        /// </summary>
        private Spot mySpotStart;
        private Spot mySpotFinish;

        public override void onObjectCreated()
        {
            base.onObjectCreated();
            // At creation the point list may still hold fewer than two points, in which case
            // createSpots does nothing and _updateCollider tries again later.
            createSpots();
        }

        private void createSpots()
        {
            if (GameContext.EditorMode && myPolyPoints.Count >= 2)
            {
                // Both spots are created together, so checking both for null means repeated calls
                // create them only once.
                if (mySpotStart == null && mySpotFinish == null)
                {
                    mySpotStart = addSpot(myPolyPoints[0]);
                    mySpotFinish = addSpot(myPolyPoints[myPolyPoints.Count - 1]);
                }
            }
        }

        /// <summary>
        /// Builds one spot child with a fixed size, white colour and frame 1, which is the frame
        /// testSpot uses for an end with no layer. The spot is placed at the point's position,
        /// local to this connector.
        /// </summary>
        private Spot addSpot(PolyPoint pp)
        {
            Spot spot = SpotClass.build("spot");
            spot.setup(0.2f, true);
            spot.rendererHolder.setColor(new Color(1, 1, 1, 1));
            spot.updateShader();
            spot.setFrame(1);
            addChild(spot, pp.Position, false);
            return spot;
        }

        /// <summary>
        /// Classifies point against segment p0-p1 by comparing squared distances with the squared
        /// segment length: -1 when it lies beyond the p0 end, 1 beyond the p1 end, 0 otherwise. For
        /// p0=(0,0) and p1=(2,0) the squared length is 4: (-3,0) gives 9 and 25, both above 4 and
        /// nearer p0, so -1; (3,0) gives 9 and 1, so 1; (1,1) gives 2 and 2, so 0.
        /// </summary>
        private int evaluateTwoPoints(Vector2 point, Vector2 p0, Vector2 p1)
        {
            float sqrMagnitude = (p0 - p1).sqrMagnitude;
            float sqrDistanceToP0 = (point - p0).sqrMagnitude;
            float sqrDistanceToP1 = (point - p1).sqrMagnitude;
            // Far from both ends, so the nearer end decides the side.
            if ((sqrDistanceToP0 > sqrMagnitude) && (sqrDistanceToP1 > sqrMagnitude))
            {
                if (sqrDistanceToP0 < sqrDistanceToP1)
                {
                    return -1;
                }
                return 1;
            }
            if ((sqrDistanceToP0 < sqrMagnitude) && (sqrDistanceToP1 > sqrMagnitude))
            {
                return -1;
            }
            if ((sqrDistanceToP0 > sqrMagnitude) && (sqrDistanceToP1 < sqrMagnitude))
            {
                return 1;
            }
            // Reached when both distances are within the length, or when a distance equals it
            // exactly.
            return 0;
        }

        /// <summary>
        /// Places a new point at the spot in the path nearest to it and returns the new PolyPoint,
        /// so the caller can later pass it to removePoint.
        /// </summary>
        public PolyPoint insertPoint(Vector2 point)
        {
            PolyPoint polyPoint = new PolyPoint(point);
            // With only two points there is one segment, so the side test alone chooses: before
            // the start, in between, or after the end.
            if (myPolyPoints.Count == 2)
            {
                switch (evaluateTwoPoints(point, myPolyPoints[0].Position, myPolyPoints[1].Position))
                {
                    case -1:
                        myPolyPoints.Insert(0, polyPoint);
                        break;

                    case 0:
                        myPolyPoints.Insert(1, polyPoint);
                        break;

                    case 1:
                        myPolyPoints.Add(polyPoint);
                        break;
                }
            }
            else
            {
                int secondSegmentIndex;
                // The returned index is used as the segment running from point segmentIndex to
                // point segmentIndex + 1.
                int segmentIndex = ni.utils.math.SegmentsMath.findNearestSegment(myPolyPoints, point, false, out secondSegmentIndex);
                // On the first segment, a point beyond the start becomes the new start; otherwise
                // it goes between the first two points.
                if (segmentIndex == 0)
                {
                    if (evaluateTwoPoints(point, myPolyPoints[0].Position, myPolyPoints[1].Position) == -1)
                    {
                        myPolyPoints.Insert(0, polyPoint);
                    }
                    else
                    {
                        myPolyPoints.Insert(1, polyPoint);
                    }
                }
                else if (segmentIndex == (myPolyPoints.Count - 2))
                {
                    if (evaluateTwoPoints(point, myPolyPoints[segmentIndex].Position, myPolyPoints[segmentIndex + 1].Position) == 1)
                    {
                        myPolyPoints.Add(polyPoint);
                    }
                    else
                    {
                        myPolyPoints.Insert(segmentIndex + 1, polyPoint);
                    }
                }
                else
                {
                    // Inner segments need no side test: the point always goes right after the
                    // segment's first point.
                    _addPoint(segmentIndex, polyPoint);
                }
            }
            return polyPoint;
        }

        /// <summary>
        /// Inserts after index, appending when index is the last position; with 4 points, index 1
        /// inserts at position 2.
        /// </summary>
        private void _addPoint(int index, PolyPoint polyPoint)
        {
            if (index == (myPolyPoints.Count - 1))
            {
                myPolyPoints.Add(polyPoint);
            }
            else
            {
                myPolyPoints.Insert(index + 1, polyPoint);
            }
        }

        /// <summary>
        /// Refuses to go below two points, so the path always keeps two ends for the spots and
        /// testConnection. Returns true whenever more than two points exist, whether or not the
        /// point was in the list.
        /// </summary>
        public bool removePoint(PolyPoint polyPoint)
        {
            if (myPolyPoints.Count > 2)
            {
                myPolyPoints.Remove(polyPoint);
                return true;
            }
            return false;
        }

        public bool valid()
        {
            return true;
        }

        protected override void onDestroyEvent()
        {
            // Per-point editor objects are released before the base destroy runs.
            removeRubberSquares();
            base.onDestroyEvent();
        }

        protected override void onApplyModifications()
        {
            // Nothing is drawn or collider-tested for fewer than two points.
            if (myPolyPoints.Count >= 2)
            {
                LineRenderer lineRenderer = getLineRenderer();
                lineRenderer.positionCount = myPolyPoints.Count;

                for (int index = 0; index < myPolyPoints.Count; index++)
                {
                    PolyPoint polyPoint = myPolyPoints[index];
                    lineRenderer.SetPosition(index, polyPoint.Position);
                }

                _updateCollider();
            }
        }

        /// <summary>
        /// Destroys any rubber square and per-point line renderer held by each point and clears the
        /// references, so a second call finds nothing left to destroy.
        /// </summary>
        public void removeRubberSquares()
        {
            for (int index =0; index < myPolyPoints.Count; index++)
            {
                PolyPoint polyPoint = myPolyPoints[index];
                if (polyPoint.RubberSquare != null)
                {
                    polyPoint.RubberSquare.destroy();
                    polyPoint.RubberSquare = null;
                }
                if (polyPoint.LineRenderer != null)
                {
                    BaseObject.staticDestroy(polyPoint.LineRenderer, 0f);
                    polyPoint.LineRenderer = null;
                }
            }
        }

        public bool ShowGizmoLines { get; set; }

        public override void serializeExtra(ni.serialization.JsonSerializer serializer)
        {
            base.serializeExtra(serializer);

            // The full type name lets TerrainPolygons.unSerializeExtra recreate this class through
            // Type.GetType.
            serializer.add("class", GetType().ToString());
            ni.serialization.JsonSerializer.Array array = serializer.addArray("points");
            for (int index = 0; index < getPointsCount(); index++)
            {
                Vector2 pos = getPoint(index).Position;
                ni.serialization.JsonSerializer itemSerializer = array.addItem();
                itemSerializer.add("x", pos.x);
                itemSerializer.add("y", pos.y);
            }
        }

        /// <summary>
        /// Appends the saved x/y points to any points already held, then draws them in local space
        /// at WIDTH.
        /// </summary>
        public override void unSerializeExtra(ni.serialization.JsonSerializer serializer)
        {
            List<PolyPoint> polyPoints = new List<PolyPoint>();
            ni.serialization.JsonSerializer.Array array = serializer.getJsonSerializerArray("points");
            for (int index = 0; index < array.size(); index++)
            {
                ni.serialization.JsonSerializer itemSerializer = array.getItem(index);
                polyPoints.Add(new PolyPoint(new Vector2(itemSerializer.getFloat("x"), itemSerializer.getFloat("y"))));
            }

            myPolyPoints.AddRange(polyPoints);

            LineRenderer renderer = getLineRenderer();
            renderer.startWidth = WIDTH;
            renderer.endWidth = WIDTH;
            renderer.positionCount = polyPoints.Count;
            for (int index = 0; index < polyPoints.Count; index++)
            {
                PolyPoint polyPoint = polyPoints[index];
                renderer.SetPosition(index, polyPoint.Position);
            }
            renderer.useWorldSpace = false;

            setColor(ni.terrain.TerrainManager.myConnectorColor, GameContext.EditorMode ? 0.5f : 0f);
        }

        /// <summary>
        /// Reports the terrain layer under the first and last point, or -1 for none, and updates
        /// the matching spot when it exists. Needs at least one point.
        /// </summary>
        public void testConnection(out int layer0, out int layer1)
        {
            // Offset that turns the connector's point coordinates into world positions: the
            // parent's local position plus the level object's position. testSpot scales the point
            // before adding this offset.
            Vector2 offset = Parent.transform.transform.localPosition + LevelObject.getLevelObject().transform.position;
            layer0 = testSpot(mySpotStart, myPolyPoints[0].Position, offset);
            layer1 = testSpot(mySpotFinish, myPolyPoints[myPolyPoints.Count - 1].Position, offset);
        }

        public void testConnection()
        {
            int layer0, layer1;
            testConnection(out layer0, out layer1);
        }

        /// <summary>
        /// Runs the raycast test, then moves the spot onto the point and shows frame 1 for no layer
        /// or frame 2 for a found layer.
        /// </summary>
        private static int testSpot(Spot spot, Vector2 point, Vector2 offset)
        {
            int layerIndex = testSpot(point, offset);

            if (spot != null)
            {
                spot.transform.localPosition = point;
                if (layerIndex == -1)
                {
                    spot.setFrame(1);
                }
                else
                {
                    spot.setFrame(2);
                }
            }
            return layerIndex;
        }

        /// <summary>
        /// Finds the terrain layer at one world point by walking the raycast hits. The first layer
        /// seen is remembered, and an Exclude polygon marks that layer as excluded. A hit from a
        /// second, different layer ends the search: it returns -1 if the first layer was excluded,
        /// and the second layer otherwise. With no second layer, the result is the layer when a
        /// terrain polygon was hit and no Exclude was met, else -1. For example, layer 3 (Single)
        /// then layer 5 gives 5; layer 3 (Exclude) then 5 gives -1; layer 3 (Single) alone gives 3.
        /// </summary>
        private static int testSpot(Vector2 point, Vector2 offset)
        {
            point *= LevelObject.levelScale;
            point += offset;

            int posLayer = -1;
            int negLayer = -1;
            bool layerAtNegative = false;

            bool onBlock = false;
            int hits = WindowManager.raycast(point.x, point.y, 0f, true, -5);
            RaycastHit[] hitInfos = WindowManager.getRaycastHits();
            for (int index = 0; index < hits; index++)
            {
                RaycastHit hit = hitInfos[index];
                ni.utils.colliders.BaseCollider collider = GameContext.windowManager.getRegisteredCollider(hit.collider);
                if (collider != null)
                {
                    TerrainPolygon pt = collider.getObject() as TerrainPolygon;
                    if (pt != null)
                    {
                        onBlock = true;
                        // The listener is the TerrainPolygons that registered this part's collider
                        // in addPolygon or addCollider, which is how the owning layer is found.
                        TerrainPolygons polygons = collider.getListener() as TerrainPolygons;
                        if (polygons != null)
                        {
                            int layer = polygons.TransformDataComponent.GetLayer();
                            if (posLayer != layer)
                            {
                                posLayer = layer;
                                if (negLayer != -1)
                                {
                                    // two layers hit
                                    if (layerAtNegative)
                                    {
                                        return -1;
                                    }
                                    else
                                    {
                                        return posLayer;
                                    }
                                }
                                else
                                {
                                    layerAtNegative = false;
                                    negLayer = posLayer;
                                }
                            }
                            // Checked after any layer switch, so it marks the layer currently
                            // recorded.
                            if (polygons.getTerrainType(pt) == ni.terrain.TerrainType.Exclude)
                            {
                                layerAtNegative = true;
                            }
                        }
                    }
                }
            }

            if (onBlock && !layerAtNegative)
            {
                return posLayer;
            }
            return -1;
        }

        /// <summary>
        /// Gives the MeshCollider a mesh baked from the line renderer, but only when it has none
        /// yet; an existing mesh is left as it is. In editor mode it then makes sure the end spots
        /// exist and updates their frames.
        /// </summary>
        private void _updateCollider()
        {
            MeshCollider meshCollider = PositionUtils.GetComponent<MeshCollider>(this);
            Mesh mesh = meshCollider.sharedMesh;
            if (mesh == null)
            {
                mesh = new Mesh();
                meshCollider.sharedMesh = mesh;
                getLineRenderer().BakeMesh(mesh, GameContext.MainCamera, false);
            }

            if (GameContext.EditorMode && (myPolyPoints.Count >= 2))
            {
                createSpots();
                testConnection();
            }
        }

        public override BaseCollider getCollider()
        {
            // Created on first request and reused afterwards.
            if (myCollider == null)
            {
                myCollider = new ni.utils.colliders.BaseCollider(this, PositionUtils.GetComponent<MeshCollider>(this), null);
            }
            return myCollider;
        }

        public override void addCollider(BaseObject listener = null)
        {
            // The collider mesh is prepared before the base registration.
            _updateCollider();
            base.addCollider(listener);
        }

        public override void removeCollider()
        {
        }
    }
}
