/*
 * Gives an entity a worker base for a configured worker role and capacity, created before the base
 * binding runs. When the base is not configured empty, binding registers workers for the role and
 * fires an event with the number of workers at base. Unbinding fires the same event and removes
 * all worker bases from the entity. The indicator set up for the entity is attached to the
 * matching worker base.
 */
using App;
using Components;
using Core;
using ni.game.logic.Indicators;
using ni.game.logic.workqueue;
using ni.serialization;
using ni.utils.str;
using Entity = Core.Entity;

namespace ni.game.logic.features
{
  public class TempBase : FeatureBase
  {
    private Str myWorkerRole;
    private bool isEmpty;
    private int myCapacity;
    public const int DefaultCapacity = 6;

    public TempBase(Str bindingKey, int index, FeatureBindKeyChain chain) : base(bindingKey, index, chain)
    {
    }


    public override void loadFromJson(JsonSerializer json)
    {
      base.loadFromJson(json);

      // Defaults are the shared worker role, an empty base, and a capacity of 6.
      myWorkerRole = json.getStr("workerRole", SystemStrings.str_worker);
      isEmpty = json.getBool("isEmpty", true);
      myCapacity = json.getInt("capacity", DefaultCapacity);
    }

    public override void bind(Entity entity)
    {
      // Runs before base.bind so the worker base already exists when base binding runs.
      createWorkerBase(entity);
      base.bind(entity);
    }

    public override Indicator setupIndicator(Entity entity, GameObjectDescriptorComponent gameObjectDescriptorComponent,
      Str indicatorName, Str workerRole)
    {
      WorkerBase workerBase = entity.get<WorkerBaseComponent>(WorkerBaseComponent.index).FindWorkerBase(myWorkerRole);
      // The workerRole argument is ignored in favour of the configured role, so the indicator
      // matches the worker base found above.
      Indicator indicator = base.setupIndicator(entity, gameObjectDescriptorComponent, indicatorName, myWorkerRole);
      if (workerBase != null)
      {
        workerBase.Indicator = indicator;
        indicator.update();
      }

      return indicator;
    }

    private void createWorkerBase(Entity entity)
    {
      if (!isEmpty)
      {
        // A base that is not empty registers 3 workers for its role.
        UnitWorkQueue.registerWorkersAmount(myWorkerRole, 3);
        GameContext.eventRouter.fireEvent(
          new WorkersAmountAtBaseChangedEvent(
            myWorkerRole, UnitWorkComponent.CountWorkersAtBase(myWorkerRole)
          )
        );
      }

      WorkerBaseComponent workerBasesComponent = entity.getOrAdd<WorkerBaseComponent>(WorkerBaseComponent.index);
      workerBasesComponent.CreateWorkerBase(myWorkerRole, myCapacity, false);
    }

    public override void unbind(Entity entity)
    {
      base.unbind(entity);
      // Fired after base.unbind, carrying whatever CountWorkersAtBase reports at that point.
      if (!isEmpty)
      {
        GameContext.eventRouter.fireEvent(
          new WorkersAmountAtBaseChangedEvent(
            myWorkerRole, UnitWorkComponent.CountWorkersAtBase(myWorkerRole)
          )
        );
      }

      WorkerBaseComponent workerBasesComponent = entity.get<WorkerBaseComponent>(WorkerBaseComponent.index);
      workerBasesComponent.RemoveAllBases();
    }
  }
}
