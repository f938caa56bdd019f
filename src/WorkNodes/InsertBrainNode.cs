/*
 * Gives another entity a brain. It resolves the entity, its role and its start task from variables
 * against the worker, then has the units manager insert a brain for that role starting at that
 * task.
 */
using ni.utils.str;
using ni.ai.b3;
using ni.game.units;
using Core;
using Spots;

namespace WorkNodes {
public class InsertBrainNode : Node {
    private readonly AIVar myEntity;
    private readonly AIVar myRole;
    private readonly AIVar myStartBrainTask;

    public InsertBrainNode(AIVar entity, AIVar role, AIVar startBrainTask) : base("InsertBrain") {
        this.myEntity = entity;
        this.myRole = role;
        this.myStartBrainTask = startBrainTask;
    }

    public override NodeResult doJob(Entity worker, Thought thought, BlackboardComponent blackboard, NodeResult result = NodeResult.Running) {
        Entity entityToBrain = myEntity.getEntity(worker);
        Str role = (Str) myRole.getValue(worker);
        // The role and start task variables must hold Str values, or these casts throw.
        Str startBrainTask = (Str) myStartBrainTask.getValue(worker);
        UnitsManager.insertBrain(entityToBrain, startBrainTask, role);
        return NodeResult.Success;
    }
}
}
