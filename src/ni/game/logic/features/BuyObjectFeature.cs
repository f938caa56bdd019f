/*
 * Feature whose actions run only after its cost is checked and spent; on success it announces the
 * spent resources at the entity's world position, then runs the base actions.
 */
using App;
using App.Processing;
using Components;
using Core;
using ni.utils.str;
using ni.serialization;
using ni.game.based;
using ni.game.logic.workqueue;
using Entity = Core.Entity;

namespace ni.game.logic.features
{
public class BuyObjectFeature : FeatureBase
{
    public bool showCostInInfoPopup;

    public BuyObjectFeature(Str bindingKey, int index, FeatureBindKeyChain chain) : base(bindingKey, index, chain)
    {
    }

    public override void loadFromJson(JsonSerializer json)
    {
        base.loadFromJson(json);
        // Defaults to true when the key is absent.
        showCostInInfoPopup = json.getBool("showCostInInfoPopup", true);
    }

    public override void doActions(Entity entity, ActionHandler complete = null)
    {
        // When the cost can't be paid, nothing runs, no event fires and complete is never called.
        if (canDoActionsAndSpend())
        {
            EntityTransform positionComponent = entity.GetComponent<EntityTransform>(EntityTransform.index);
            GameContext.eventRouter.fireEvent(
                new ResourcesRemovedAtPositionEvent(getCost(), positionComponent.GetBaseObject().transform.position));
            // The complete handler is passed on to the base call.
            base.doActions(entity, complete);
        }
    }
}
}
