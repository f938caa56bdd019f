/*
 * Adds the value of one AI variable to another and stores the sum back, then succeeds. The
 * destination's current type decides whether the sum is a float or an int.
 */
using ni.utils.math;
using Spots;
using ni.ai.b3;

namespace ni.ai.b3.nodes
{
    public class IncrementVariable : Node
    {
        private readonly AIVar mySource;
        private readonly AIVar myDest;
        public IncrementVariable(AIVar dataSource, AIVar dataDest) : base("IncrementVariable")
        {
            mySource = dataSource;
            myDest = dataDest;
        }

        public override NodeResult doJob(Core.Entity entity, Thought thought, BlackboardComponent blackboard, NodeResult childResult = NodeResult.Running)
        {
            var inc = mySource.getValue(entity);
            var res = myDest.getValue(entity);
            // Only a boxed float destination keeps float precision. For example, 2.5f plus 1
            // stores 3.5f.
            if(res is float)
            {
                float acc = (float)res;
                acc += TypeConvert.asFloat(inc);
                myDest.setValue(entity, acc);
            }else
            {
                // Any other destination is added as an int. For example, 2 plus 3 stores 5.
                int acc = TypeConvert.asInt(res);
                acc += TypeConvert.asInt(inc);
                myDest.setValue(entity, acc);
            }
            return NodeResult.Success;
        }
    }
}
