using ni.utils.str;

namespace ni.ai.b3
{
    /// <summary>
    /// The entity kept in the running entity's blackboard under a key.
    /// </summary>
    public class EntityFromBB : AIVar
    {
        public EntityFromBB(Str key) : base(new VariableProvider(), DataType.BlackBoard, key)
        {
        }
    }
}
