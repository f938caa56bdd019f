/*
 * Copies the left operand into the result, capped at the right operand's value: left 12 with a cap
 * of 10 gives 10, and left 7 gives 7.
 */
namespace ni.utils.calc
{
	public class GuardMaxValueExpression : BinaryExpression
	{
		public GuardMaxValueExpression( CalcVar result, ICalcVarExpression operand, ICalcVarExpression value ) : base(
			result, operand, value )
		{
		}

		public override void calculate()
		{
			base.calculate();
			var leftValue = myLeftOperand.getResult().getValue();
			var maxValue = myRightOperand.getResult().getValue();
			if( leftValue.CompareTo( maxValue ) > 0 )
			{
				myResult.setValue( maxValue );
				return;
			}
			myResult.setValue( leftValue );
		}
	}
}
