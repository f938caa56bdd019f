using Events;
using ni.utils.math;
using ni.utils.str;
using Spots;

namespace ni.ai.b3
{
    /// <summary>
    /// An item of a blackboard array (a BlackboardValue), at the index kept in the blackboard under
    /// a second key; both are read from the running entity's blackboard.
    /// </summary>
    public class VarFromArray : AIVar
    {
        private readonly Str myArrayKey;
        private readonly Str myIndexKey;

        public VarFromArray(Str arrayKey, Str indexKey) : base(new VariableProvider(), DataType.BlackBoard, arrayKey)
        {
            myArrayKey = arrayKey;
            myIndexKey = indexKey;
        }

        public override object getValue(Core.Entity entity)
        {
            BlackboardComponent blackboard = entity.GetComponent<BlackboardComponent>(BlackboardComponent.index);
            return blackboard.GetValue(myArrayKey).GetItem(blackboard.GetInt(myIndexKey));
        }
    }
}
