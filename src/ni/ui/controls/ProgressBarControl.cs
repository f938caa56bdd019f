/*
 * Shows progress by cropping the single quad of the current mesh frame instead of using child
 * parts. At creation it records the UV edge vectors and the bar's full width and height from the
 * frame's corners. Each cropBar call then moves two UV corners and two vertices to the given
 * fraction. It can run vertical or horizontal, and in a scrollable variant the UV is cropped from
 * the opposite edge. A destroy handler crops back to 1 so the frame is left whole.
 */
using ni.events;
using ni.game.based;
using ni.serialization;
using ni.utils.str;
using ni.utils.math;
using ni.utils.material;
using ni.animation.mesh;

namespace ni.ui.controls
{
    public class ProgressBarControl : MeshAnimator
    {
        private float myRange
        {
            get
            {
                return myMaxValue - myMinValue;
            }
        }
        private float myMinValue;
        private float myMaxValue = 1f;
        private float myCurrentValue;
        private bool isVertical = false;
        private bool isScrollable = false;

        private UnityEngine.Vector2 myVerticalUV;
        private UnityEngine.Vector2 myHorizontalUV;
        private float myBarWidth;
        private float myBarHeight;

        public override void onObjectCreated()
        {
            base.onObjectCreated();

            var frame = getCurrentFrame();
            var mesh = frame.uv;

            // A frame with no UVs leaves the edge vectors and bar size at zero; cropBar also
            // returns early on such a frame.
            if (mesh.Length == 0)
                return;

            // The code treats corners 0 to 1 as the vertical edge and 0 to 3 as the horizontal
            // edge of the UV quad.
            myVerticalUV = mesh[1] - mesh[0];
            myHorizontalUV = mesh[3] - mesh[0];

            var verticies = frame.vertices;

            // Width is measured from vertex 1 to vertex 2 and height from vertex 0 to vertex 1,
            // matching the corner pairs cropBar rewrites.
            myBarWidth = verticies[2].x - verticies[1].x;
            myBarHeight = verticies[1].y - verticies[0].y;

            // Crops to the loaded value, e.g. min 0, max 10, current 4 gives 0.4.
            cropBar((myCurrentValue - myMinValue) / (myMaxValue - myMinValue));

            // On destroy the frame is restored by cropping to the full fraction of 1, which
            // restores the full bar.
            addDestroyHandler(() =>
            {
                cropBar(1f);
            });
        }


        public float getValue()
        {
            return myCurrentValue;
        }

        /// <summary>
        /// Clamps to the range. An unchanged value returns early unless forceUpdateMesh is true,
        /// which re-crops the mesh anyway.
        /// </summary>
        public void setValue(float value, bool forceUpdateMesh = false)
        {
            value = UnityEngine.Mathf.Clamp(value, myMinValue, myMaxValue);

            if (NIMathUtils.notEqual(myCurrentValue, value))
            {
                myCurrentValue = value;
            }
            else
            {
                if (!forceUpdateMesh)
                    return;
            }

            cropBar((myCurrentValue - myMinValue) / myRange);
        }

        public float getMinValue()
        {
            return myMinValue;
        }

        public void setMinValue(float value)
        {
            myMinValue = value;
        }

        public float getMaxValue()
        {
            return myMaxValue;
        }

        public void setMaxValue(float value)
        {
            myMaxValue = value;
        }

        public override void serialize(JsonSerializer serializer)
        {
            base.serialize(serializer);
            serializer.add("minValue", myMinValue);
            serializer.add("maxValue", myMaxValue);
            serializer.add("currentValue", myCurrentValue);
            serializer.add("isVertical", isVertical);
            // Written only when true; the reader's default of false covers the missing key.
            if (isScrollable) serializer.add("isScrollable", isScrollable);
        }

        protected override void _unSerializeImpl(JsonSerializer serializer)
        {
            // Fields are read before the base call, so they are already set while the base
            // implementation runs.
            myMinValue = serializer.getFloat("minValue", 0.0f);
            myMaxValue = serializer.getFloat("maxValue", 1.0f);
            myCurrentValue = serializer.getFloat("currentValue", 0.0f);
            isVertical = serializer.getBool("isVertical", false);
            isScrollable = serializer.getBool("isScrollable", false);
            base._unSerializeImpl(serializer);
        }

        /// <summary>
        /// Each call rebuilds the far corners from the fixed near corners plus edge times value, so
        /// repeated calls set an absolute size rather than shrinking cumulatively. Example:
        /// horizontal, not scrollable, edge (1,0), uv[0] (0,0), value 0.5 gives uv[3] = (0.5,0).
        /// </summary>
        private void cropBar(float value)
        {
            var frame = getCurrentFrame();
            var uv = frame.uv;

            if (uv.Length == 0)
                return;

            //update uv
            if (isVertical)
            {
                // Scrollable mode moves the near UV corners back from the far ones instead, so the
                // visible texture is the end of the strip rather than its start.
                if (isScrollable)
                {
                    uv[0] = new UnityEngine.Vector2(uv[1].x - myVerticalUV.x * value, uv[1].y - myVerticalUV.y * value);
                    uv[3] = new UnityEngine.Vector2(uv[2].x - myVerticalUV.x * value, uv[2].y - myVerticalUV.y * value);
                }
                else
                {
                    uv[1] = new UnityEngine.Vector2(uv[0].x + myVerticalUV.x * value, uv[0].y + myVerticalUV.y * value);
                    uv[2] = new UnityEngine.Vector2(uv[3].x + myVerticalUV.x * value, uv[3].y + myVerticalUV.y * value);
                }
            }
            else
            {
                if (isScrollable)
                {
                    uv[0] = new UnityEngine.Vector2(uv[3].x - myHorizontalUV.x * value, uv[3].y - myHorizontalUV.y * value);
                    uv[1] = new UnityEngine.Vector2(uv[2].x - myHorizontalUV.x * value, uv[2].y - myHorizontalUV.y * value);
                }
                else
                {
                    uv[2] = new UnityEngine.Vector2(uv[1].x + myHorizontalUV.x * value, uv[1].y + myHorizontalUV.y * value);
                    uv[3] = new UnityEngine.Vector2(uv[0].x + myHorizontalUV.x * value, uv[0].y + myHorizontalUV.y * value);
                }
            }

            // The edited arrays come from the current frame and are then assigned to the live
            // mesh.
            getMesh().uv = uv;

            //update verticies
            var vertices = frame.vertices;

            if (isVertical)
            {
                vertices[1] = new UnityEngine.Vector3(vertices[1].x, vertices[0].y + myBarHeight * value, vertices[1].z);
                vertices[2] = new UnityEngine.Vector3(vertices[2].x, vertices[3].y + myBarHeight * value, vertices[2].z);
            }
            else
            {
                // Example: bar width 4 and value 0.25 put vertices 2 and 3 one unit right of
                // vertices 1 and 0.
                vertices[2] = new UnityEngine.Vector3(vertices[1].x + myBarWidth * value, vertices[2].y, vertices[2].z);
                vertices[3] = new UnityEngine.Vector3(vertices[0].x + myBarWidth * value, vertices[3].y, vertices[3].z);
            }

            getMesh().vertices = vertices;
        }
    }
}
