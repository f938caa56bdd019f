/*
 * Polls the worker's workplace for a finished item. When the workplace holds an item and is not
 * blocking, the worker's descriptor takes over that item and the node succeeds. In every other
 * case it fails, so a tree can retry it until an item appears.
 */
using ni.utils;
using ni.ai.b3;
using App;
using Components;
using Spots;

namespace Core {
public class WaitForPackageNode : Node {
    public WaitForPackageNode() : base("WaitForPackage") {
    }

    public override NodeResult doJob(Entity worker, Thought thought, BlackboardComponent blackboard, NodeResult result = NodeResult.Running) {
        
        GameObjectDescriptorComponent workerDescriptor = worker.getComponent<GameObjectDescriptorComponent>(GameObjectDescriptorComponent.index);
        Entity centerEntity = workerDescriptor.GetWorkplaceEntity();
        if (centerEntity != null && centerEntity.isAlive()) {
            GameObjectDescriptorComponent centerDescriptor = centerEntity.getComponent<GameObjectDescriptorComponent>(GameObjectDescriptorComponent.index);
            if (centerDescriptor != null) {
                // A blocking workplace hands out nothing here. If it blocks while its item
                // reference is already null, that state is only logged as an error.
                if (!centerDescriptor.GetBlockItem()) {
                    Entity packageEntity = centerDescriptor.GetItemCreated();
                    if (packageEntity != null) {
                        workerDescriptor.SetItemCreated(packageEntity);
                        return NodeResult.Success;
                    }
                }
                else if (centerDescriptor.GetItemCreated() == null) {
                    string str = $"created item is removed, but still blocking production!; entity: + {EntityUtils.getEntityNameForLog(centerEntity, true)}";
                    GameContext.GetErrorLogger()?.Log(str);
                }
            }
        }

        return NodeResult.Failure;
    }
}
}
