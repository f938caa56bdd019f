/*
 * Passes when the variable is at or above the threshold, and serves as CalcConditionFabric's
 * fallback for unknown ops.
 */
using ni.game.logic;

namespace ni.utils.calc
{
	public class MoreOrEqualCalcCondition : BinaryCalcCondition
	{
		public MoreOrEqualCalcCondition( LogicManager logicManager, CalcVar var, float value ) : base( logicManager,
			var, value, ">=" )
		{
		}

		public MoreOrEqualCalcCondition( LogicManager logicManager ) : base( logicManager, ">=" )
		{
		}

		public override bool check()
		{
			return getValue().CompareTo( getCalcVar().getValue() ) <= 0;
		}
	}
}
