/*
 * Wraps one node and swaps its Success and Failure results, passing Running or any other result
 * through unchanged. The child is called directly with the same thought on every tick, without a
 * stack entry of its own being pushed here.
 */
using Core;
using ni.game.logic;
using ni.utils.log;
using Spots;
using UnityEngine;
namespace ni.ai.b3.nodes {
    public class NegationDecorator : Node {
        private readonly Node myNode;

        public NegationDecorator(Node node) : base("NegationDecorator") {
            myNode = node;
        }

        public override NodeResult doJob(Entity entity, Thought thought, BlackboardComponent blackboard, NodeResult childResult = NodeResult.Running) {
            var node = myNode.doJob(entity, thought, blackboard);
            switch (node)
            {
                case NodeResult.Success:
                    return NodeResult.Failure;
                case NodeResult.Failure:
                    return NodeResult.Success;
                default:
                    return node;
            }
        }
    }
}
