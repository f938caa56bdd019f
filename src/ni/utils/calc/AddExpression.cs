/*
 * Sums two operand expressions into the result variable by resetting it to zero, then adding the
 * left and the right operand.
 */
namespace ni.utils.calc
{
	public class AddExpression : BinaryExpression
	{
		public AddExpression( CalcVar result, ICalcVarExpression leftOperand, ICalcVarExpression rightOperand ) : base(
			result, leftOperand, rightOperand )
		{
		}

		public override void calculate()
		{
			base.calculate();
			// With operands 3 and 4 the result passes through 0, 3 and 7, and each actual change
			// fires listeners and rules.
			myResult.setValue( 0 );
			myResult.inc( myLeftOperand.getResult().getValue() );
			myResult.inc( myRightOperand.getResult().getValue() );
		}
	}
}
