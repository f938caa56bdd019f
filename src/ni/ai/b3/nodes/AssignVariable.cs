/*
 * Copies the current value of one AI variable into another, with no conversion, and succeeds in
 * the same tick.
 */
using Spots;
using ni.ai.b3;

namespace ni.ai.b3.nodes
{
    /// <summary>
    /// Both variables are resolved against the entity that runs the tree.
    /// </summary>
    public class AssignVariable : Node
    {
        private readonly AIVar mySource;
        private readonly AIVar myDest;
        public AssignVariable(AIVar dataSource, AIVar dataDest) : base("AssignVariable")
        {
            mySource = dataSource;
            myDest = dataDest;
        }

        public override NodeResult doJob(Core.Entity entity, Thought thought, BlackboardComponent blackboard, NodeResult childResult = NodeResult.Running)
        {
            var res = mySource.getValue(entity);
            myDest.setValue(entity, res);
            return NodeResult.Success;
        }
    }
}
