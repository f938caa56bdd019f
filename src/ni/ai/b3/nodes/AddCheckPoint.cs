/*
 * Reads a target point, and optionally a layer, from AI variables and appends a checkpoint there
 * to the entity's path follower. It always returns Success in the same tick.
 */
using Components;
using ni.game.spots;
using ni.utils.math;
using Spots;
using UnityEngine;
using ni.ai.b3;

namespace ni.ai.b3.nodes
{
    public class AddCheckPoint : Node
    {
        private readonly AIVar myPoint;
        private readonly AIVar myLayer;
        public AddCheckPoint(AIVar point, AIVar layer = null) : base("AddCheckPoint")
        {
            myPoint = point;
            myLayer = layer;
        }

        public override NodeResult doJob(Core.Entity entity, Thought thought, BlackboardComponent blackboard, NodeResult childResult = NodeResult.Running)
        {
            PathFollowerComponent checkPoint = entity.GetComponent<PathFollowerComponent>(PathFollowerComponent.index);
            Vector3 targetPos = (Vector3)myPoint.getValue(entity);
            // A layer of -1 is passed when no layer variable was given.
            int layer = -1;
            if (myLayer != null)
                layer = TypeConvert.asInt(myLayer.getValue(entity));
            // The checkpoint uses only the target's x and y, with id -1 and a 0.1 radius-like
            // value taken from the constructor arguments.
            checkPoint.AddCheckpoint(new SpotNode(-1, targetPos.x, targetPos.y, 0.1f, layer, null));
            return NodeResult.Success;
        }
    }
}
