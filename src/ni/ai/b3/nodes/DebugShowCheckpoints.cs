/*
 * Reads the checkpoints of a path follower chosen through an AI variable, logs how many there are,
 * and passes them back to SetPathNoOp. It succeeds in the same tick.
 */
using Components;
using Events;
using ni.game.spots;
using Spots;
using UnityEngine;
using ni.ai.b3;

namespace ni.ai.b3.nodes
{
    public class DebugShowCheckpoints : Node
    {
        private readonly AIVar mySrcEntity;
        public DebugShowCheckpoints(AIVar srcEntity) : base("DebugShowCheckpoints")
        {
            mySrcEntity = srcEntity;
        }

        public override NodeResult doJob(Core.Entity entity, Thought thought, BlackboardComponent blackboard, NodeResult childResult = NodeResult.Running)
        {
            PathFollowerComponent checkPoint = mySrcEntity.getEntity(entity).GetComponent<PathFollowerComponent>(PathFollowerComponent.index);
            // The count is logged through Unity's error log, so it appears even when lower log
            // levels are filtered.
            IIndexedCollection<SpotNode> spots = checkPoint.GetCheckpoints();
            Debug.LogError("checkpoints = " + spots.GetCount());
            checkPoint.SetPathNoOp(spots);
            return NodeResult.Success;
        }
    }
}
