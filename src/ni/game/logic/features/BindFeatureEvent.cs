/*
 * Immutable event payload, an AbstractEvent, that pairs one entity with one feature for the
 * ni.events system.
 */
using Animation2;
using ni.events;
using Entity = Core.Entity;

namespace ni.game.logic.features
{
    public class BindFeatureEvent : AbstractEvent
    {
        public readonly FeatureBase myFeature;
        public readonly Entity myEntity;

        public BindFeatureEvent(Entity entity, FeatureBase feature)
        {
            myEntity = entity;
            myFeature = feature;
        }
    }
}
