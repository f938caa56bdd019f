/*
 * Feature that groups other features into a menu. It loads them from the "featuresInMenu" JSON
 * array through FeatureFabric and binds them along with itself. On activation it fires a
 * FeaturesMenuEvent rather than acting itself. Callers can resolve a menu item by chain position
 * through getSubFeature, collect actions from all items, or ask for only the items allowed at the
 * current level for an entity.
 */
using System.Collections.Generic;
using App;
using App.Processing;
using Collections;
using Components;
using Core;
using ni.game.based;
using ni.game.logic.actions;
using ni.serialization;
using ni.utils.str;
using Spots;
using Entity = Core.Entity;

namespace ni.game.logic.features
{
    public class FeaturesMenuFeature : FeatureBase
    {
        private readonly ItemList<FeatureBase> myFeaturesInMenu = new ItemList<FeatureBase>(8);

        public FeaturesMenuFeature(Str bindingKey, int index, FeatureBindKeyChain chain) : base(bindingKey, index, chain)
        {
        }

        public override FeatureBase getSubFeature(FeatureBindKeyChain featureBindKeyChain, int index)
        {
            // The chain's key at position index carries the item's slot, which matches the i given
            // to that item in loadFromJson.
            return myFeaturesInMenu.get(featureBindKeyChain.get(index).Index);
        }

        public ItemList<FeatureBase> getFeaturesInMenu()
        {
            return myFeaturesInMenu;
        }

        public override IReadOnlyList<ActionBase> getActionsByType(Str actionType)
        {
            List<ActionBase> actions = new List<ActionBase>();
            for (int i = 0; i < myFeaturesInMenu.size(); i++)
            {
                actions.AddRange(myFeaturesInMenu.get(i).getActionsByType(actionType));
            }

            return actions;
        }

        public List<FeatureBase> getValidFeatures(Entity entity = null)
        {
            List<FeatureBase> validFeatures = new List<FeatureBase>();
            for (int i = 0; i < myFeaturesInMenu.size(); i++)
            {
                FeatureBase feature = myFeaturesInMenu.get(i);
                // An item passes only if the current level number has reached its minimum level
                // and all its conditions hold for the entity, which may be null.
                if (feature.getMinLevel() <= LevelObject.getLevelObject().getLevelNum() && feature.checkAllConditions(entity))
                {
                    validFeatures.Add(feature);
                }
            }

            return validFeatures;
        }

        public override void loadFromJson(JsonSerializer json)
        {
            base.loadFromJson(json);
            JsonSerializer.Array subsArray = json.getJsonSerializerArray("featuresInMenu");
            if (subsArray != null)
            {
                for (int i = 0; i < subsArray.size(); i++)
                {
                    JsonSerializer subJson = subsArray.getItem(i);
                    // Each item gets its own clone of this feature's chain, so no two items share
                    // a chain object; the item's own key is "featuresInMenu" with its array
                    // position as index.
                    FeatureBase fb = FeatureFabric.loadFromJson(subJson, Str.create("featuresInMenu"), i,
                        BindingKey.clone());
                    myFeaturesInMenu.add(fb);
                }
            }
        }

        public override void bind(Entity entity)
        {
            base.bind(entity);
            for (int i = 0; i < myFeaturesInMenu.size(); i++)
            {
                myFeaturesInMenu.get(i).updateCostFromVar();
                myFeaturesInMenu.get(i).bind(entity);
            }
        }

        public override void unbind(Entity entity)
        {
            base.unbind(entity);
            var pc = entity.get<GameObjectDescriptorComponent>(GameObjectDescriptorComponent.index);
            for (int i = 0; i < myFeaturesInMenu.size(); i++)
            {
                // Items are detached through the descriptor component rather than by calling their
                // unbind directly.
                pc.UnbindFeature(myFeaturesInMenu.get(i));
            }
        }

        public override void doActions(Entity entity, ActionHandler complete = null)
        {
            BlackboardComponent bbc = entity.get<BlackboardComponent>(BlackboardComponent.index);
            // The menu stays closed while the entity's blackboard marks it as accepted for work or
            // has click actions disabled.
            if (!bbc.HasValue(SystemStrings.str_acceptedForWork) && !bbc.HasValue(SystemStrings.str_clickActionsDisabled))
            {
                GameContext.eventRouter.fireEvent(new FeaturesMenuEvent(this, entity, true));
            }
        }
    }
}
