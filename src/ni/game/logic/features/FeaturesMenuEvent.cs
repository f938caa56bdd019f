/*
 * Event payload that FeaturesMenuFeature.doActions fires with isShow set to true, carrying the
 * menu feature and the entity it was triggered on.
 */
using Core;
using ni.events;
using ni.game.logic.features;

namespace ni.game.logic.features
{
    public class FeaturesMenuEvent : AbstractEvent
    {
        public readonly FeaturesMenuFeature myFeaturesMenuFeature;
        public readonly Entity myEntity;
        public readonly bool myIsShow;

        public FeaturesMenuEvent(FeaturesMenuFeature featuresMenuFeature, Entity entity, bool isShow)
        {
            myFeaturesMenuFeature = featuresMenuFeature;
            myEntity = entity;
            myIsShow = isShow;
        }
    }
}
