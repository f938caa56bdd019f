/*
 * Copies the operand into the result, replacing negative values with zero: -3 gives 0 and 4 gives
 * 4.
 */
namespace ni.utils.calc
{
	public class GuardNotNegativeExpression : UnaryExpression
	{
		public GuardNotNegativeExpression( CalcVar result, ICalcVarExpression operand ) : base( result, operand )
		{
		}

		public override void calculate()
		{
			base.calculate();
			var leftValue = myOperand.getResult().getValue();
			if( leftValue.CompareTo( 0 ) < 0 )
			{
				myResult.setValue( 0 );
				return;
			}
			myResult.setValue( leftValue );
		}
	}
}
