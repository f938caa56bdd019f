/*
 * Behaviour-tree node that spawns an entity for a role on a layer and links it with the worker
 * that made it. The new entity is stored in the worker's blackboard and the worker in the new
 * entity's blackboard, so each can reach the other.
 */
using ni.utils.math;
using ni.utils.str;
using ni.ai.b3;
using ni.game.logic;
using App;
using Spots;

namespace Core {
public class CreateNewEntityNode : Node {
    private readonly AIVar myRole;
    private readonly AIVar myLayer;
    private readonly AIVar myBind;

    public CreateNewEntityNode(AIVar role, AIVar layer, AIVar bind) : base("CreateNewEntity") {
        this.myRole = role;
        this.myLayer = layer;
        this.myBind = bind;
    }

    /// <summary>
    /// All three inputs are AIVars resolved against the worker on each run. The layer goes through
    /// TypeConvert.asInt, so its value need not already be an int.
    /// </summary>
    public override NodeResult doJob(Entity worker, Thought thought, BlackboardComponent blackboard, NodeResult result = NodeResult.Running) {
        Str role = (Str) myRole.getValue(worker);
        int layer = TypeConvert.asInt(myLayer.getValue(worker));
        bool bind = (bool) myBind.getValue(worker);
        Entity newEntity = GameContext.gameObjectDescriptorManager.createAndBindEntity(role, layer, bind);
        // The new entity must own a BlackboardComponent, because its creator entry is written on
        // the next line without a check.
        blackboard.SetEntity(SystemStrings.str_newEntity, newEntity);
        newEntity.getComponent<BlackboardComponent>(BlackboardComponent.index).SetEntity(SystemStrings.str_creator, worker);
        return NodeResult.Success;
    }
}
}
