/*
 * A moving indicator that always shows the default indicator animation in its idle0 sequence,
 * where GreenIndicator uses idle1.
 */
using Core;
using ni.animation.mesh;
using ni.utils.str;
using ni.animation;
using ni.game.based;

namespace ni.game.logic.Indicators
{
    public class RedIndicator : Indicator
    {
        public override bool IsMoving { get; } = true;

        public RedIndicator(Entity parent, Str indicatorDot) : base(parent, indicatorDot)
        {
            myIndicatorMA = AnimatorRegistry.createFromJson<MeshAnimator>(SystemStrings.str_indicatorDefaultName, true);
            myIndicatorMA.setSequence(SystemStrings.str_idle0, SequenceSwitchType.Normal);
            initialize();
        }
    }
}
