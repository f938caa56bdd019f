/*
 * A default indicator whose highlight condition drops the path check. It depends only on whether
 * the feature can act on the parent entity.
 */
using App.Processing;
using Core;
using ni.game.logic.features;
using ni.tween;
using ni.tween.ease;
using ni.utils.math;
using ni.utils.str;
using UnityEngine;
using Entity = Core.Entity;

namespace ni.game.logic.Indicators
{
    public class RepairIndicator : DefaultIndicator
    {
        public RepairIndicator(Entity parent, FeatureBase featureBase, Str indicatorName, Str indicatorDot) : base(parent, featureBase, indicatorName, indicatorDot)
        {
        }

        protected override ConditionCheck checkCondition()
        {
            return () => myFeature.canDoActions(myParentEntity);
        }
    }
}
