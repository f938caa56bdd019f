/*
 * A moving indicator that plays the electric-indicator animation over its parent entity. It
 * removes itself when an ElectricityAddedEvent names its parent, or when the feature it was
 * created for is unbound. The constructor creates the animator before calling initialize. That
 * initialize call registers the unbind callback and the event listener. remove reverses both
 * registrations before the base removal.
 */
using App;
using ni.animation;
using ni.animation.mesh;
using ni.game.logic;
using ni.game.logic.Indicators;
using ni.game.logic.features;
using ni.utils.str;

namespace rescueteam.logic.indicators
{
    public class ElectricityIndicator : Indicator
    {
        protected readonly FeatureBase myFeature;
        private ni.events.IListenerHolder myIndicatorListener;

        public override bool IsMoving => true;

        public ElectricityIndicator(Core.Entity parent, FeatureBase featureBase, Str dotName) : base(parent, dotName) 
        {
            myFeature = featureBase;
            myIndicatorMA = AnimatorRegistry.createFromJson<MeshAnimator>(RescueTeamStrings.str_electricindicator, true);
            myIndicatorMA.setSequence(myIndicatorMA.getDefaultSequence(), SequenceSwitchType.Normal);
            initialize();
        }

        protected override void initialize()
        {
            base.initialize();
            myParentEntity.GetComponent<Components.GameObjectDescriptorComponent>(Components.GameObjectDescriptorComponent.index).AddUnbindCallback(myFeature, remove);
            myIndicatorListener = GameContext.eventRouter.registerListener<ElectricityAddedEvent>((evt) =>
            {
                // Only events for this indicator's own parent entity trigger removal, compared
                // with Equals.
                if (evt.myEntity.Equals(myParentEntity))
                {
                    remove();
                }
            } );
        }

        public override void remove()
        {
            remove(true);
        }

        /// <summary>
        /// Stops listening and drops the unbind callback first, so neither can call remove again
        /// after the base removal.
        /// </summary>
        public override void remove(bool withSortContainer)
        {
            if (myIndicatorListener != null)
            {
                myIndicatorListener.unlisten();
            }
            myParentEntity.GetComponent<Components.GameObjectDescriptorComponent>(Components.GameObjectDescriptorComponent.index).RemoveUnbindCallback(myFeature, remove);
            base.remove(withSortContainer);
        }
    }
}
