/*
 * Passes when the variable is below the threshold: a threshold of 5 against a variable of 3
 * compares 5 with 3, which is positive, so it passes.
 */
using ni.game.logic;

namespace ni.utils.calc
{
	public class LessCalcCondition : BinaryCalcCondition
	{
		public LessCalcCondition( LogicManager logicManager, CalcVar var, float value ) : base( logicManager, var,
		                                                                                         value, "<" )
		{
		}

		public LessCalcCondition( LogicManager logicManager ) : base( logicManager, "<" )
		{
		}

		public override bool check()
		{
			return getValue().CompareTo( getCalcVar().getValue() ) > 0;
		}
	}
}
