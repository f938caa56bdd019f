/*
 * Builds mesh polygons and keeps terrain points: build makes a MeshPolygon from the named
 * animator's data through AnimatorRegistry, then construct runs its onObjectCreated; PolyPoint
 * holds a point's position with its animator and line renderer.
 */
using ni.animation;
using ni.animation.mesh;
using ni.utils.str;
using UnityEngine;

namespace ni.ui.controls
{
    public class PolyPoint
    {
        public MeshAnimator RubberSquare { get; set; }
        public LineRenderer LineRenderer { get; set; }
        /// <summary>
        /// Relative to the terrain object, like every ITerrainPart point.
        /// </summary>
        public Vector2 Position { get; set; }

        public PolyPoint(Vector2 position)
        {
            Position = position;
        }
    }
    
    public abstract class MeshPolygonClass: MeshPolygon
    {
        public static MeshPolygon build(Str animatorName, bool gameplayTime = false)
        {
            // gameplayTime goes to the registry unchanged; false unless given.
            var meshPolygon = AnimatorRegistry.createFromJson<MeshPolygon>(animatorName, gameplayTime);
            construct(meshPolygon);
            return meshPolygon;
        }
        
        public static void construct(MeshPolygon meshPolygon)
        {
            // build already calls this, so a polygon made by build must not be passed here again.
            meshPolygon.onObjectCreated();
        }
    }
}
