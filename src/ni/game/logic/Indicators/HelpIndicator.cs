/*
 * Extends the default indicator with an endless fade cycle. It starts fully transparent, waits,
 * fades to opaque, waits, and fades back again. Both waits are drawn once per indicator. remove
 * stops the cycle before the default teardown runs.
 */
using Core;
using ni.game.logic.features;
using ni.animation;
using ni.animation.mesh;
using ni.tween;
using ni.tween.ease;
using ni.utils.math;
using ni.utils.str;
using UnityEngine;
using Entity = Core.Entity;

namespace ni.game.logic.Indicators
{
    public class HelpIndicator : DefaultIndicator
    {
        private ITween showAndHideIndicatorTween;

        public HelpIndicator(Entity parent, FeatureBase featureBase, Str indicatorName, Str indicatorDot) : base(parent, featureBase, indicatorName, indicatorDot)
        {
            addShowHideTween();
        }
        
        private void addShowHideTween()
        {
            myIndicatorMA.setAlpha(0);

            // Random.value lies between 0 and 1, so each wait falls between 1 and 4. For example,
            // 0.5 gives a wait of 2.5.
            var hideIndicatorTime = 1 + Random.value * 3;
            var showIndicatorTime = 1 + Random.value * 3;

            // The tweens with empty callbacks act only as timed pauses between the two alpha
            // fades, each of which lasts 0.5.
            this.showAndHideIndicatorTween = new TweenChain(new ITween[]
            {
                new Tween(showIndicatorTime, 0, 1, null, value => { }),
                TweenEffects.alphaEffect(myIndicatorMA, true, 0, 1, 0.5f),
                new Tween(hideIndicatorTime, 0, 1, null, value => { }),
                TweenEffects.alphaEffect(myIndicatorMA, true, 1, 0, 0.5f)
            }, false).repeatable(true);

            TweenEngine.addTween(this.showAndHideIndicatorTween);
        }
        
        public override void remove()
        {
            if (showAndHideIndicatorTween != null)
            {
                TweenEngine.removeTween(showAndHideIndicatorTween);
            }

            base.remove();
        }
    }
}
