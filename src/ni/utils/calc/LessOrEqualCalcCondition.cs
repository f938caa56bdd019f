/*
 * Passes when the variable is at or below the threshold: a threshold of 5 passes for 5 and for 3,
 * and fails for 6.
 */
using ni.game.logic;

namespace ni.utils.calc
{
	public class LessOrEqualCalcCondition : BinaryCalcCondition
	{
		public LessOrEqualCalcCondition( LogicManager logicManager, CalcVar var, float value ) : base( logicManager, var,
		                                                                                               value, "<=" )
		{
		}

		public LessOrEqualCalcCondition( LogicManager logicManager ) : base( logicManager, "<=" )
		{
		}

		public override bool check()
		{
			return getValue().CompareTo( getCalcVar().getValue() ) >= 0;
		}
	}
}
