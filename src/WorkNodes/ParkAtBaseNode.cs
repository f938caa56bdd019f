/*
 * Clears the bag flag on the worker's blackboard, parks the worker at its base through the work
 * queue, and always succeeds.
 */
using Node = ni.ai.b3.Node;
using ni.game.logic;
using ni.game.logic.workqueue;
using ni.ai.b3;
using Core;
using Spots;
using Entity = Core.Entity;

namespace WorkNodes {
    public class ParkAtBaseNode : Node {
        public ParkAtBaseNode() : base(nameof(ParkAtBaseNode)) {
        }


        public override NodeResult doJob(Entity worker, Thought thought, BlackboardComponent blackboard, NodeResult result = NodeResult.Running) {
            blackboard.SetBool(SystemStrings.str_actorBagOnFinish, false);
            UnitWorkQueue.parkWorkerAtBase(worker);
            return NodeResult.Success;
        }
    }
}
