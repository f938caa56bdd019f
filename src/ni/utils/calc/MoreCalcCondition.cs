/*
 * Passes when the variable is above the threshold; the threshold sits on the left of CompareTo, so
 * a negative result, as for 5 against 7, means true.
 */
using ni.game.logic;

namespace ni.utils.calc
{
	public class MoreCalcCondition : BinaryCalcCondition
	{
		public MoreCalcCondition( LogicManager logicManager, CalcVar var, float value ) : base( logicManager, var,
		                                                                                         value, ">" )
		{
		}

		public MoreCalcCondition( LogicManager logicManager ) : base( logicManager, ">" )
		{
		}

		public override bool check()
		{
			return getValue().CompareTo( getCalcVar().getValue() ) < 0;
		}
	}
}
