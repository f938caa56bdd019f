/*
 * Makes an entity demolishable: binding gives it a collider and registers it with the level
 * object, which is cast to EELevelObject, and unbinding unregisters it.
 */
using Core;
using Components;
using ni.utils.str;
using ni.serialization;
using ni.game.based;
using Entity = Core.Entity;

namespace ni.game.logic.features
{
public class DemolishModeFeature : FeatureBase
{
    public DemolishModeFeature(Str bindingKey, int index, FeatureBindKeyChain chain) : base(bindingKey, index, chain)
    {
    }

    public override void loadFromJson(JsonSerializer featureJson)
    {
        base.loadFromJson(featureJson);
        // Set after the base load, so mySync is true whatever the JSON says.
        mySync = true;
    }

    public override void bind(Entity entity)
    {
        base.bind(entity);
        // Demolish mode takes the entity's click (EntityClickEvent), which needs its collider.
        entity.get<EntityTransform>(EntityTransform.index).GetBaseObject().addCollider();
        ((EELevelObject) LevelObject.getLevelObject()).registerDemolishable(entity, this);
    }

    public override void unbind(Entity entity)
    {
        base.unbind(entity);
        EELevelObject levelObject = (EELevelObject) LevelObject.getLevelObject();
        // Unregistering is skipped when no level object exists.
        if (levelObject != null)
        {
            levelObject.unregisterDemolishable(entity);
        }
    }
}
}
