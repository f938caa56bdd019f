/*
 * Passes when the variable equals the threshold exactly; CompareTo, unlike ==, also counts NaN as
 * equal to NaN.
 */
using ni.game.logic;

namespace ni.utils.calc
{
	public class EqualCalcCondition : BinaryCalcCondition
	{
		public EqualCalcCondition( LogicManager logicManager, CalcVar var, float value ) : base( logicManager, var,
		                                                                                         value, "=" )
		{
		}

		public EqualCalcCondition( LogicManager logicManager ) : base( logicManager, "=" )
		{
		}

		public override bool check()
		{
			return getValue().CompareTo( getCalcVar().getValue() ) == 0;
		}
	}
}
