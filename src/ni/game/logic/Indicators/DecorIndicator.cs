/*
 * Builds an immobile indicator from the named animation, starts its default sequence and places it
 * in the parent's shared container for the given dot.
 */
using Core;
using ni.animation;
using ni.animation.mesh;
using ni.game.based;
using ni.game.logic.features;
using ni.serialization;
using ni.utils.str;

namespace ni.game.logic.Indicators
{
    public class DecorIndicator : Indicator
    {
        public DecorIndicator(Entity parent, Str indicatorName, Str indicatorDot) : base(parent, indicatorDot)
        {
            myIndicatorMA = AnimatorRegistry.createFromJson<MeshAnimator>(indicatorName, true);
            myIndicatorMA.setSequence(myIndicatorMA.getDefaultSequence(), SequenceSwitchType.Normal);
            initialize();
        }

        /// <summary>
        /// This property has no initializer, so it is false and the indicator joins the immobile
        /// container.
        /// </summary>
        public override bool IsMoving { get; }
    }
}
