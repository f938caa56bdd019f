/*
 * Holds a set of terrain parts under one mesh animator, along with each part's TerrainType and the
 * lock and hidden flags kept by AuxLayers. Parts are added through addPolygon, which parents them
 * and registers their colliders with this object as listener. TerrainConnector relies on that
 * listener to find a hit polygon's layer and type. serializeExtra writes one array item per part,
 * and unSerializeExtra rebuilds each part with its type and flags, then re-adds it. isWalkable
 * treats Exclude parts as blocking, while getEdgeDistance and containsPoint skip them.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using App;
using Collections;
using Components;
using ni.animation;
using ni.animation.mesh;
using ni.game.based;
using ni.game.logic;
using ni.serialization;
using ni.terrain;
using ni.ui.controls;
using ni.utils.material;
using ni.utils.str;
using Spots;
using UnityEngine;

namespace ni.ui.controls
{
    public abstract class TerrainPolygonsClass : TerrainPolygons
    {

        public static TerrainPolygons build()
        {
            TerrainPolygons meshAnimator = AnimatorRegistry.createFromJson<TerrainPolygons>(SystemStrings.strsyswhitepixel);
            construct(meshAnimator);
            return meshAnimator;
        }

        /// <summary>
        /// Runs creation setup, selects the default sequence and sets isBlockDarken; build, and
        /// through it createByPoints, go through here.
        /// </summary>
        public static void construct(TerrainPolygons meshAnimator)
        {
            meshAnimator.onObjectCreated();
            meshAnimator.setSequence(meshAnimator.getDefaultSequence());
            meshAnimator.isBlockDarken = true;
        }

        /// <summary>
        /// Builds a container holding one polygon made from points and labels it as terrain on its
        /// blackboard. It records the polygon's type and hands the polygon back through
        /// terrainPolygon.
        /// </summary>
        public static TerrainPolygons createByPoints(List<PolyPoint> points, TerrainType terrainType, out TerrainPolygon terrainPolygon, bool roundCorners = false, float radius = 0.32f, bool isometric = false)
        {
            TerrainPolygons polygons = TerrainPolygonsClass.build();
            polygons.getEntity().getValue<BlackboardComponent>(BlackboardComponent.index).AddLabel(ni.game.logic.SystemStrings.str_terrain);
            terrainPolygon = TerrainPolygonClass.createByPoints(points, terrainType, roundCorners, radius, isometric);
            polygons.addPolygon(terrainPolygon);
            // addPolygon records no type, so it is set right after.
            polygons.setTerrainType(terrainPolygon, terrainType);
            return polygons;
        }

        /// <summary>
        /// Same as the overload above, for callers that do not need the polygon.
        /// </summary>
        public static TerrainPolygons createByPoints(List<PolyPoint> points, TerrainType terrainType, bool roundCorners = false, float radius = 0.32f, bool isometric = false)
        {
            return TerrainPolygonsClass.createByPoints(points, terrainType, out TerrainPolygon _, roundCorners, radius, isometric);
        }
    }

    public class TerrainPolygons: MeshAnimator
    {
        /// <summary>
        /// Parts in insertion order; the indices taken by isLocked, isHidden and removePolygon
        /// refer to this list.
        /// </summary>
        private readonly List<BaseObject> myPolygons = new List<BaseObject>();
        private readonly AuxLayers myAuxLayers = new AuxLayers();
        /// <summary>
        /// Type per part, read by getTerrainType, serializeExtra and isWalkable.
        /// </summary>
        private readonly HashMap<BaseObject, TerrainType> myTerrainTypes = new HashMap<BaseObject, TerrainType>(false, "");

        public override void onObjectCreated()
        {
            base.onObjectCreated();
            // The spot group added here is the one unSerializeExtra later gives a speed
            // coefficient.
            getEntity().add(GameContext.entityEngine.getValue<SpotGroupComponent>());
            _sys_getViewObject().GetComponent<MeshRenderer>().material.shader = MaterialUtils.shaderHSBA;
            getMesh().Clear();
        }

        #region LAYERS
        public bool isLocked(BaseObject meshPolygon)
        {
            return myAuxLayers.isLocked(meshPolygon);
        }

        public bool isHidden(BaseObject meshPolygon)
        {
            return myAuxLayers.isHidden(meshPolygon);
        }

        public bool isLocked(int index)
        {
            return myAuxLayers.isLocked(myPolygons[index]);
        }

        public bool isHidden(int index)
        {
            return myAuxLayers.isHidden(myPolygons[index]);
        }

        public void setLocked(BaseObject meshPolygon, bool isLocked)
        {
            myAuxLayers.setLocked(meshPolygon, isLocked);
        }

        public void setHidden(BaseObject meshPolygon, bool isHidden)
        {
            myAuxLayers.setHidden(meshPolygon, isHidden);
        }

        public static readonly float Z_FOR_FOG = EntityTransform.CalculateZ(50, 0f);
        /// <summary>
        /// Z given to parts added in editor mode.
        /// </summary>
        public static readonly float Z_FOR_GIZMO = EntityTransform.CalculateZ(49, 0f);
        #endregion Layers

        public bool ShowGizmoLines { get; set; }

        /// <summary>
        /// Re-registers every part's collider with this object as listener; the listener argument
        /// is not used.
        /// </summary>
        public override void addCollider(BaseObject listener = null)
        {
            IReadOnlyList<BaseObject> copyPolygons = myPolygons;
            for (int index = 0; index < copyPolygons.Count; index++)
            {
                copyPolygons[index].addCollider(this);
            }
        }

        public override void removeCollider()
        {
            IReadOnlyList<BaseObject> copyPolygons = myPolygons;
            for (int index = 0; index < copyPolygons.Count; index++)
            {
                copyPolygons[index].removeCollider();
            }
        }

        /// <summary>
        /// Appends the part, parents it at the container origin, moves it to Z_FOR_GIZMO in editor
        /// mode, and registers its collider. The caller sets its terrain type separately.
        /// </summary>
        public void addPolygon(BaseObject polygon)
        {
            myPolygons.Add(polygon);
            addChild(polygon, new Vector3(0f, 0f, 0f), false);
            if (GameContext.EditorMode)
            {
                polygon.transform.position = PositionUtils.SetZ(polygon.transform.position, Z_FOR_GIZMO);
            }
            polygon.addCollider(this);
        }

        public void removePolygon(int index)
        {
            BaseObject poly = myPolygons[index];
            // The part is destroyed before it leaves the list.
            poly.destroy();
            myPolygons.RemoveAt(index);
        }

        #region TERRAINTYPE
        public void setTerrainType(BaseObject meshPolygon, TerrainType terrainType)
        {
            myTerrainTypes.Put(meshPolygon, terrainType);
        }

        public TerrainType getTerrainType(BaseObject meshPolygon)
        {
            return myTerrainTypes[meshPolygon];
        }
        #endregion TERRAINTYPE

        public IReadOnlyList<BaseObject> getPolygons()
        {
            return myPolygons;
        }

        #region SERIALIZE
        /// <summary>
        /// For each part, writes "mode" (its TerrainType name), its layer flags, and then the
        /// part's own fields into the same item. A TerrainConnector adds "class" and "points"
        /// there.
        /// </summary>
        public override void serializeExtra(JsonSerializer serializer)
        {
            IReadOnlyList<BaseObject> polygons = myPolygons;
            JsonSerializer.Array array = serializer.addArray("polygons");
            for (int index = 0; index < polygons.Count; index++)
            {
                JsonSerializer itemSerializer = array.addItem();
                BaseObject polygon = polygons[index];
                itemSerializer.add("mode", myTerrainTypes[polygon].ToString());
                myAuxLayers.serialize(itemSerializer, polygon);
                polygon.serializeExtra(itemSerializer);
            }
        }

        /// <summary>
        /// Recreates one part. A TerrainPolygon comes from the registry, loads its fields, and gets
        /// editor mode and its type from "mode" (Single when missing) before modifications are
        /// applied. Any other type is created by type and loads its own fields.
        /// </summary>
        private BaseObject unSerializeTerrainPart(Type type, JsonSerializer item)
        {
            BaseObject newBaseObject;
            if (type == typeof(TerrainPolygon))
            {
                TerrainPolygon polygon = AnimatorRegistry.createFromJson<TerrainPolygon>(SystemStrings.strsyswhitepixel);
                polygon.setSequence(0);
                polygon.unSerializeExtra(item);
                polygon.setEditorMode(GameContext.EditorMode, (TerrainType)Enum.Parse(typeof(TerrainType), item.getString("mode", TerrainType.Single.ToString())));
                polygon.applyModifications();
                newBaseObject = polygon;
            }
            else
            {
                newBaseObject = createObject<BaseObject>(type);
                newBaseObject.unSerializeExtra(item);
            }

            return newBaseObject;
        }

        /// <summary>
        /// Rebuilds parts from the "polygons" array. Each item's "class" picks the type, with
        /// TerrainPolygon when it is empty. The part is loaded, then its type and layer flags are
        /// recorded, and only then is it added, so the type exists before its collider is
        /// registered. Afterwards, labels of the form speedCoefficient=value set the spot group's
        /// speed.
        /// </summary>
        public override void unSerializeExtra(JsonSerializer serializer)
        {
            IgnoredChildForResize = true;
            TransformDataComponent.SetAutoUpdate(true);
            registerForUpdates();
            JsonSerializer.Array array = serializer.getJsonSerializerArray("polygons");
            if (array != null)
            {
                for (int index = 0; index < array.size(); index++)
                {
                    JsonSerializer item = array.getItem(index);
                    Type polygonType = typeof(TerrainPolygon);
                    string polygonClass = item.getString("class");
                    if (!string.IsNullOrEmpty(polygonClass))
                    {
                        // Type.GetType resolves the full name written by
                        // TerrainConnector.serializeExtra.
                        polygonType = Type.GetType(polygonClass);
                    }

                    BaseObject meshPolygon = unSerializeTerrainPart(polygonType, item);
                    myTerrainTypes.Put(meshPolygon, (TerrainType)Enum.Parse(typeof(TerrainType), item.getString("mode", TerrainType.Single.ToString())));
                    myAuxLayers.unSerialize(item, meshPolygon);
                    addPolygon(meshPolygon);
                }
                // Added only when the array exists.
                getEntity().getValue<BlackboardComponent>(BlackboardComponent.index).AddLabel(ni.game.logic.SystemStrings.str_terrain);
            }
            SpotGroupComponent spotGroup = getEntity().getValue<SpotGroupComponent>(SpotGroupComponent.index);
            IReadOnlyList<Str> labels = getEntity().getValue<BlackboardComponent>(BlackboardComponent.index).GetLabels();
            for (int index = 0; index < labels.Count; index++)
            {
                string str = labels[index].String;
                // The prefix is 17 characters, so Substring(17) is the value:
                // "speedCoefficient=1.5" gives 1.5, parsed with the invariant culture. A value
                // that fails to parse leaves 0, which is still applied; with several such labels,
                // the last one wins.
                if (str.StartsWith("speedCoefficient="))
                {
                    float speedCoefficient;
                    float.TryParse(str.Substring(17), NumberStyles.Float, CultureInfo.InvariantCulture, out speedCoefficient);
                    spotGroup.SetSpeedCoefficient(speedCoefficient);
                }
            }
        }
        #endregion SERIALIZE

        public enum WalkType { Passable, Connector, Impassable, NoCollision }

        /// <summary>
        /// Compares each part's physics collider with the hit colliders. Any hit on an Exclude part
        /// returns Impassable at once, whatever the order. Otherwise a hit on a generically
        /// walkable type gives Passable, and without one the result is NoCollision, even if other
        /// part types were hit.
        /// </summary>
        public WalkType isWalkable(ItemList<Collider> raycastHits)
        {
            bool posibility = false;
            int hits = raycastHits.GetCount();
            IReadOnlyList<BaseObject> copyPolygons = myPolygons;
            int polyCount = copyPolygons.Count;
            for (int polyIndex = 0; polyIndex < polyCount; polyIndex++)
            {
                BaseObject polygon = copyPolygons[polyIndex];
                TerrainType terrainType = myTerrainTypes[polygon];
                Collider polygonPhysicCollider = polygon.getCollider().getPhysicCollider();
                bool isWalkable = TerrainManager.isGenericWalkableTerrain(terrainType);
                for (int hitsIndex = 0; hitsIndex < hits; hitsIndex++)
                {
                    Collider hit = raycastHits.GetItem(hitsIndex);
                    if (hit == polygonPhysicCollider)
                    {
                        if (terrainType == TerrainType.Exclude)
                        {
                            return WalkType.Impassable;
                        }
                        if (isWalkable)
                        {
                            posibility = true;
                        }
                    }
                }
            }
            return posibility ? WalkType.Passable : WalkType.NoCollision;
        }

        /// <summary>
        /// Re-runs the layer test for every TerrainConnector part, which refreshes their end spots.
        /// </summary>
        public void testConnectors()
        {
            IReadOnlyList<BaseObject> polygons = myPolygons;
            for (int index = 0; index < polygons.Count; index++)
            {
                TerrainConnector connector = polygons[index] as TerrainConnector;
                if (connector != null)
                {
                    connector.testConnection();
                }
            }
        }

        /// <summary>
        /// Smallest edge distance over TerrainPolygon parts that are not exceptPolygon and not of
        /// type Exclude; float.MaxValue when no part qualifies.
        /// </summary>
        public float getEdgeDistance(Vector2 testPosition, TerrainPolygon exceptPolygon = null)
        {
            float minDistance = float.MaxValue;
            IReadOnlyList<BaseObject> polygons = myPolygons;
            for (int index = 0; index < polygons.Count; index++)
            {
                TerrainPolygon polygon = polygons[index] as TerrainPolygon;
                if ((polygon != null) && (polygon != exceptPolygon) && (getTerrainType(polygon) != TerrainType.Exclude))
                {
                    float dist = polygon.getEdgeDistance(testPosition);
                    if (minDistance > dist)
                    {
                        minDistance = dist;
                    }
                }
            }
            return minDistance;
        }

        /// <summary>
        /// True when any non-Exclude TerrainPolygon other than exceptPolygon contains p; connectors
        /// are ignored.
        /// </summary>
        public bool containsPoint(Vector2 p, TerrainPolygon exceptPolygon = null)
        {
            IReadOnlyList<BaseObject> polygons = myPolygons;
            for (int index = 0; index < polygons.Count; index++)
            {
                TerrainPolygon polygon = polygons[index] as TerrainPolygon;
                if ((polygon != null) && (polygon != exceptPolygon) && (getTerrainType(polygon) != TerrainType.Exclude) && polygon.containsPoint(p))
                {
                    return true;
                }
            }
            return false;
        }
    }
}
