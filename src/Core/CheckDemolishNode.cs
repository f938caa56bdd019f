/*
 * Fails while the worker's workplace entity still exists and is alive. Otherwise the workplace
 * link is cleared, the requiredByBuilding flag is reset, the global busy-worker count drops by
 * one, and the node succeeds.
 */
using Components;
using Spots;
using ni.ai.b3;
using ni.game.logic;

namespace Core
{
    public class CheckDemolishNode : Node   {
        public CheckDemolishNode() : base("CheckDemolish") {}

        public override NodeResult doJob(Entity worker, Thought thought, BlackboardComponent blackboard,
                                         NodeResult currentResult = NodeResult.Running) {
            var wc  = worker.getComponent<GameObjectDescriptorComponent>(GameObjectDescriptorComponent.index);
            var wp = wc.GetWorkplaceEntity();

            if (wp != null && wp.isAlive()) {
                return NodeResult.Failure;
            }

            wc.SetWorkplaceEntity(null);

            // This write uses the blackboard passed in by the tree, not one taken from the worker.
            blackboard.SetBool(SystemStrings.str_requiredByBuilding, false);

            UnitWorkComponent.DecrementBusyWorkers();
            return NodeResult.Success;
        }
    }
}
