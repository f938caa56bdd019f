/*
 * Marks the item that the AIVar's entity is currently working on as under construction and
 * succeeds on the same tick. The item is looked up again through getCurrentItemWorkOn on each run.
 */
using Core;
using ni.game.logic;
using ni.utils;
using ni.utils.log;
using Spots;
namespace ni.ai.b3.nodes {
    public class SetUnderConstruction : Node {
        private readonly AIVar myItemWorkOn;

        public SetUnderConstruction(AIVar itemWorkOn) : base("SetUnderConstruction") {
            myItemWorkOn = itemWorkOn;
        }

        public override NodeResult doJob(Entity entity, Thought thought, BlackboardComponent blackboard, NodeResult childResult = NodeResult.Running) {
            Entity item = myItemWorkOn.getEntity(entity).getCurrentItemWorkOn();
            EntityUtils.setUnderConstruction(item, true);
            return NodeResult.Success;
        }
    }
}
