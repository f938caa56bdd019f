/*
 * Sends a worker running toward the package its descriptor records as created. It resets the path
 * follower, turns on following with the run animation, queues the follower's next spot and the
 * spot nearest the package's dot as checkpoints, and makes the package the follower's target.
 */
using ni.animation.mesh;
using ni.utils;
using ni.ai.b3;
using ni.game.based;
using ni.game.logic;
using ni.game.spots;
using App;
using Components;
using Spots;
using UnityEngine;

namespace Core {
public class RunToPackageNode : Node {
    public RunToPackageNode() : base("RunToPackage") {
    }
    
    public override NodeResult doJob(Entity worker, Thought thought, BlackboardComponent blackboard, NodeResult result = NodeResult.Running) {
        PathFollowerComponent pfc = worker.getComponent<PathFollowerComponent>(PathFollowerComponent.index);
        
        pfc.ClearTrip();
        pfc.SetIsFollowing(true);
        MeshAnimatorComponent smc = worker.getComponent<MeshAnimatorComponent>(MeshAnimatorComponent.index);
        MeshAnimator animator = smc.GetMeshAnimator();
        animator.setSequence(SystemStrings.str_run0, SequenceSwitchType.Normal);
        animator.setActive(true);
        // The start spot is read after the trip is cleared and becomes the first checkpoint.
        SpotNode start = pfc.GetNextSpot();
        
        Entity package = worker.getComponent<GameObjectDescriptorComponent>(GameObjectDescriptorComponent.index).GetItemCreated();
        // Following and the run animation are already switched on when this returns Failure for a
        // missing or dead package.
        if (package == null || !package.isAlive()) {
            return NodeResult.Failure;
        }
        SpotNode exactTarget = SpotManager.findNearestSpot(DotsComponent.GetDotPosition(package, null));
        
        pfc.AddCheckpoint(start);

        // If no spot lies near the package, only the start checkpoint is queued and the node still
        // succeeds.
        if (exactTarget != null) {
            pfc.AddCheckpoint(exactTarget);
        }
        else {
            GameContext.GetLogger()?.Log($"finish is null!");
        }

        pfc.SetTarget(package);

        return NodeResult.Success;
    }
}
}
