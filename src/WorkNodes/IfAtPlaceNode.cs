/*
 * Succeeds once the worker's path follower is no longer following. While it still follows, it
 * returns the fail result, which is Failure unless a constructor sets another.
 */
using ni.ai.b3;
using Components;
using Core;
using Spots;

namespace WorkNodes {
public class IfAtPlaceNode : Node{
    private readonly NodeResult myFailResult = NodeResult.Failure;

    public IfAtPlaceNode() : base("IfAtPlace") {
    }

    /// <summary>
    /// Protected constructor that lets subclasses supply their own node name, keeping Failure as
    /// the fail result.
    /// </summary>
    protected IfAtPlaceNode(string name) : base(name) {
    }


    public IfAtPlaceNode(NodeResult failResult = NodeResult.Failure) : base("IfAtPlace") {
        myFailResult = failResult;
    }

    public override NodeResult doJob(Entity worker, Thought thought, BlackboardComponent blackboard, NodeResult result = NodeResult.Running) {
        if (worker.getComponent<PathFollowerComponent>(PathFollowerComponent.index).GetIsFollowing() == false) {
            return NodeResult.Success;
        }

        return myFailResult;
    }
}
}
