/*
 * Base for two-operand expressions; calculate evaluates left, then right, so subclasses call it
 * before reading either operand's result.
 */
namespace ni.utils.calc
{
	public abstract class BinaryExpression : Expression
	{
		protected readonly ICalcVarExpression myLeftOperand;
		protected readonly ICalcVarExpression myRightOperand;

		protected BinaryExpression( CalcVar result, ICalcVarExpression leftOperand, ICalcVarExpression rightOperand )
			: base( result )
		{
			myLeftOperand = leftOperand;
			myRightOperand = rightOperand;
		}

		public override void calculate()
		{
			myLeftOperand.calculate();
			myRightOperand.calculate();
		}
	}
}
