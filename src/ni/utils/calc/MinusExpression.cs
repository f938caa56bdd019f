/*
 * Subtracts the right operand from the left into the result in three steps: with 10 and 4 the
 * result passes through 0, 10 and 6.
 */
namespace ni.utils.calc
{
	public class MinusExpression : BinaryExpression
	{
		public MinusExpression( CalcVar result, ICalcVarExpression leftOperand, ICalcVarExpression rightOperand ) :
			base( result, leftOperand, rightOperand )
		{
		}

		public override void calculate()
		{
			base.calculate();
			myResult.setValue( 0 );
			myResult.inc( myLeftOperand.getResult().getValue() );
			myResult.dec( myRightOperand.getResult().getValue() );
		}
	}
}
