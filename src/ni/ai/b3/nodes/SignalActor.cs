/*
 * Fires the fixed signal string on the current thought and reports Success at once. The node keeps
 * no per-run state.
 */
using Core;
using ni.game.logic;
using ni.utils.log;
using Spots;
using UnityEngine;
namespace ni.ai.b3.nodes {
    public class SignalActor : Node {
        private string mySignal;

        public SignalActor(string signal) : base("SignalActor") {
            mySignal = signal;
        }

        public override NodeResult doJob(Entity entity, Thought thought, BlackboardComponent blackboard, NodeResult childResult = NodeResult.Running) {
            thought.fireSignal(mySignal);
            return NodeResult.Success;
        }
    }
}
