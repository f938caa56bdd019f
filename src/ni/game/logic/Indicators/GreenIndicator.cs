/*
 * A moving indicator that always uses the default indicator animation in its idle1 sequence. It
 * takes no animation name, so the factory's indicatorName is not used.
 */
using Core;
using ni.animation.mesh;
using ni.utils.str;
using ni.animation;
using ni.game.based;

namespace ni.game.logic.Indicators
{
    public class GreenIndicator : Indicator
    {
        public override bool IsMoving { get; } = true;

        public GreenIndicator(Entity parent, Str indicatorDot) : base(parent, indicatorDot)
        {
            myIndicatorMA = AnimatorRegistry.createFromJson<MeshAnimator>(SystemStrings.str_indicatorDefaultName, true);
            myIndicatorMA.setSequence(SystemStrings.str_idle1, SequenceSwitchType.Normal);
            initialize();
        }
    }
}
