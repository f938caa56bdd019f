/*
 * Waits a fixed delay of real time and then succeeds. The deadline is kept in the stack entry's
 * Float, where 0 means the wait has not started.
 */
using App;
using Collections;
using Core;
using ni.game.logic;
using ni.utils.log;
using ni.utils.math;
using Spots;
using UnityEngine;
using Entity = Core.Entity;
namespace ni.ai.b3.nodes {
    public class TweenNode : Node {
        private readonly float myDelay;

        public TweenNode(int millisecs, ValueCallback<float> operation) : base("TweenNode") {
            // The delay is given in milliseconds and stored in seconds, so 1500 becomes 1.5.
            myDelay = millisecs / 1000.0f;
        }

        public override NodeResult doJob(Entity entity, Thought thought, BlackboardComponent blackboard, NodeResult childResult = NodeResult.Running) {
            var stackEntry = thought.getCurrentNode();
            if (0f == stackEntry.Float) {
                stackEntry.Float = TimeManager.GetRealtimeSinceStartup(true) + myDelay;
            }

            // The check uses >=, so a deadline equal to the current time still returns Running.
            if (stackEntry.Float - TimeManager.GetRealtimeSinceStartup(true) >= 0f) {
                return NodeResult.Running;
            }
            return NodeResult.Success;
        }
    }
}
