/*
 * Draws a spot as a flat circle mesh that is coloured by one texel of a spots texture.
 * onObjectCreated builds the UV table and the renderer and material. setup must follow it, because
 * setFrame and onDestroyEvent use the mesh it creates. setType and setFrame pick one of the UV
 * points; setCustomColor moves to a white pixel texture and tints it. The debug text shows the
 * room index and the cost of the attached SpotNode.
 */
using App;
using ni.animation;
using ni.utils.str;
using UnityEngine;
using ni.utils.colliders;
using ni.utils.mesh;
using ni.utils.material;
using ni.ui;
using ni.game.spots;

namespace ni.game.based {
    public abstract class SpotClass : Spot {
        public static Spot build(string objectName) {
            Spot spot = startObjectCreation<Spot>();

            construct(spot, objectName);

            return spot;
        }

        /// <summary>
        /// Names the spot and then runs onObjectCreated; setup is left to the caller.
        /// </summary>
        public static void construct(Spot spot, string objectName) {
            spot.name = objectName;
            spot.onObjectCreated();
        }
    }

    public class Spot : BaseObject {
        static readonly Str str_Textures_temp_spots = Str.create("Textures/utils/spots");
        static readonly Str str_Textures_temp_white = Str.create("Textures/utils/WhitePixel");
        Mesh myMesh;
        /// <summary>
        /// Number of UV points in the table and the limit setFrame checks the index against.
        /// </summary>
        const int TYPES_COUNT = 5;
        Vector2[] uvPoints;
        public int myType;
        public SpotNode mySpotData;
        bool isCustomColor;

        public override void onObjectCreated() {
            // UV x is 0.25 × i + 0.02 at y 0.5. For example, index 0 samples (0.02, 0.5) and index
            // 2 samples (0.52, 0.5).
            float step = 0.25f;
            uvPoints = new Vector2[TYPES_COUNT];

            for (int i = 0; i < uvPoints.Length; i++) {
                float sX = step * i;
                uvPoints[i] = new Vector2(sX + 0.02f, 0.5f);
            }

            var _resTex = GameContext.resourceManager.Load<Texture>(str_Textures_temp_spots);

            MeshRenderer spriteRenderer = _sys_getViewObject().AddComponent<MeshRenderer>();
            rendererHolder = new RendererHolder(spriteRenderer, TransformDataComponent, () => true);
            rendererHolder.allocMaterial("spot", ni.utils.material.MaterialUtils.shaderComplexTint);
            rendererHolder.setTexture(_resTex.Asset());
            // The default tint is white at quarter alpha until setCustomColor replaces it.
            rendererHolder.setColor(new Color(1, 1, 1, 0.25f));
            updateShader();
            rendererHolder.useAlphaWithCollider = true;
        }

        public void setup(float radius, bool createAndRegisterCollider = true) {
            // Builds the circle mesh with createCircleMesh(12, radius) and assigns it to a
            // MeshFilter added to the view object.
            myMesh = MeshUtils.createCircleMesh(12, radius);

            MeshFilter mf = _sys_getViewObject().AddComponent<MeshFilter>();
            mf.mesh = myMesh;

            if (createAndRegisterCollider) {
                addCollider();
            }
        }

        public override BaseCollider getCollider() {
            // Created on first request as a MeshCollider on the view object with no cooking
            // options, then reused.
            if (myCollider == null) {
                var meshcollidr = PositionUtils.GetOrAddComponent<MeshCollider>(_sys_getViewObject());
                meshcollidr.cookingOptions = MeshColliderCookingOptions.None;
                myCollider = new BaseCollider(this, meshcollidr, null);
            }
            return myCollider;
        }

        public void setCustomColor(string colorCode) {
            // Only the first call resets the UVs to frame 0 and switches to the white pixel
            // texture. Later calls only change the colour.
            if (!isCustomColor) {
                setFrame(0);
                var _resTex = GameContext.resourceManager.Load<Texture>(str_Textures_temp_white);
                rendererHolder.setTexture(_resTex.Asset());

                isCustomColor = true;
            }
            Color c = StringUtils.fromHex(colorCode);

            rendererHolder.setColor(c);
            updateShader();
        }

        public int getType() {
            return myType;
        }

        public void setType(int index) {
            // myType keeps the raw index even when setFrame falls back to 0 for an index past the
            // table.
            myType = index;
            setFrame(index);
        }

        /// <summary>
        /// Every vertex gets the same UV, so the whole circle takes one texel colour. The index is
        /// checked against the number of UV points, TYPES_COUNT.
        /// </summary>
        public void setFrame(int index) {
            // Reads the vertices of the mesh made by setup, so setup must have run first.
            int vLen = myMesh.vertices.Length;
            if (index >= uvPoints.Length) {
                index = 0;
            }

            var resUVs = new Vector2[vLen];
            for (int i = 0; i < vLen; i++) {
                resUVs[i] = uvPoints[index];
            }

            // Assigns the whole UV array at once, matching the vertex count read above.
            myMesh.uv = resUVs;
        }

        protected override void onDestroyEvent() {
            // Frees the mesh before the base destroy handling runs.
            MeshUtils.freeMesh(myMesh);

            base.onDestroyEvent();
        }

        public override void _debug_showTextInfo(bool bShow) {
            base._debug_showTextInfo(bShow);

            if (bShow && mySpotData != null) {
                // Looks up the room for this spot with argument 0; "NULL" is shown when there is
                // none.
                var room = SpotManager.getRoom(mySpotData, 0);

                string roomIndex = "NULL";
                if (room != null) {
                    roomIndex = room.getValue().myIndex.ToString();
                }

                _debug_getTextInfo().setTextAsIs(roomIndex + "\n cost=" + mySpotData.Cost);
            }
        }
    }
}
