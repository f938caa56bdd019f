/*
 * Sets the worker's path follower following flag to the value given at construction and always
 * succeeds. IfAtPlaceNode treats a cleared flag as being at place.
 */
using ni.ai.b3;
using Components;
using Core;
using Spots;

namespace WorkNodes {
    public class SetFollowFlagNode : Node {
        private readonly bool myIsFollowing;

        public SetFollowFlagNode(bool isFollowing) : base("SetFollowFlag") {
            this.myIsFollowing = isFollowing;
        }

        public override NodeResult doJob(Entity worker, Thought thought, BlackboardComponent blackboard, NodeResult result = NodeResult.Running) {
            worker.getComponent<PathFollowerComponent>(PathFollowerComponent.index).SetIsFollowing(myIsFollowing);
            return NodeResult.Success;
        }
    }
}
