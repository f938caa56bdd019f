/*
 * Builds and queries a level's terrain. It collects TerrainPolygons meshes from level entities and
 * moves auto-positioned objects onto a terrain layer. It lays a staggered grid of path spots, plus
 * spots along connectors, over each layer's terrain. It also checks whether a building's footprint
 * sits on terrain of the right type without overlapping other objects. Most queries raycast
 * through WindowManager at a point and read the registered colliders of the hits, so terrain
 * colliders are switched on around those raycasts and off afterwards. initTerrain is the entry
 * point: it fills allTerrains, myTerrainLayers and allTerrainsByLayers, which the other methods
 * then read.
 */
using System.Collections.Generic;
using App;
using Collections;
using Components;
using Core;
using Events;
using ni.animation.mesh;
using ni.core;
using ni.game.based;
using ni.game.logic;
using ni.game.spots;
using ni.ui;
using ni.ui.controls;
using ni.utils;
using ni.utils.colliders;
using ni.utils.math;
using ni.utils.str;
using Spots;
using UnityEngine;
using Entity = Core.Entity;

namespace ni.terrain
{
    public class TerrainManager
    {
        /// <summary>
        /// Colours for editor display of terrain types, returned by getColorByMode; the production
        /// and building area and border colours further down are not returned by getColorByMode.
        /// </summary>
        public static readonly Color mySingleColor = Color.cyan;
        public static readonly Color myBuildingColor = Color.yellow;
        public static readonly Color myDecorBuildingColor = StringUtils.fromHex("FF8C00");
        public static readonly Color myExcludeColor = StringUtils.fromHex("D726D0");
        public static readonly Color myWaterColor = StringUtils.fromHex("1d771d");
        public static readonly Color myConnectorColor = StringUtils.fromHex("0000FF");
        public static readonly Color myProductionAreaColor = StringUtils.fromHex("00FFF5");
        public static readonly Color myProductionBorderColor = StringUtils.fromHex("23eae8");
        public static readonly Color myBuildingAreaColor = StringUtils.fromHex("91FF43");
        public static readonly Color myBuildingBorderColor = StringUtils.fromHex("bdf21c");
        public static readonly Color myBuildingRedAreaColor = StringUtils.fromHex("FD4E00");
        public static readonly Color myBuildingRedBorderColor = StringUtils.fromHex("D43337");

        /// <summary>
        /// Static scratch lists that checkPolygonIntersection refills on every call, so all
        /// instances share them and each pair of point lists must be used before the next
        /// intersection test overwrites them.
        /// </summary>
        private static readonly List<Vector2> myCachePoints1 = new List<Vector2>();
        private static readonly List<Vector2> myCachePoints2 = new List<Vector2>();

        /// <summary>
        /// Spacing of the spot grid in initForSpots: rows lie yStep apart and columns xStep apart.
        /// Even rows are shifted right by yStep, not xStep, which gives the staggered layout.
        /// </summary>
        private const float yStep = 0.16f;
        private const float xStep = 0.24f;
        /// <summary>
        /// Squared distance to a polygon edge below which a grid spot is tested for lying on the
        /// outer rim of the combined terrain; 0.25 means within 0.5 units of the edge.
        /// </summary>
        private const float limit = 0.25f;

        /// <summary>
        /// Terrains grouped by layer index, refilled by calculateLayerTerrain. initForSpots reads
        /// it to ask whether a point just outside one polygon's rim is still covered by another
        /// terrain of the same layer.
        /// </summary>
        private readonly List<TerrainPolygons>[] allTerrainsByLayers;
        /// <summary>
        /// Incremented once per spot created through _sys_createSpot.
        /// </summary>
        private int count;

        private const int GRADIENT_BASE_COST = 80;

        /// <summary>
        /// Colliders hit at each grid cell of initForSpots, keyed by cell indices as i * 100000 +
        /// j, so cell (3, 7) is stored under 300007. Cleared at the start of initTerrain.
        /// </summary>
        private readonly HashMap<int, ItemList<Collider>> myRaycastsCache = new HashMap<int, ItemList<Collider>>(false, "");
        /// <summary>
        /// Terrains of the layer currently being laid out by initForSpots; calculateLayerTerrain
        /// clears and refills it for each layer.
        /// </summary>
        private readonly List<TerrainPolygons> myPolygonsBuffer = new List<TerrainPolygons>();
        /// <summary>
        /// Every collected terrain. The non-ECS path of initTerrain clears it twice: once after the
        /// object-moving pass, and again before calculateLayerTerrain rebuilds it layer by layer.
        /// </summary>
        private readonly List<TerrainPolygons> allTerrains = new List<TerrainPolygons>();
        /// <summary>
        /// Layers that hold terrain, recorded in the order terrains are met while walking layers
        /// from last to first. A layer is appended only when it differs from the last entry, so a
        /// run of terrains on one layer adds it once.
        /// </summary>
        private readonly ItemList<int> myTerrainLayers = new ItemList<int>(8);

        /// <summary>
        /// Allocates one empty terrain list per configured layer, so allTerrainsByLayers can be
        /// indexed by any layer from 0 to LayersNumber() - 1.
        /// </summary>
        public TerrainManager()
        {
            allTerrainsByLayers = new List<TerrainPolygons>[ConfigConstants.LayersNumber()];
            for (int i = 0; i < ConfigConstants.LayersNumber(); i++)
            {
                allTerrainsByLayers[i] = new List<TerrainPolygons>();
            }
        }

        /// <summary>
        /// Terrain types on which grid spots join the terrain entity's spot group and get edge
        /// costs in initForSpots. Exclude, Connector and ProductionArea are not among them.
        /// </summary>
        public static bool isGenericWalkableTerrain(TerrainType terrainType)
        {
            return terrainType == TerrainType.Single || terrainType == TerrainType.Building
                || terrainType == TerrainType.DecorBuilding || terrainType == TerrainType.WaterBuilding
                || terrainType == TerrainType.Water;
        }

        /// <summary>
        /// WaterBuilding shares the building colour. Any type not listed, ProductionArea aside,
        /// falls through to default(Color), which is transparent black with all four channels at
        /// zero.
        /// </summary>
        public static Color getColorByMode(TerrainType mode)
        {
            switch (mode)
            {
                case TerrainType.Single:
                    return mySingleColor;
                case TerrainType.Building:
                case TerrainType.WaterBuilding:
                    return myBuildingColor;
                case TerrainType.DecorBuilding:
                    return myDecorBuildingColor;
                case TerrainType.Exclude:
                    return myExcludeColor;
                case TerrainType.Water:
                    return myWaterColor;
                case TerrainType.Connector:
                    return myConnectorColor;
                case TerrainType.ProductionArea:
                    return myProductionAreaColor;
            }
            return default(Color);
        }

        /// <summary>
        /// Returns the live field rather than a copy, so callers see later clears and additions
        /// made by initTerrain.
        /// </summary>
        public IReadOnlyList<TerrainPolygons> getTerrains()
        {
            return allTerrains;
        }

        /// <summary>
        /// Lets every collected terrain run its own connector test. The ECS path of initTerrain
        /// calls this right after gathering terrains.
        /// </summary>
        public void processTerrainConnectors()
        {
            for (int i = 0; i < allTerrains.Count; i++)
            {
                allTerrains[i].testConnectors();
            }
        }

        /// <summary>
        /// Switches the colliders of every terrain polygon and connector part on or off; parts of
        /// any other kind are left as they are. Raycast-based queries in this class wrap their
        /// raycasts between a true and a false call.
        /// </summary>
        public void enableTerrainCollider(bool isEnable)
        {
            for (int i = 0; i < allTerrains.Count; i++)
            {
                IReadOnlyList<BaseObject> polygons = allTerrains[i].getPolygons();
                for (int j = 0; j < polygons.Count; j++)
                {
                    TerrainPolygon polygon = polygons[j] as TerrainPolygon;
                    if (polygon != null)
                    {
                        polygon.getCollider().Enabled = isEnable;
                    }
                    else
                    {
                        TerrainConnector connector = polygons[j] as TerrainConnector;
                        if (connector != null)
                        {
                            connector.getCollider().Enabled = isEnable;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Only TerrainPolygon parts change editor display, each using the terrain type its holder
        /// reports; connectors are skipped. applyModifications runs after setEditorMode so the new
        /// mode takes effect.
        /// </summary>
        public void showTerrains(bool isVisible)
        {
            for (int i = 0; i < allTerrains.Count; i++)
            {
                IReadOnlyList<BaseObject> polygons = allTerrains[i].getPolygons();
                for (int j = 0; j < polygons.Count; j++)
                {
                    TerrainPolygon polygon = polygons[j] as TerrainPolygon;
                    if (polygon != null)
                    {
                        polygon.setEditorMode(isVisible, allTerrains[i].getTerrainType(polygon));
                        polygon.applyModifications();
                    }
                }
            }
        }

        /// <summary>
        /// Shows a polygon's renderer and schedules it to be hidden again after a delay of 1500.
        /// The scheduled call passes false; once hidden, a later call with false finds the state
        /// already matching and schedules nothing, so the chain stops after one round.
        /// </summary>
        private static void showIntersectedBounds(BaseObject polygon, bool isVisible)
        {
            if (polygon.rendererHolder.Enabled != isVisible)
            {
                polygon.rendererHolder.Enabled = isVisible;
                EntityUtils.setVisibility(polygon, isVisible);
                GameContext.gameplayProcessor.Schedule(1500L, new JobCallback(() =>
                {
                    if (polygon != null)
                    {
                        showIntersectedBounds(polygon, false);
                    }
                }), "showIntersectedBounds", false, 0, null);
            }
        }

        /// <summary>
        /// Enables terrain colliders only for the duration of one move, because the layer lookup
        /// inside relies on raycasts hitting terrain polygons.
        /// </summary>
        private bool moveObjectOnTerrain(ItemList<int> terrainLayers, Entity entity, bool resetLayer = false)
        {
            enableTerrainCollider( true );
            bool result = moveObjectOnTerrainDoNotTouchColliders(terrainLayers, entity, resetLayer);
            enableTerrainCollider( false );
            return result;
        }

        /// <summary>
        /// Assigns a layer only to entities that are not decor, are auto-positioned and have no
        /// decor flag yet; the flag marks a layer as already chosen. resetLayer clears the flag
        /// first so the layer is chosen again. Returns true whenever a layer was set.
        /// </summary>
        private static bool moveObjectOnTerrainDoNotTouchColliders(ItemList<int> terrainLayers, Entity entity, bool resetLayer = false)
        {
            EntityTransform tdc = entity.getComponent<EntityTransform>(EntityTransform.index);
            if (resetLayer)
            {
                tdc.SetDecorFlagSet(false);
            }
            if (!tdc.IsDecor() && !tdc.IsDecorFlagSet() && tdc.IsAutoPosition())
            {
                int startingLayer = tdc.GetLayer();
                if (resetLayer)
                {
                    // When resetting, a collision result on the top layer index is rejected as
                    // well as the no-hit value LayersNumber(). Either case drops through to the
                    // terrain-layer fallback.
                    int layer = getTargetLayerFromTerrainCollision(tdc, startingLayer);
                    if (layer != ConfigConstants.LayersNumber() - 1 && layer != ConfigConstants.LayersNumber())
                    {
                        tdc.SetLayer(layer);
                        tdc.SetDecorFlagSet(true);
                        return true;
                    }
                } else
                {
                    int layer = getTargetLayerFromTerrainCollision(tdc, startingLayer);
                    if (layer != ConfigConstants.LayersNumber())
                    {
                        tdc.SetLayer(layer);
                        tdc.SetDecorFlagSet(true);
                        return true;
                    }
                }

                // Fallback: picks the highest terrain layer not above the starting layer. Example:
                // starting layer 5 with terrainLayers {8, 4, 2} gives 4. If every terrain layer is
                // above the start, maxlayer stays -1 and the layer is left unchanged.
                int maxlayer = -1;
                for (int i = 0; i < terrainLayers.size(); i++)
                {
                    int layer = terrainLayers.get(i);
                    if (layer <= startingLayer && layer >= maxlayer)
                    {
                        maxlayer = layer;
                    }
                }
                // if nothing found - opened area, stay on default height
                if (maxlayer != -1)
                {
                    tdc.SetLayer(maxlayer);
                    tdc.SetDecorFlagSet(true);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Finds the terrain layer under an entity. It returns the entity's own layer at once if a
        /// terrain polygon on it is hit; otherwise it returns the nearest layer above or below,
        /// chosen as the comment before the return explains.
        /// </summary>
        private static int getTargetLayerFromTerrainCollision(EntityTransform tdc, int initialLayer)
        {
            // The entity's position is shifted by the level object's local position before
            // raycasting.
            Vector2 pos = tdc.GetPosition2D() + (Vector2) LevelObject.getLevelObject().transform.localPosition;
            int amount = WindowManager.raycast(pos.x, pos.y, 0f, true, -5);

            RaycastHit[] hits = WindowManager.getRaycastHits();
            // Both candidates start at LayersNumber(), which callers treat as no terrain found.
            // With no terrain hits, -int.MaxValue (-2147483647) is still >= int.MinValue, so
            // nearestLayerAbove, still LayersNumber(), is returned.
            int nearestLayerBelow = ConfigConstants.LayersNumber();
            int nearestLayerAbove = ConfigConstants.LayersNumber();
            int topLowestDifference = int.MaxValue;
            int bottomLowestDifference = int.MinValue;
            for (int i = 0; i < amount; i++)
            {
                BaseCollider bc = GameContext.windowManager.getRegisteredCollider(hits[i].collider);
                TerrainPolygon polygon = bc?.getObject() as TerrainPolygon;
                if (polygon != null)
                {
                    // The layer is read from the collider listener's transform, that is the owning
                    // terrain, not from the hit polygon part.
                    int layer = bc.getListener().TransformDataComponent.GetLayer();
                    if (layer == initialLayer)
                    {
                        return layer;
                    }
                    int difference = layer - initialLayer;
                    if (difference < 0)
                    {
                        if (difference > bottomLowestDifference)
                        {
                            bottomLowestDifference = difference;
                            nearestLayerBelow = layer;
                        }
                    }
                    else
                    {
                        if (difference < topLowestDifference)
                        {
                            topLowestDifference = difference;
                            nearestLayerAbove = layer;
                        }
                    }
                }
            }

            // nearestLayerBelow holds the nearest layer below initialLayer and nearestLayerAbove
            // the nearest layer above it. Example with initialLayer 5: hits on 3
            // and 6 return 6, hits on 4 and 7 return 4, and hits on 4 and 6 return 6, so a tie
            // goes to the higher layer. With hits only below, topLowestDifference stays
            // int.MaxValue and the layer below wins. With hits only above, bottomLowestDifference
            // stays int.MinValue and the layer above wins.
            return -topLowestDifference >= bottomLowestDifference ? nearestLayerAbove : nearestLayerBelow;
        }

        /// <summary>
        /// Placement succeeds only in two stages. First the pivot and every point of the
        /// buildingBlock footprint must lie on terrain of the building's type. Then the footprint
        /// must not cross any other object on any layer. Without a buildingBlock part the result is
        /// false, with isPivotOnTerrain false and layer -1.
        /// </summary>
        public bool checkBuildingOnTerrain(Entity entity, Vector2 buildingPos, out bool isPivotOnTerrain, out int layer)
        {
            bool result = false;
            isPivotOnTerrain = false;
            layer = -1;
            EntityTransform tdc = entity.getComponent<EntityTransform>(EntityTransform.index);

            MeshPolygon polygon = entity.getComponent<MeshAnimatorComponent>(MeshAnimatorComponent.index).GetMeshAnimator()
                .getPartByType(PartTypeEnum.buildingBlock) as MeshPolygon;
            if (polygon != null)
            {
                result = checkBuildingPolygonOnTerrain(entity, polygon, buildingPos, out isPivotOnTerrain, out layer);
            }

            if (result)
            {
                result = checkBuildingIntersection(entity, buildingPos, tdc, polygon, true);
            }

            return result;
        }

        /// <summary>
        /// The decor flag is checked first, so an entity marked both decor and water is treated as
        /// DecorBuilding.
        /// </summary>
        private static TerrainType getTypeToUse(Entity entity)
        {
            BlackboardComponent stateSC = entity.getComponent<BlackboardComponent>(BlackboardComponent.index);
            bool isDecorBuilding = stateSC.HasValue(SystemStrings.str_isDecorBuilding);
            bool isWaterBuilding = stateSC.HasValue(SystemStrings.str_isWaterBuilding);
            if (isDecorBuilding)
            {
                return TerrainType.DecorBuilding;
            }
            if (isWaterBuilding)
            {
                return TerrainType.WaterBuilding;
            }
            return TerrainType.Building;
        }

        /// <summary>
        /// With checkAllLayers, every layer's object list is scanned and the first layer with an
        /// overlap ends the search with false. Otherwise only the entity's own layer is checked.
        /// </summary>
        private static bool checkBuildingIntersection(Entity entity, Vector2 buildingPos, EntityTransform tdc, MeshPolygon polygon, 
            bool checkAllLayers)
        {
            List<Entity>[] allObjects = ((EELevelObject)LevelObject.getLevelObject()).getAllGameObjects();
            if (checkAllLayers)
            {
                for (int i = 0; i < allObjects.Length; i++)
                {
                    if (!checkBuildingIntersection(entity, buildingPos, polygon, allObjects[i]))
                    {
                        return false;
                    }
                }
                return true;
            }
            return checkBuildingIntersection(entity, buildingPos, polygon, allObjects[tdc.GetLayer()]);
        }

        /// <summary>
        /// Skips dead entities, the building itself and entities without a mesh animator. An
        /// overlap with another entity's buildingBlock, blockerBounds or bounds part clears
        /// walkable. The loop keeps running after a hit, but the result stays false.
        /// </summary>
        private static bool checkBuildingIntersection(Entity entity, Vector2 buildingPos, MeshPolygon polygon, List<Entity> layerObjects)
        {
            bool walkable = true;
            for (int i = 0; i < layerObjects.Count; i++)
            {
                Entity e = layerObjects[i];
                if (!e.isAlive() || entity.Equals(e))
                {
                    continue;
                }
                MeshAnimatorComponent mc = e.getComponent<MeshAnimatorComponent>(MeshAnimatorComponent.index);
                if (mc == null)
                {
                    continue;
                }
                MeshAnimator meshAnimator = mc.GetMeshAnimator();

                if (checkPolygonIntersection(polygon, meshAnimator, PartTypeEnum.buildingBlock, buildingPos))
                {
                    walkable = false;
                }
                else if (checkPolygonIntersection(polygon, meshAnimator, PartTypeEnum.blockerBounds, buildingPos))
                {
                    walkable = false;
                }
                else if (checkPolygonIntersection(polygon, meshAnimator, PartTypeEnum.bounds, buildingPos))
                {
                    walkable = false;
                }
            }
            return walkable;
        }

        /// <summary>
        /// Both outlines are compared in a frame centred on the building position. The footprint's
        /// points are used as stored, and the other part's points are shifted by delta2. Example:
        /// other entity at (3, 2) and building at (1, 1) give delta2 (2, 1). A missing part of the
        /// requested type counts as no intersection.
        /// </summary>
        private static bool checkPolygonIntersection(MeshPolygon firstPolygon, MeshAnimator secondMa, PartTypeEnum partType, Vector2 buildingPos)
        {
            MeshPolygon secondPolygon = secondMa.getPartByType(partType) as MeshPolygon;
            if (secondPolygon != null)
            {
                Vector2 delta2 = secondMa.TransformDataComponent.GetPosition2D() - buildingPos;
                List<Vector2> points1 = firstPolygon.getPointsAsVector2(myCachePoints1);
                List<Vector2> points2 = secondPolygon.getAbsolutePointsAsVector2(myCachePoints2, delta2);
                if (MeshPolygon.hasIntersectedSegments(points1, points2))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Converts buildingPos to world space by scaling it by the level's x scale and adding the
        /// level position. Example: (2, 1), scale 0.5 and level at (10, 0) give (11, 0.5). Each
        /// footprint point is scaled the same way and added to that centre.
        /// </summary>
        private bool checkBuildingPolygonOnTerrain(Entity entity, MeshPolygon polygon, Vector2 buildingPos, out bool isPivotOnTerrain, out int layer)
        {
            enableTerrainCollider( true );
            LevelObject levelObject = LevelObject.getLevelObject();
            bool result = false;
            layer = -1;
            EntityTransform levelTdc = levelObject.TransformDataComponent;
            float levelScale = levelObject.transform.localScale.x;
            Vector2 centeredOffset = buildingPos * levelScale + levelTdc.GetPosition2D();
            TerrainType typeToUse = getTypeToUse(entity);
            isPivotOnTerrain = checkBuildingPivotOnTerrain(centeredOffset, typeToUse, out int _);
            // Footprint points are checked only when the pivot is on matching terrain. The first
            // point off terrain stops the loop with false, and layer ends up as the layer of the
            // last point checked. A footprint with zero points leaves result false.
            if (isPivotOnTerrain)
            {
                int pointsCount = polygon.getPointsCount();
                for (int i = 0; i < pointsCount; i++)
                {
                    result = checkBuildingPivotOnTerrain(polygon.getPoint(i).Position * levelScale + centeredOffset, typeToUse, out layer);
                    if (!result)
                    {
                        break;
                    }
                }
            }

            enableTerrainCollider( false );
            return result;
        }

        /// <summary>
        /// An Exclude terrain anywhere among the hits ends the search with false and layer -1,
        /// whatever else was hit. Otherwise the result is true if any hit terrain has the wanted
        /// type, and layer comes from the last such hit in hit order.
        /// </summary>
        private static bool checkBuildingPivotOnTerrain(Vector2 pivot, TerrainType typeToUse, out int layer)
        {
            bool result = false;
            layer = -1;
            int count = WindowManager.raycast(pivot.x, pivot.y, 0f, false, -5);
            RaycastHit[] hits = WindowManager.getRaycastHits();
            for (int i = 0; i < count; i++)
            {
                BaseCollider bc = GameContext.windowManager.getRegisteredCollider(hits[i].collider);
                TerrainPolygon polygon = bc?.getObject() as TerrainPolygon;
                if (polygon != null && bc.getListener() is TerrainPolygons terrains)
                {
                    if (terrains.getTerrainType(polygon) == TerrainType.Exclude)
                    {
                        result = false;
                        layer = -1;
                        break;
                    }
                    if (terrains.getTerrainType(polygon) == typeToUse)
                    {
                        result = true;
                        layer = terrains.TransformDataComponent.GetLayer();
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Rebuilds all terrain state. The ECS path only gathers TerrainPolygons from entities with
        /// a mesh animator and runs connector tests; it leaves myTerrainLayers empty and creates no
        /// spots. The non-ECS path makes three passes: it collects terrains, moves other objects
        /// onto them, then lays spots and connector spots layer by layer.
        /// </summary>
        public void initTerrain(LevelObject levelObject, LevelObjectsManager levelObjects)
        {
            myRaycastsCache.Clear();
            allTerrains.Clear();
            myTerrainLayers.clear();

            if (GameContext.isEcs())
            {
                IIndexedCollection<Core.Entity> allTerrainEntities = GameContext.entityEngine.getEntitiesFor(GameContext.entityEngine.EGetBuilder(typeof(MeshAnimatorComponent)).get());
                for (int index = allTerrainEntities.GetCount() - 1; index >= 0; index--)
                {
                    Core.Entity entity = allTerrainEntities.GetItem(index);
                    TerrainPolygons outerBoundsOrHole = entity.getComponent<MeshAnimatorComponent>(MeshAnimatorComponent.index).GetMeshAnimator() as TerrainPolygons;
                    if (outerBoundsOrHole != null)
                    {
                        allTerrains.Add(outerBoundsOrHole);
                    }
                }
                processTerrainConnectors();
            }
            else
            {
                for (int index = ConfigConstants.LayersNumber() - 1; index >= 0; index--)
                {
                    LayerEntityList<Entity> layerObjects = levelObjects.getLayerEntities(index);
                    for (int i = layerObjects.size() - 1; i >= 0; i--)
                    {
                        Entity entity = layerObjects.get(i);
                        MeshAnimatorComponent mc = entity.getComponent<MeshAnimatorComponent>(MeshAnimatorComponent.index);
                        if (mc != null && mc.GetMeshAnimator() != null)
                        {
                            TerrainPolygons outerBoundsOrHole = mc.GetMeshAnimator() as TerrainPolygons;
                            if (outerBoundsOrHole != null)
                            {
                                // Auto update is switched off, and the terrain's Z is computed for
                                // the layer below its own.
                                EntityTransform tdc = outerBoundsOrHole.TransformDataComponent;
                                int layer = tdc.GetLayer();
                                tdc.SetAutoUpdate(false);
                                allTerrains.Add(outerBoundsOrHole);
                                tdc.ApplyZ(EntityTransform.CalculateZ(layer - 1, 0f));

                                // Layers are appended only when they differ from the previous
                                // entry, so myTerrainLayers holds one entry per run of terrains
                                // sharing a layer.
                                if (myTerrainLayers.size() == 0 || myTerrainLayers.get(myTerrainLayers.size() - 1) != layer)
                                {
                                    myTerrainLayers.add(layer);
                                }
                            }
                        }
                    }
                }
                // One enable covers the whole object-moving pass, which is why the variant that
                // does not toggle colliders is called inside the loop. The colliders also stay
                // enabled during initForSpots and are switched off at the end of initTerrain.
                enableTerrainCollider( true );
                for (int index = ConfigConstants.LayersNumber() - 1; index >= 0; index--)
                {
                    LayerEntityList<Entity> layerObjects = levelObjects.getLayerEntities(index);
                    for (int i = layerObjects.size() - 1; i >= 0; i--)
                    {
                        Entity entity = layerObjects.get(i);
                        MeshAnimatorComponent mc = entity.getComponent<MeshAnimatorComponent>(MeshAnimatorComponent.index);
                        // Only entities whose mesh animator is not itself a terrain are moved;
                        // terrains keep their layers.
                        if (mc != null && mc.GetMeshAnimator() != null && mc.GetMeshAnimator() as TerrainPolygons == null)
                        {
                            moveObjectOnTerrainDoNotTouchColliders(myTerrainLayers, entity);
                        }
                    }
                }

                // Per-layer lists and allTerrains are emptied so calculateLayerTerrain can refill
                // them in the order initForSpots walks the layers. initForConnectors then iterates
                // the rebuilt allTerrains.
                for (int i = 0; i < allTerrainsByLayers.Length; i++)
                {
                    allTerrainsByLayers[i].Clear();
                }
                allTerrains.Clear();
                initForSpots(levelObject, levelObjects);
                initForConnectors(levelObject);
            }
            enableTerrainCollider( false );
        }

        /// <summary>
        /// Returns the bounding box of every point of every terrain part on the layer, taken as
        /// terrain position plus point position. As side effects it fills myPolygonsBuffer,
        /// allTerrains and this layer's allTerrainsByLayers entry. The ±100 start values mean a
        /// layer without terrain returns min (100, 100) above max (-100, -100).
        /// </summary>
        private Bounds calculateLayerTerrain(LevelObjectsManager levelObjects, int layer)
        {
            float minX = 100;
            float minY = 100;
            float maxX = -100;
            float maxY = -100;
            myPolygonsBuffer.Clear();
            List<TerrainPolygons> layerTerrains = allTerrainsByLayers[layer];
            LayerEntityList<Entity> layerObjects = levelObjects.getLayerEntities(layer);
            for (int i = layerObjects.size() - 1; i >= 0; i--)
            {
                Entity entity = layerObjects.get(i);
                MeshAnimatorComponent mc = entity.getComponent<MeshAnimatorComponent>(MeshAnimatorComponent.index);
                if (mc != null && mc.GetMeshAnimator() != null)
                {
                    TerrainPolygons outerBoundsOrHole = mc.GetMeshAnimator() as TerrainPolygons;
                    if (outerBoundsOrHole != null)
                    {
                        Vector2 position = outerBoundsOrHole.TransformDataComponent.GetPosition2D();
                        IReadOnlyList<BaseObject> polygons = outerBoundsOrHole.getPolygons();
                        for (int j = 0; j < polygons.Count; j++)
                        {
                            ITerrainPart polygon = polygons[j] as ITerrainPart;
                            int pointsCount = polygon.getPointsCount();
                            for (int k = 0; k < pointsCount; k++)
                            {
                                PolyPoint point = polygon.getPoint(k);
                                Vector2 absPosition = position + point.Position;
                                if (minX > absPosition.x)
                                {
                                    minX = absPosition.x;
                                }
                                if (maxX < absPosition.x)
                                {
                                    maxX = absPosition.x;
                                }
                                if (minY > absPosition.y)
                                {
                                    minY = absPosition.y;
                                }
                                if (maxY < absPosition.y)
                                {
                                    maxY = absPosition.y;
                                }
                            }
                        }
                        myPolygonsBuffer.Add(outerBoundsOrHole);
                        allTerrains.Add(outerBoundsOrHole);
                        layerTerrains.Add(outerBoundsOrHole);
                    }
                }
            }
            return new Bounds
            {
                min = new Vector3(minX, minY, 0f),
                max = new Vector3(maxX, maxY, 0f)
            };
        }

        /// <summary>
        /// Walks layers from last to first and covers each layer's terrain bounds with a staggered
        /// grid. Each grid point becomes a spot only if the layer's terrains call it walkable; the
        /// colliders found there then add spot groups, blocker costs, special moving data and edge
        /// costs.
        /// </summary>
        private void initForSpots(LevelObject levelObject, LevelObjectsManager levelObjects)
        {
            Entity levelEntity = levelObject.getEntity();
            for (int layerIndex = ConfigConstants.LayersNumber() - 1; layerIndex >= 0; layerIndex--)
            {
                Bounds bounds = calculateLayerTerrain(levelObjects, layerIndex);
                float minX = bounds.min.x;
                float minY = bounds.min.y;
                float maxX = bounds.max.x;
                float maxY = bounds.max.y;
                if (minX >= maxX || minY >= maxY)
                {
                    // Terrain Polygons empty so do nothing
                    continue;
                }

                int row = 0;
                // Snaps the bounds outward to whole grid steps, leaving one extra cell on each
                // side. Example: minX 1.0 gives (int)(4.17) - 1 = 3, so minX becomes 0.72; maxX
                // 2.0 gives (8 + 1) * 0.24 = 2.16. The start indices i and j also key the raycast
                // cache.
                int startI = (int) (minX / xStep) - 1;
                minX = startI * xStep;
                int startJ = (int) (minY / yStep) - 1;
                minY = startJ * yStep;
                maxX = ((int) (maxX / xStep) + 1) * xStep;
                maxY = ((int) (maxY / yStep) + 1) * yStep;
                
                Vector2 coordinates = new Vector2();
                int j = startJ;
                for (float y = minY; y < maxY; y += yStep)
                {
                    row++;

                    float xOffset = 0;
                    // Even rows start yStep further right, offsetting alternate rows. With
                    // negative row indices, j % 2 is 0 or -1, so only the zero case is shifted.
                    if (j % 2 == 0)
                    {
                        xOffset += yStep;
                    }
                    
                    int i = startI;
                    for (float x = minX + xOffset; x < maxX; x += xStep)
                    {
                        bool walkable = false;
                        SpotType type = SpotType.Default;

                        // Cells with the same i and j reuse one cached raycast, so the colliders
                        // under a grid point are looked up once per initTerrain.
                        ItemList<Collider> allColliders = getRaycasts(i, j, x, y);
                        int length = myPolygonsBuffer.Count;
                        // A point is walkable only if at least one terrain reports Passable and
                        // none reports Impassable. An Impassable result stops the scan
                        // immediately; a Passable one only sets the flag, which a later Impassable
                        // clears.
                        for (int k = length - 1; k >= 0; k--)
                        {
                            TerrainPolygons.WalkType walkType = myPolygonsBuffer[k].isWalkable(allColliders);
                            if (walkType == TerrainPolygons.WalkType.Impassable)
                            {
                                walkable = false;
                                break;
                            }
                            if (walkType == TerrainPolygons.WalkType.Passable)
                            {
                                walkable = true;
                            }
                        }

                        if (walkable)
                        {
                            // Grid spots take the type SpotType.Default plus the layer index,
                            // unlike connector spots, whose types start at 100000.
                            SpotNode spotNode = _sys_createSpot((int) type + layerIndex, x, y, layerIndex);
                            for (int k = allColliders.size() - 1; k >= 0; k--)
                            {
                                BaseCollider polygonCollider = BaseCollider.getBaseCollider(allColliders.get(k));
                                if (polygonCollider == null)
                                {
                                    continue;
                                }
                                if (!(polygonCollider.getObject() is MeshAnimator mc))
                                {
                                    continue;
                                }
                                BaseObject polygonObject = polygonCollider.getListener(); //meshObject
                                Entity entity = polygonObject.getEntity();
                                EntityTransform tdc = entity.getComponent<EntityTransform>(EntityTransform.index);
                                // Colliders of entities on other layers are ignored, and so are
                                // those of entities with a UnitWorkComponent, so they add no
                                // blocking or grouping.
                                if (tdc.GetLayer() != layerIndex || entity.getComponent<UnitWorkComponent>(UnitWorkComponent.index) != null)
                                {
                                    continue;
                                }
                                // check for blockers

                                if (mc.PartType == PartTypeEnum.bounds)
                                {
                                    // A bounds part whose name appears in the special moving map
                                    // copies its name, sequence and camera index onto the spot.
                                    if (DataModel.mySpecialMovingMap[polygonObject.getName()] != null)
                                    {
                                        setSpecialMoving(spotNode, (MeshAnimator) polygonObject);
                                    }
                                    // For a bounds part on a still-enabled spot, a Production
                                    // blocker blocks the spot with cost 100000. Any descriptor,
                                    // whatever its blocker type, also records the spot as a
                                    // target.
                                    if (spotNode.Enabled)
                                    {
                                        GameObjectDescriptorComponent blocker = entity.getComponent<GameObjectDescriptorComponent>(GameObjectDescriptorComponent.index);
                                        if (blocker != null)
                                        {
                                            if (blocker.GetBlockerType() == BlockerType.Production)
                                            {
                                                blocker.BlockSpot(spotNode, entity, 100000f);
                                            }
                                            blocker.AddTargetSpot(spotNode);
                                        }
                                    }
                                }

                                // blockerBounds parts set blocking costs. BlockerType.None
                                // disables the spot and removes it from the busy spots of every
                                // cost provider that has a descriptor. Other types add cost only
                                // while the spot is enabled and the blocker is not unblocked.
                                if (mc.PartType == PartTypeEnum.blockerBounds)
                                {
                                    GameObjectDescriptorComponent blocker = entity.getComponent<GameObjectDescriptorComponent>(GameObjectDescriptorComponent.index);
                                    if (blocker != null)
                                    {
                                        BlockerType blockerType = blocker.GetBlockerType();
                                        if (blockerType == BlockerType.None)
                                        {
                                            spotNode.Enabled = false;
                                            IIndexedCollection<SpotNode.CostProvider> costProviders = spotNode.getCostProviders();
                                            for (int j2 = costProviders.GetCount() - 1; j2 >= 0; j2--)
                                            {
                                                GameObjectDescriptorComponent blockerComponent = costProviders.GetItem(j2).myEntity.getComponent<GameObjectDescriptorComponent>(GameObjectDescriptorComponent.index);
                                                if (blockerComponent != null)
                                                {
                                                    blockerComponent.RemoveBusySpot(spotNode);
                                                }
                                            }
                                        } else if (spotNode.Enabled && !blocker.IsUnblocked())
                                        {
                                            // Cost by blocker type: hard 100000, small 100,
                                            // not-blocker and production the minimal cost. A
                                            // production blocker skips spots it already holds as
                                            // busy.
                                            switch (blockerType)
                                            {
                                                case BlockerType.HardBlocker:
                                                    blocker.BlockSpot(spotNode, entity, 100000f);
                                                    break;
                                                case BlockerType.SmallBlocker:
                                                    blocker.BlockSpot(spotNode, entity, 100f);
                                                    break;
                                                case BlockerType.NotBlocker:
                                                    blocker.BlockSpot(spotNode, entity, SpotManager.MINIMAL_COST);
                                                    break;
                                                case BlockerType.Production:
                                                    if (!blocker.GetBusySpots().Contains(spotNode))
                                                    {
                                                        blocker.BlockSpot(spotNode, entity, SpotManager.MINIMAL_COST);
                                                    }
                                                    break;
                                            }
                                        }
                                    }
                                }

                                // The remaining steps apply only to terrain polygons held by a
                                // TerrainPolygons of a generic walkable type.
                                TerrainPolygon polygon = mc as TerrainPolygon;
                                if (polygon == null)
                                {
                                    continue;
                                }
                                TerrainPolygons holder = polygonObject as TerrainPolygons;
                                if (holder == null)
                                {
                                    continue;
                                }
                                TerrainType terrainType = holder.getTerrainType(polygon);
                                if (!isGenericWalkableTerrain(terrainType))
                                {
                                    continue;
                                }

                                // The spot joins the spot group of the terrain entity that owns
                                // this polygon and takes its terrain type.
                                entity.getComponent<SpotGroupComponent>(SpotGroupComponent.index).AddSpot(spotNode);
                                spotNode.myTerrainType = terrainType;
                                Vector2 polyPosition = tdc.GetPosition2D();
                                coordinates.x = x - polyPosition.x;
                                coordinates.y = y - polyPosition.y;
                                // The grid point is converted to polygon-local coordinates before
                                // measuring. Points at a squared distance of 0.25 or more from
                                // every edge get no edge cost.
                                float edgeSqrDistance = polygon.getEdgeSqrDistance(coordinates);
                                if (edgeSqrDistance >= limit)
                                {
                                    continue;
                                }
                                // A point just outside this polygon's rim is tested against every
                                // terrain of the same layer. If any of them contains it, the edge
                                // is interior to the combined terrain and adds no cost.
                                Vector2 pointOutsideRim = polygon.getPointOutsideRim(coordinates);
                                List<TerrainPolygons> terrains = allTerrainsByLayers[tdc.GetLayer()];
                                bool contains = false;
                                for (int l = terrains.Count - 1; l >= 0; l--)
                                {
                                    if (terrains[l].containsPoint(pointOutsideRim, polygon))
                                    {
                                        contains = true;
                                        break;
                                    }
                                }
                                // Only the combined terrain edge is dangerous
                                if (!contains)
                                {
                                    // Cost grows as the edge gets closer. Example: a squared
                                    // distance of 0.09, that is 0.3 units, gives 99.91. It is
                                    // added under the level entity only if it is above FREE_COST
                                    // and higher than the level's existing cost for this spot.
                                    float cost = 100f - edgeSqrDistance;
                                    if (cost > SpotManager.FREE_COST && spotNode.getCostForEntity(levelEntity) < cost)
                                    {
                                        spotNode.addCostProvider(levelEntity, cost, false);
                                    }
                                }
                            }
                        }
                        i++;
                    }
                    j++;
                }
            }
        }

        /// <summary>
        /// Places spots along each connector part of every terrain. Where testConnection reports a
        /// connection at either end, it adds a pair of linked spots there.
        /// </summary>
        private void initForConnectors(LevelObject levelObject)
        {
            Vector2 levelPos = levelObject.transform.position;
            float step = 0.18f;
            for (int i = 0; i < allTerrains.Count; i++)
            {
                TerrainPolygons polygons = allTerrains[i];
                IReadOnlyList<BaseObject> objects = polygons.getPolygons();
                int layer = polygons.TransformDataComponent.GetLayer();
                // Connector spot types are 100000 + layer * 1000 + part index. Example: layer 3,
                // part 2 gives 103002.
                int startType = layer * 1000;
                // The terrain's local position plus the level's world position turns connector
                // points into world coordinates.
                Vector2 departure = (Vector2)polygons.transform.localPosition + levelPos;

                for (int j = 0; j < objects.Count; j++)
                {
                    TerrainConnector c = objects[j] as TerrainConnector;
                    if (c == null)
                    {
                        continue;
                    }

                    int connectorIndex = 100000 + startType + j;
                    // Create spots along connector edges
                    for (int k = 1; k < c.getPointsCount(); k++)
                    {
                        Vector2 p = c.getPoint(k - 1).Position + departure;
                        Vector2 p2 = c.getPoint(k).Position + departure;
                        Vector2 dir = p2 - p;

                        // direction is the number of spots on the segment, not a vector. Example:
                        // length 0.5 with step 0.18 gives (int)2.78 + 1 = 3 spots at p, p + dir/3
                        // and p + 2dir/3. A segment's end point is left to the next segment, and a
                        // zero-length segment still yields one spot.
                        int direction = (int) (dir.magnitude / step) + 1;

                        Vector2 unitDir = dir / direction;
                        for (int l = 0; l < direction; l++)
                        {
                            createSpotNodeForConnector(polygons, connectorIndex, p.x, p.y, layer);
                            p += unitDir;
                        }
                    }

                    // firstIndex and endIndex are -1 when that end has no connection. Otherwise
                    // each is used both in the connected spot's type (1000 + index) and as that
                    // spot's layer.
                    c.testConnection(out int firstIndex, out int endIndex);

                    // Creates a spot on the connector's own layer and one on the connected layer
                    // at the same start point, then links the first to the second through
                    // myConnectedNode.
                    if (firstIndex != -1)
                    {
                        Vector2 p = c.getPoint(0).Position + departure;
                        SpotNode startNode = createSpotNodeForConnector(polygons, connectorIndex, p.x, p.y, layer);
                        SpotNode connectedNode = createSpotNodeForConnector(polygons, 1000 + firstIndex, p.x, p.y, firstIndex);
                        startNode.myConnectedNode = connectedNode;
                    }

                    if (endIndex != -1)
                    {
                        Vector2 p = c.getPoint(c.getPointsCount() - 1).Position + departure;
                        SpotNode startNode = createSpotNodeForConnector(polygons, connectorIndex, p.x, p.y, layer);
                        SpotNode connectedNode = createSpotNodeForConnector(polygons, 1000 + endIndex, p.x, p.y, endIndex);
                        startNode.myConnectedNode = connectedNode;
                    }
                }
            }
        }

        /// <summary>
        /// Uses the terrain layers gathered by the last initTerrain and switches colliders on and
        /// off around this single move. After an ECS initTerrain, myTerrainLayers is empty, so the
        /// fallback in the move never applies.
        /// </summary>
        public bool moveObjectOnTerrain(Entity entity, bool resetLayer = false)
        {
            return moveObjectOnTerrain(myTerrainLayers, entity, resetLayer);
        }

        /// <summary>
        /// Returns cached colliders for cell (i, j), raycasting at (x, y) only on the first
        /// request. The hits are copied into a list of their own before being stored. An empty
        /// result is still a non-null list, so cells with no hits are not raycast again.
        /// </summary>
        private ItemList<Collider> getRaycasts(int i, int j, float x, float y)
        {
            int key = i * 100000 + j;
            ItemList<Collider> values = myRaycastsCache[key];
            if (values == null)
            {
                int amount = WindowManager.raycast(x, y, 0f, false, -5);
                RaycastHit[] hits = WindowManager.getRaycastHits();
                values = new ItemList<Collider>(amount);
                for (int index = 0; index < amount; index++)
                {
                    RaycastHit hit = hits[index];
                    values.add(hit.collider);
                }
                myRaycastsCache.Put(key, values);
            }
            return values;
        }

        /// <summary>
        /// Raycasts at the spot, copies special moving data from any listed bounds part, then adds
        /// the spot to the connector's own terrain entity rather than to a hit polygon's entity.
        /// </summary>
        private SpotNode createSpotNodeForConnector(TerrainPolygons terrainPolygons, int spotType, float x, float y, int layer)
        {
            SpotNode spotNode = _sys_createSpot(spotType, x, y, layer);
            int amount = WindowManager.raycast(x, y, 0f, false, -5);
            RaycastHit[] hits = WindowManager.getRaycastHits();
            for (int i = 0; i < amount; i++)
            {
                BaseCollider bc = BaseCollider.getBaseCollider(hits[i].collider);
                if (bc != null)
                {
                    MeshAnimator polygonCollider = bc.getObject() as MeshAnimator;
                    if (polygonCollider == null)
                    {
                        continue;
                    }
                    BaseObject polygonObject = bc.getListener();
                    if (polygonCollider.PartType == PartTypeEnum.bounds && DataModel.mySpecialMovingMap[polygonObject.getName()] != null)
                    {
                        setSpecialMoving(spotNode, (MeshAnimator)polygonObject);
                    }
                }
            }
            terrainPolygons.getEntity().getComponent<SpotGroupComponent>(SpotGroupComponent.index).AddSpot(spotNode);
            return spotNode;
        }

        /// <summary>
        /// Copies the mesh animator's name, current sequence and camera index onto the spot.
        /// </summary>
        private void setSpecialMoving(SpotNode spotNode, MeshAnimator meshAnimator)
        {
            spotNode.SpecialMovingGroundObject = meshAnimator.getName();
            spotNode.SpecialMovingGroundSequence = meshAnimator.getCurrentSequenceName();
            spotNode.SpecialMovingGroundCameraIndex = meshAnimator.getCameraIndex();
        }

        /// <summary>
        /// Runs only when no terrain layer was found. It builds a Building terrain rectangle from
        /// calculateTempLevelBounds with corners in the order min, top-left, max, bottom-right,
        /// puts it on layer 10, records layer 10 and adds it to the level.
        /// </summary>
        private void createTempTerrain(LevelObject levelObject, LevelObjectsManager levelObjects)
        {
            if (myTerrainLayers.size() == 0)
            {
                Bounds bounds = calculateTempLevelBounds(levelObjects);
                if (bounds != new Bounds())
                {
                    List<PolyPoint> points = new List<PolyPoint>
                    {
                        new PolyPoint(bounds.min),
                        new PolyPoint(new Vector2(bounds.min.x, bounds.max.y)),
                        new PolyPoint(bounds.max),
                        new PolyPoint(new Vector2(bounds.max.x, bounds.min.y))
                    };
                    EntityTransform tdc = TerrainPolygonsClass.createByPoints(points, TerrainType.Building, 
                        false, 0.32f, false).TransformDataComponent;
                    tdc.SetLayer(10);
                    myTerrainLayers.add(10);
                    levelObject.addChild(tdc.GetBaseObject(), tdc.GetPosition());
                }
            }
        }
        
        /// <summary>
        /// Bounding box of the positions of every entity on every layer. An axis whose extremes
        /// NIMathUtils.equal treats as equal is widened by 1 on each side, so one object at (2, 3)
        /// gives (1, 2) to (3, 4). With no entities at all, the box is (-1, -1) to (1, 1).
        /// </summary>
        public Bounds calculateTempLevelBounds(LevelObjectsManager levelObjects)
        {
            Bounds result = new Bounds();
            const float startValue = float.MaxValue;
            float minX = startValue;
            float minY = startValue;
            const float minStartValue = float.MinValue;
            float maxX = minStartValue;
            float maxY = minStartValue;
            bool hasAny = false;
            for (int i = 0; i < ConfigConstants.LayersNumber(); i++)
            {
                LayerEntityList<Entity> layerObjects = levelObjects.getLayerEntities(i);
                for (int j = 0; j < layerObjects.size(); j++)
                {
                    hasAny = true;

                    Vector2 pos = layerObjects.get(j).getComponent<EntityTransform>(EntityTransform.index).GetPosition2D();
                    float x = pos.x;
                    float y = pos.y;
                    if (minX > x)
                    {
                        minX = x;
                    }
                    if (maxX < x)
                    {
                        maxX = x;
                    }
                    if (minY > y)
                    {
                        minY = y;
                    }
                    if (maxY < y)
                    {
                        maxY = y;
                    }
                }
            }
            if (hasAny)
            {
                // if only one exising level Object
                if (NIMathUtils.equal(minX, maxX))
                {
                    minX--;
                    maxX++;
                }
                if (NIMathUtils.equal(minY, maxY))
                {
                    minY--;
                    maxY++;
                }
                result.min = new Vector3(minX, minY, 0f);
                result.max = new Vector3(maxX, maxY, 0f);
            } else
            {
                result.min = new Vector3(-1f, -1f, 0f);
                result.max = new Vector3(1f, 1f, 0f);
            }
            return result;
        }

        /// <summary>
        /// Every spot in this class is created here, which keeps count in step with the number of
        /// spots made.
        /// </summary>
        private SpotNode _sys_createSpot(int type, float x, float y, int layer)
        {
            ++count;
            return SpotManager.createSpot(type, x, y, layer, 0.12f);
        }
    }
}
