/*
 * Base for one-operand expressions; calculate evaluates the operand, so subclasses call it before
 * reading the operand's result.
 */
namespace ni.utils.calc
{
	public abstract class UnaryExpression : Expression
	{
		protected readonly ICalcVarExpression myOperand;

		protected UnaryExpression( CalcVar result, ICalcVarExpression operand ) : base( result )
		{
			myOperand = operand;
		}

		public override void calculate()
		{
			myOperand.calculate();
		}
	}
}
