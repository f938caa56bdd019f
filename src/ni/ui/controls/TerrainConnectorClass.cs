/*
 * Builds terrain display objects. build creates a connector, optionally parents it, and draws its
 * points as a line in the connector's local space. createByPoints creates a polygon from a
 * white-pixel template, labels it as terrain, optionally rounds its corners, and applies
 * editor-mode coloring.
 */
using System.Collections.Generic;
using ni.game.based;
using ni.animation;
using ni.animation.mesh;
using ni.game.logic;
using ni.terrain;
using ni.utils.str;
using ni.utils.material;
using App;
using Spots;

namespace ni.ui.controls
{
    public abstract class TerrainConnectorClass : TerrainConnector
    {
        public static TerrainConnector build(List<PolyPoint> polyPoints, BaseObject parent = null)
        {
            var connector = BaseObject.startObjectCreation<TerrainConnector>();
            construct(connector, polyPoints, parent);
            return connector;
        }

        public static void construct(TerrainConnector connector, List<PolyPoint> polyPoints, BaseObject parent = null)
        {
            // Creation runs before the line renderer is fetched and configured.
            connector.onObjectCreated();

            if (parent != null)
            {
                parent.addChild(connector);
            }

            var lr = connector.getLineRenderer();

            lr.startWidth = WIDTH;
            lr.endWidth = WIDTH;
            connector.addPolypoints(polyPoints);
            // The position count is set before the loop, because SetPosition writes by index
            // within that count.
            lr.positionCount = polyPoints.Count;

            for (int i = 0; i < polyPoints.Count; i++)
            {
                var point = polyPoints[i];
                lr.SetPosition(i, point.Position);
            }

            // Positions are interpreted relative to the connector's transform.
            lr.useWorldSpace = false;
            connector.setColor(TerrainManager.myConnectorColor, 0.5f);
        }

        /// <summary>
        /// The terrain type is used here only to pick the editor color; myTerrainType is not
        /// assigned.
        /// </summary>
        public static TerrainPolygon createByPoints(List<PolyPoint> points, TerrainType terrainType, bool roundCorners = false, float radius = 0.32f, bool isometric = false)
        {
            var obj = AnimatorRegistry.createFromJson<TerrainPolygon>(SystemStrings.strsyswhitepixel);
            obj.setSequence(0, SequenceSwitchType.Normal);
            obj.getEntity().get<BlackboardComponent>(BlackboardComponent.index).AddLabel(SystemStrings.str_terrain);

            obj.addPoints(points);

            if (roundCorners)
                obj.roundCorners(radius, isometric);

            obj.setEditorMode(GameContext.EditorMode, terrainType);
            obj.applyModifications();
            return obj;
        }
    }
}
