using ni.utils;
using ni.ai.b3;
using App;
using Components;
using Spots;

namespace Core {
/// <summary>
/// Succeeds once the workplace has a created item and is not blocking items, copying that item onto
/// the worker so it can be fetched.
/// </summary>
public class WaitForPackageNode : Node {
    public WaitForPackageNode() : base("WaitForPackage") {
    }

    public override NodeResult doJob(Entity worker, Thought thought, BlackboardComponent blackboard, NodeResult result = NodeResult.Running) {
        
        GameObjectDescriptorComponent packageFinderComponent = worker.getComponent<GameObjectDescriptorComponent>(GameObjectDescriptorComponent.index);
        Entity centerEntity = packageFinderComponent.GetWorkplaceEntity();
        // A dead or missing workplace, or one without a descriptor, fails quietly so the tree can
        // retry later.
        if (centerEntity != null && centerEntity.isAlive()) {
            GameObjectDescriptorComponent centerEventRouter = centerEntity.getComponent<GameObjectDescriptorComponent>(GameObjectDescriptorComponent.index);
            if (centerEventRouter != null) {
                if (!centerEventRouter.GetBlockItem()) {
                    Entity packageEntity = centerEventRouter.GetItemCreated();
                    if (packageEntity != null) {
                        packageFinderComponent.SetItemCreated(packageEntity);
                        return NodeResult.Success;
                    }
                }
                else if (centerEventRouter.GetItemCreated() == null) {
                    string str = $"created item is removed, but still blocking production!; entity: + {EntityUtils.getEntityNameForLog(centerEntity, true)}";
                    GameContext.GetErrorLogger()?.Log(str);
                }
            }
        }

        return NodeResult.Failure;
    }
}
}
