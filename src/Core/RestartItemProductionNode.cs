/*
 * When the worker's workplace has a production feature, a restart-production event is fired for it
 * and the node succeeds. A workplace without that feature makes the node return Running. A worker
 * with no workplace succeeds without firing anything.
 */
using App;
using Components;
using Spots;
using ni.ai.b3;
using ni.game.gameresources.events;
using ni.game.logic.features;

namespace Core
{
    public class RestartItemProductionNode : Node   {
        public RestartItemProductionNode() : base("RestartItemProduction") { }
 
        public override NodeResult doJob(Entity worker, Thought thought, BlackboardComponent blackboard,
                                         NodeResult currentResult = NodeResult.Running) {
            var wp = worker.getComponent<GameObjectDescriptorComponent>(GameObjectDescriptorComponent.index).GetWorkplaceEntity();
 
            if (wp != null) {
                var productionFeature = (ProductionFeature) wp.getComponent<GameObjectDescriptorComponent>(GameObjectDescriptorComponent.index).GetGameObjectDescriptor().getFeature(GameContext.GetBootManager().productionFeatureName);
                if (productionFeature == null) {
                    // Running, not Failure, so the tree keeps this node active instead of moving
                    // on.
                    return NodeResult.Running;
                }
 
                GameContext.eventRouter.fireEvent(new RestartItemProductionEvent(wp));
            }
 
            return NodeResult.Success;
        }
    }
}
