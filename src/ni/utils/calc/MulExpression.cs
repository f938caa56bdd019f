/*
 * Multiplies the operands into the result by resetting it to 0, adding left, then multiplying by
 * right: 3 and 4 pass through 0, 3 and 12.
 */
namespace ni.utils.calc
{
	public class MulExpression : BinaryExpression
	{
		public MulExpression( CalcVar result, ICalcVarExpression leftOperand, ICalcVarExpression rightOperand ) : base(
			result, leftOperand, rightOperand )
		{
		}

		public override void calculate()
		{
			base.calculate();
			myResult.setValue( 0 );
			myResult.inc( myLeftOperand.getResult().getValue() );
			myResult.mul( myRightOperand.getResult().getValue() );
		}
	}
}
