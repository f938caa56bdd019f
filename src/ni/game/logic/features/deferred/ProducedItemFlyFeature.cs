/*
 * Finishes production for an item entity that the producer stored on its blackboard under
 * "ProducedItemFlyFeature.item". The deferred feature's single action places the item at the
 * producer's item spawn dot, links it to its creator and building, binds it, and marks the
 * producer as having produced. It then spreads the item through EntityLinker. finishProcess is
 * public static so other code can run the same steps.
 */
using App;
using App.Processing;
using Components;
using Core;
using ni.game.logic.actions;
using ni.game.units;
using ni.utils;
using ni.utils.str;
using Spots;
using Entity = Core.Entity;

namespace ni.game.logic.features.deferred
{
  public class ProducedItemFlyFeature : FeatureBase
  {
    public ProducedItemFlyFeature(Str bindingKey, int index, FeatureBindKeyChain chain) : base(bindingKey, index,
      chain)
    {
      // The feature is marked deferred and given its action in the constructor, not at JSON load.
      setIsDeferred(true);
      myActions.add(new Action());
    }

    public static void finishProcess(Entity entity, Entity newEntity)
    {
      EntityTransform newEntityPosition = newEntity.get<EntityTransform>(EntityTransform.index);
      // Placement and the update of upper parts for the new layer and Y happen before binding.
      UnitsManager.placeEntityAtDot(newEntity, SystemStrings.str_spawn_item, entity, false);
      newEntityPosition.GetBaseObject().updateUpPartsPosition(newEntityPosition.GetLayer(), newEntityPosition.GetY());

      BlackboardComponent newEntityBlackboard = newEntity.get<BlackboardComponent>(BlackboardComponent.index);
      newEntityBlackboard.SetEntity(SystemStrings.str_creator, entity);
      // Binding comes after the creator is written but before writeBlackBoardInfo sets the
      // building.
      GameContext.gameObjectDescriptorManager.bindEntity(newEntity);

      writeBlackBoardInfo(entity, newEntity);
      EntityLinker.spreadItem(newEntity, entity);
    }

    private static void writeBlackBoardInfo(Entity entity, Entity newEntity)
    {
      GameContext.GetLogger(LogLevel.debug)?.Log("red",
        "ProductionFeature, writing info entity: " + EntityUtils.getEntityNameForLog(entity) + "; newEntity: " + EntityUtils.getEntityNameForLog(newEntity) );
      BlackboardComponent blackboard = entity.get<BlackboardComponent>(BlackboardComponent.index);
      BlackboardComponent newEntityBlackboard = newEntity.get<BlackboardComponent>(BlackboardComponent.index);
      newEntityBlackboard.SetEntity(SystemStrings.str_building, entity);
      GameObjectDescriptorComponent entityGameObject =
        entity.get<GameObjectDescriptorComponent>(GameObjectDescriptorComponent.index);

      entityGameObject.SetItemCreated(newEntity);

      // Sets the producer's itemProduction entry to the shared yes string.
      blackboard.SetString(SystemStrings.str_itemProduction, SystemStrings.str_yes.String);

      // An item whose blackboard has collectByHover set makes the producer's descriptor block
      // items.
      if (newEntityBlackboard.GetBool(Str.create("collectByHover")))
      {
        entityGameObject.SetBlockItem(true);
      }
    }

    private class Action : ActionBase
    {
      protected override bool process(FeatureBase feature, Entity entity, ActionHandler complete)
      {
        BlackboardComponent blackboardEntity = entity.get<BlackboardComponent>(BlackboardComponent.index);
        Entity newEntity = blackboardEntity.GetEntity(Str.create("ProducedItemFlyFeature.item"));
        finishProcess(entity, newEntity);
        complete();
        return true;
      }
    }
  }
}
