/*
 * Draws a progress bar from two child parts, "progress" and "mask", using stencil testing so the
 * mask can clip the bar. onObjectCreated looks up both parts and gives them matching stencil
 * settings. Width and height changes pass down to both parts. onApplyModifications places the
 * progress part by the current value's fraction of the min-to-max range. setValue clamps the
 * value, calls the listener only on a real change, and re-runs that layout. Min, max, current
 * value and the multiline flag go through serialization under fixed keys.
 */
using ni.events;
using ni.game.based;
using ni.serialization;
using ni.utils.str;
using ni.utils.math;
using ni.utils.material;
using ni.animation.mesh;
using ni.ui.alignment;
using Collections;

namespace ni.ui.controls
{
    public class ProgressBarCompositeAnimator : MeshAnimator
    {
        /// <summary>
        /// Width of the value range. It is zero when min equals max, which getFraction guards
        /// against.
        /// </summary>
        private float myRange
        {
            get
            {
                return myMaxValue - myMinValue;
            }
        }
        private float myMinValue;
        /// <summary>
        /// With min defaulting to 0, an unconfigured bar covers the range 0 to 1.
        /// </summary>
        private float myMaxValue = 1f;
        private float myCurrentValue;
        private BaseObject myProgress = null;
        private BaseObject myMask = null;
        private bool myMultilineMode;

        /// <summary>
        /// Called from setValue only when the stored value actually changes, never on a forced
        /// refresh of an unchanged value.
        /// </summary>
        private ValueCallback<float> myFloatDelegate;

        /// <summary>
        /// Both parts get the same mask, so the mask's stencil pass and the progress part's Equal
        /// test compare the same bits.
        /// </summary>
        private const int ProgressStencilMask = 255;

        public override void onObjectCreated()
        {
            base.onObjectCreated();

            // Both parts are used right away without null checks, so the template must define
            // parts with exactly these names.
            myProgress = getPart(Str.create("progress"));
            myMask = getPart(Str.create("mask"));
            myProgress.setCalcVars(this);
            // The mask always passes the stencil test and the progress part compares with Equal.
            // This pairing is what lets the mask clip the shifted bar in single-line mode.
            myMask.rendererHolder.allocMaterial("mask", MaterialUtils.shaderStencilMask);
            myMask.stencilComp = (int)UnityEngine.Rendering.CompareFunction.Always;
            myMask.stencilMask = ProgressStencilMask;
            myMask.updateShader();
            myProgress.stencilMask = ProgressStencilMask;
            myProgress.stencilComp = (int)UnityEngine.Rendering.CompareFunction.Equal;
            myProgress.updateShader();

            myMask.setCalcVars(this);

            // Lays the parts out once for the value loaded before creation.
            applyModifications();
        }

        /// <summary>
        /// The parts stay null until onObjectCreated looks them up, so earlier size changes resize
        /// only this object.
        /// </summary>
        protected override void onSetWindowWidth(float width)
        {
            base.onSetWindowWidth(width);

            if (myProgress != null)
                myProgress.setWindowWidth(width);
            if (myMask != null)
                myMask.setWindowWidth(width);
        }

        protected override void onSetWindowHeight(float height)
        {
            base.onSetWindowHeight(height);

            if (myProgress != null)
                myProgress.setWindowHeight(height);
            if (myMask != null)
                myMask.setWindowHeight(height);
        }

        protected override void onApplyModifications()
        {
            base.onApplyModifications();

            if (myMultilineMode)
            {
                if (myProgress != null)
                {
                    // Multiline mode stretches the bar to the value's fraction of the range times
                    // width and pins it to the top-left. For example, a fraction of 0.25 in a
                    // width of 4 gives a bar 1 wide.
                    var w = getWindowWidth();
                    myProgress.setWindowWidth(getFraction() * w);
                    myProgress.applyModifications();
                    Anchor.AlignLeftTop(myProgress.getAlignmentHolder(), getAlignmentHolder(), 0, 0, Anchor.LEFT_TOP);
                }
            }
            else
            {
                if (myProgress != null)
                {
                    // Applied before reading the width, so the offset below uses the part's
                    // laid-out width.
                    myProgress.applyModifications();
                    var w = myProgress.getWindowWidth();
                    // Single-line mode keeps the full bar width and shifts it left by the missing
                    // part. For example, a width of 4 and a fraction of 0.25 gives dx = 1 - 4 = -3,
                    // so only 1 unit stays under the mask. The fraction is the value's share of
                    // the range between min and max.
                    var dx = getFraction() * w - w;
                    Anchor.AlignLeftTop(myProgress.getAlignmentHolder(), getAlignmentHolder(), dx, 0, Anchor.LEFT_TOP);
                }

                // The mask stays pinned at zero offset while the progress part slides beneath it.
                if (myMask != null)
                {
                    myMask.applyModifications();
                    Anchor.AlignLeftTop(myMask.getAlignmentHolder(), getAlignmentHolder(), 0, 0, Anchor.LEFT_TOP);
                }
            }
        }

        public float getValue()
        {
            return myCurrentValue;
        }

        /// <summary>
        /// Example: min 10, max 20, current 15 gives 5 / 10 = 0.5. A zero range returns 0 instead
        /// of dividing by zero.
        /// </summary>
        private float getFraction()
        {
            return myRange != 0f ? (myCurrentValue - myMinValue) / myRange : 0f;
        }

        public void setListener(ValueCallback<float> voidDelegateFloatParam)
        {
            myFloatDelegate = voidDelegateFloatParam;
        }

        /// <summary>
        /// Example: with range 0 to 1, a value of 1.5 is stored as 1. An unchanged value returns
        /// early unless forceUpdateMesh is true, which re-lays out the bar without calling the
        /// listener.
        /// </summary>
        public void setValue(float value, bool forceUpdateMesh = false)
        {
            value = UnityEngine.Mathf.Clamp(value, myMinValue, myMaxValue);

            if (NIMathUtils.notEqual(myCurrentValue, value))
            {
                myCurrentValue = value;

                if (myFloatDelegate != null)
                    myFloatDelegate(value);
            }
            else
            {
                if (!forceUpdateMesh)
                    return;
            }

            applyModifications();
        }

        public float getMinValue()
        {
            return myMinValue;
        }

        /// <summary>
        /// Changing min or max neither re-clamps the current value nor re-lays out the bar.
        /// setValue(getValue(), true) does both.
        /// </summary>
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

        /// <summary>
        /// Writes the four keys that unSerialize and unSerializeExtra read back, which default to
        /// 0, 1, 0 and false.
        /// </summary>
        public override void serialize(JsonSerializer serializer)
        {
            base.serialize(serializer);
            serializer.add("minValue", myMinValue);
            serializer.add("maxValue", myMaxValue);
            serializer.add("currentValue", myCurrentValue);
            serializer.add("multilineMode", myMultilineMode);
        }

        public override void unSerializeExtra(JsonSerializer serializer)
        {
            base.unSerializeExtra(serializer);
            myMinValue = serializer.getFloat("minValue", 0.0f);
            myMaxValue = serializer.getFloat("maxValue", 1.0f);
            myCurrentValue = serializer.getFloat("currentValue", 0.0f);
            myMultilineMode = serializer.getBool("multilineMode", false);
        }

        public override void unSerialize(JsonSerializer serializer)
        {
            base.unSerialize(serializer);
            myMinValue = serializer.getFloat("minValue", 0.0f);
            myMaxValue = serializer.getFloat("maxValue", 1.0f);
            myCurrentValue = serializer.getFloat("currentValue", 0.0f);
            myMultilineMode = serializer.getBool("multilineMode", false);
        }

        /// <summary>
        /// Adds nothing to the base; the fields are read in unSerialize and unSerializeExtra.
        /// </summary>
        protected override void _unSerializeImpl(JsonSerializer serializer)
        {
            base._unSerializeImpl(serializer);
        }
    }
}
