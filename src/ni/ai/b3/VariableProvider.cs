using Components;
using ni.game.logic;
using ni.game.logic.workqueue;
using ni.utils.str;
using Spots;

namespace ni.ai.b3
{
    /// <summary>
    /// Finds the entity an AIVar works on, starting from the entity whose tree runs. With a next
    /// provider the search goes on from the entity found, e.g. (Creator, next WorkOrderTarget) is
    /// the creator's work target; when the first step finds nothing, next starts from the running
    /// entity instead.
    /// </summary>
    public class VariableProvider
    {
        private readonly ProviderType myType;
        private readonly Str myKey;
        private readonly VariableProvider myNext;

        public VariableProvider(ProviderType type = ProviderType.This, Str key = null, VariableProvider next = null)
        {
            myType = type;
            myKey = key;
            myNext = next;
        }

        public Core.Entity getEntity(Core.Entity entity)
        {
            Core.Entity found = find(entity);
            if (myNext == null)
            {
                return found;
            }
            return myNext.getEntity(found ?? entity);
        }

        private Core.Entity find(Core.Entity entity)
        {
            switch (myType)
            {
                case ProviderType.Creator:
                    return entity.GetComponent<BlackboardComponent>(BlackboardComponent.index).GetEntity(SystemStrings.str_creator);
                case ProviderType.NewEntity:
                    return entity.GetComponent<BlackboardComponent>(BlackboardComponent.index).GetEntity(SystemStrings.str_newEntity);
                case ProviderType.Blackboard:
                    return entity.GetComponent<BlackboardComponent>(BlackboardComponent.index).GetEntity(myKey);
                case ProviderType.CurrentBase:
                    return entity.GetComponent<UnitWorkComponent>(UnitWorkComponent.index).CurrentBase;
                case ProviderType.WorkOrderTarget:
                    WorkOrder workOrder = entity.GetComponent<UnitWorkComponent>(UnitWorkComponent.index).GetWorkOrder();
                    return workOrder == null ? null : workOrder.TargetEntity;
                default:
                    return entity;
            }
        }
    }
}
