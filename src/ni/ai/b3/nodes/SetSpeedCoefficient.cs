/*
 * Sets the speed coefficient of the entity given by one AIVar to a value from another, both read
 * for the running entity, and succeeds at once. The value is converted with TypeConvert.asFloat.
 */
using Components;
using Core;
using ni.game.logic;
using ni.utils.log;
using ni.utils.math;
using Spots;
namespace ni.ai.b3.nodes {
    public class SetSpeedCoefficient : Node {
        private readonly AIVar myTarget;
        private readonly AIVar mySpeedValue;

        public SetSpeedCoefficient(AIVar target, AIVar speedValue) : base("SetSpeedCoefficient") {
            myTarget = target;
            mySpeedValue = speedValue;
        }

        public override NodeResult doJob(Entity entity, Thought thought, BlackboardComponent blackboard, NodeResult childResult = NodeResult.Running) {
            var speedComponent = myTarget.getEntity(entity).getComponent<SpeedComponent>(SpeedComponent.index);
            speedComponent.SetSpeedCoefficientSelf(TypeConvert.asFloat(mySpeedValue.getValue(entity)));
            return NodeResult.Success;
        }
    }
}
