/*
 * Evaluates the operand, then copies its value into the result variable with a single setValue.
 */
namespace ni.utils.calc
{
	public class AssignmentExpression : UnaryExpression
	{
		public AssignmentExpression( CalcVar result, ICalcVarExpression operand ) : base( result, operand )
		{
		}

		public override void calculate()
		{
			base.calculate();

			myResult.setValue( myOperand.getResult().getValue() );
		}
	}
}
