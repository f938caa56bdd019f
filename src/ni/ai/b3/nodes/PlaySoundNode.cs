/*
 * Plays a sound whose name is read from an AIVar for the entity and succeeds on the same tick,
 * without waiting for playback to end. The value is cast to Str, so the variable must hold one.
 */
using App;
using Core;
using ni.game.logic;
using ni.utils.log;
using ni.utils.str;
using Spots;
using UnityEngine;
using Entity = Core.Entity;
namespace ni.ai.b3.nodes {
    public class PlaySoundNode : Node {
        private readonly AIVar mySoundName;

        public PlaySoundNode(AIVar soundName) : base("PlaySoundNode") {
            mySoundName = soundName;
        }

        public override NodeResult doJob(Entity entity, Thought thought, BlackboardComponent blackboard, NodeResult childResult = NodeResult.Running) {
            GameContext.audioManager.PlaySound((Str)mySoundName.getValue(entity), false, 3);
            return NodeResult.Success;
        }
    }
}
