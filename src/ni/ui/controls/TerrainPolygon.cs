/*
 * Polygon mesh used for terrain. The factory builds it from points, stores its terrain type, and
 * applies editor coloring. setEditorMode shows gizmo lines and a faint fill and border in editor
 * mode and makes both fully transparent otherwise. setupAppearance gives a separate display with a
 * border, a layer and no collider.
 */
using System.Collections.Generic;
using ni.game.based;
using ni.animation;
using ni.game.logic;
using ni.terrain;
using ni.utils.str;
using ni.animation.mesh;
using App;
using Spots;

namespace ni.ui.controls
{
    public abstract class TerrainPolygonClass : TerrainConnector
    {
        /// <summary>
        /// Points are added before corner rounding, and applyModifications runs last after all
        /// geometry and color settings.
        /// </summary>
        public static TerrainPolygon createByPoints(List<PolyPoint> points, TerrainType terrainType, bool roundCorners = false, float radius = 0.32f, bool isometric = false)
        {
            var obj = AnimatorRegistry.createFromJson<TerrainPolygon>(SystemStrings.strsyswhitepixel);
            obj.setSequence(0, SequenceSwitchType.Normal);
            obj.getEntity().get<BlackboardComponent>(BlackboardComponent.index).AddLabel(SystemStrings.str_terrain);

            obj.addPoints(points);

            if (roundCorners)
                obj.roundCorners(radius, isometric);

            obj.myTerrainType = terrainType;
            obj.setEditorMode(GameContext.EditorMode, terrainType);
            obj.applyModifications();
            return obj;
        }
    }

    public class TerrainPolygon : MeshPolygon, ITerrainPart
    {
        public TerrainType myTerrainType;

        public void setEditorMode(bool editorMode, TerrainType terrainType)
        {
            // Maps the terrain type to a color through TerrainManager.
            setEditorMode(editorMode, TerrainManager.getColorByMode(terrainType));
        }

        /// <summary>
        /// Editor mode sets fill and border alpha to 0.2 and RGBT to the color with alpha 1.
        /// Otherwise both alphas drop to 0 and RGBT is left as it was.
        /// </summary>
        public override void setEditorMode(bool editorMode, UnityEngine.Color color)
        {
            if (editorMode)
            {
                ShowGizmoLines = true;
                setGizmoLinesColor(color);
                setAlpha(0.2f);
                setBorderAlpha(0.2f);
                RGBT = new UnityEngine.Vector4(color.r, color.g, color.b, 1.0f);
            }
            else
            {
                ShowGizmoLines = false;
                setAlpha(0);
                setBorderAlpha(0);
            }
        }

        public override void serializeExtra(ni.serialization.JsonSerializer serializer)
        {
            base.serializeExtra(serializer);

            // Stores the runtime type's full name, e.g. "ni.ui.controls.TerrainPolygon" for this
            // class.
            serializer.add("class", GetType().ToString());
        }

        /// <summary>
        /// The color and alpha assigned here take effect through the updateShader call at the end.
        /// </summary>
        public void setupAppearance(int layer, UnityEngine.Color borderColor, UnityEngine.Color polygonColor)
        {
            TransformDataComponent.SetLayer(layer);
            ShowGizmoLines = true;
            drawBorder(borderColor, 1);
            removeCollider();
            alpha = BuildingCreationManager.SHOW_ALPHA;
            TransformDataComponent.SetAutoUpdate(true);
            RGBT = polygonColor;

            updateShader();
        }

        /// <summary>
        /// Without a renderer holder the call does nothing, and the value is not kept.
        /// </summary>
        public override void setAlpha(float value)
        {
            if (rendererHolder != null)
            {
                alpha = value;
                updateShader();
            }
        }

        /// <summary>
        /// Returns 0 when the polygon has no border.
        /// </summary>
        public float getBorderAlpha()
        {
            if (myBorder != null)
                return myBorder.getAlpha();

            return 0.0f;
        }

        /// <summary>
        /// Keeps the stored border color and changes only its alpha; it does nothing when there is
        /// no border.
        /// </summary>
        public void setBorderAlpha(float value)
        {
            if (myBorder != null)
            {
                myBorder.setColor(myBorderColor, value);
            }
        }
    }
}
