/*
 * Appends a shared action that ends a worker's job. The work order is cleared unless the
 * blackboard's actorBagOnFinish flag is set, the working process is marked as actions complete,
 * and completion is reported at once.
 */
using App.Processing;
using Components;
using Core;
using ni.ee.components;
using ni.game.logic.actions;
using ni.serialization;
using ni.utils.str;
using Spots;
using Entity = Core.Entity;

namespace ni.game.logic.features
{
  public class WorkCompletedWorkerFeature : FeatureBase
  {
    /// <summary>
    /// One static action serves every feature of this type.
    /// </summary>
    private static readonly Action myCompletedAction = new Action();

    public WorkCompletedWorkerFeature(Str bindingKey, int index, FeatureBindKeyChain chain) : base(bindingKey, index,
      chain)
    {
    }

    public override void loadFromJson(JsonSerializer featureJson)
    {
      base.loadFromJson(featureJson);
      myActions.add(myCompletedAction);
    }

    private class Action : ActionBase
    {
      protected override bool process(FeatureBase feature, Entity entity, ActionHandler complete)
      {
        base.process(feature, entity, complete);
        var unitWorkComponent = entity.get<UnitWorkComponent>(UnitWorkComponent.index);
        var blackboard = entity.get<BlackboardComponent>(BlackboardComponent.index);
        // With the flag set, the unit keeps its work order.
        if (!blackboard.GetBool(SystemStrings.str_actorBagOnFinish))
        {
          unitWorkComponent.SetWorkOrder(null);
        }

        unitWorkComponent.myWorkingProcess = WorkingProcess.ActionsComplete;
        complete();
        return true;
      }
    }
  }
}
