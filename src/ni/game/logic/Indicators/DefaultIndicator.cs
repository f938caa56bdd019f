/*
 * Shows an indicator whose look is refreshed from a feature. Each refresh passes the feature the
 * parent entity, the indicator animation, the two sequence names and a condition delegate, and
 * updateHighlight decides what to show. Refreshes come from a job scheduled with delay 250 and
 * from action events named SpotUnblocked or registerWorkerRole. remove stops both sources before
 * the base class takes the animation out.
 */
using System;
using App;
using App.Processing;
using Core;
using ni.animation;
using ni.animation.mesh;
using ni.events;
using ni.game.based;
using ni.game.gameresources.events;
using ni.game.logic.features;
using ni.game.logic.workqueue;
using ni.tween;
using ni.utils.str;
using ni.algo.graph;
using Entity = Core.Entity;

namespace ni.game.logic.Indicators
{
    public class DefaultIndicator : Indicator
    {
        protected readonly FeatureBase myFeature;

        private IListenerHolder myIndicatorListener;
        /// <summary>
        /// Holds the job id from Schedule. remove treats any value above zero as a live job and
        /// then resets it to 0, so a second remove does not cancel again.
        /// </summary>
        private int myUpdateIndicatorJob;

        public override bool IsMoving { get; } = true;
        
        public DefaultIndicator(Entity parent, FeatureBase featureBase, Str indicatorName, Str indicatorDot) : base(parent, indicatorDot)
        {
            myFeature = featureBase;
            myIndicatorMA = AnimatorRegistry.createFromJson<MeshAnimator>(indicatorName, true);
            myIndicatorMA.setSequence(myIndicatorMA.getDefaultSequence(), SequenceSwitchType.Normal);
            initialize();
        }

        /// <summary>
        /// Sealed, and called from this class's constructor. Subclasses therefore add their own
        /// setup in their constructors, after base.initialize has placed the animation.
        /// </summary>
        protected sealed override void initialize()
        {
            base.initialize();
            myIndicatorListener = GameContext.eventRouter.registerListener(delegate (ActionEvent evt)
            {
                if (evt.ACTION.Equals("SpotUnblocked") || evt.ACTION.Equals("registerWorkerRole"))
                {
                    // The refresh is scheduled with delay 0 on the gameplay processor instead of
                    // running inside the event callback.
                    GameContext.gameplayProcessor.Schedule(0, delegate ()
                    {
                        update();
                    }, "updateIndicator", false);
                }
            });

            myUpdateIndicatorJob = GameContext.gameplayProcessor.Schedule(250, delegate ()
            {
                update();
            }, "updateBuildingIndicator", true);
        }
        
        public override void remove(bool withSortContainer = true)
        {
            if (myIndicatorListener != null)
            {
                myIndicatorListener.unlisten();
            }

            if (myUpdateIndicatorJob > 0)
            {
                GameContext.gameplayProcessor.Cancel(myUpdateIndicatorJob);
            }
            myUpdateIndicatorJob = 0;
            base.remove(withSortContainer);
        }

        public override void update()
        {
            // idle1 and idle0 are passed as the two candidate sequences. checkCondition supplies
            // the delegate that the feature evaluates.
            myFeature.updateHighlight(myParentEntity, myIndicatorMA, SystemStrings.str_idle1, SystemStrings.str_idle0, checkCondition());
        }

        private bool _checkCondition()
        {
            return myFeature.canDoActions(myParentEntity) && PathFinderServer.isPathExist(myParentEntity, out _, SystemStrings.str_worker);
        }

        /// <summary>
        /// Returns the check that update uses. By default it requires the feature to allow actions
        /// on the parent and a worker path to the parent to exist.
        /// </summary>
        protected virtual ConditionCheck checkCondition()
        {
            return _checkCondition;
        }
    }
}
