/*
 * Passes whenever the variable differs from the threshold; through CompareTo, NaN against NaN
 * counts as equal, so it fails.
 */
using ni.game.logic;

namespace ni.utils.calc
{
	public class NotEqualCalcCondition : BinaryCalcCondition
	{
		public NotEqualCalcCondition( LogicManager logicManager, CalcVar var, float value ) : base( logicManager, var,
		                                                                                              value, "<>" )
		{
		}

		public NotEqualCalcCondition( LogicManager logicManager ) : base( logicManager, "<>" )
		{
		}

		public override bool check()
		{
			return getValue().CompareTo( getCalcVar().getValue() ) != 0;
		}
	}
}
