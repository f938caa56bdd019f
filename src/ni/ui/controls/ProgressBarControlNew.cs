/*
 * Shows progress by resizing this object's own window along one axis to a percentage of a stored
 * full size. initialize records that full size, so it must run before setPercentage, or the bar
 * stays at size 0. Only isVertical is serialized.
 */
using ni.animation.mesh;
using ni.utils.math;

namespace ni.ui.controls
{
    public class ProgressBarControlNew : MeshAnimator
    {
        private float myBarSize = 0f;
        private float myCurrentPercent = 0f;

        private bool isVertical = false;

        /// <summary>
        /// A nonzero size is taken as given. Otherwise the current window height or width is used,
        /// depending on isVertical, so it should run after sizing and deserialization.
        /// </summary>
        public void initialize(float size = 0f)
        {
            if (NIMathUtils.notZero(size))
            {
                myBarSize = size;
                return;
            }

            myBarSize = isVertical ? getWindowHeight() : getWindowWidth();
        }

        public void setPercentage(float percent, bool forceSet = false)
        {
            // Example: full size 4 and percent 0.25 set the width to 1. Inputs outside 0 to 1 are
            // clamped first.
            percent = UnityEngine.Mathf.Clamp(percent, 0.0f, 1.0f);

            // The non-short-circuit | evaluates both sides; forceSet resizes even when the
            // percentage is unchanged.
            if (NIMathUtils.notEqual(myCurrentPercent, percent) | forceSet)
            {
                myCurrentPercent = percent;

                setSize(myBarSize * percent);
            }
        }

        public override void serialize(serialization.JsonSerializer serializer)
        {
            base.serialize(serializer);

            serializer.add("isVertical", isVertical);
        }

        public override void unSerializeExtra(serialization.JsonSerializer serializer)
        {
            base.unSerializeExtra(serializer);

            isVertical = serializer.getBool("isVertical", false);
        }

        private void setSize(float value)
        {
            getAlignmentHolder();
            if (isVertical)
            {
                setWindowHeight(value);
            }
            else
            {
                setWindowWidth(value);
            }
        }
    }
}
