/*
 * Does nothing and reports Success on every tick, for places in a tree that need a node that
 * always succeeds.
 */
using Core;
using ni.game.logic;
using ni.utils.log;
using Spots;
using UnityEngine;
namespace ni.ai.b3.nodes {
    public class None : Node {
        public None() : base("None") {
        }

        public override NodeResult doJob(Entity entity, Thought thought, BlackboardComponent blackboard, NodeResult childResult = NodeResult.Running) {
            return NodeResult.Success;
        }
    }
}
