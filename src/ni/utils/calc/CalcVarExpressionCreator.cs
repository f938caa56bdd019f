/*
 * Factory methods that share the OPDelegate signature, so a caller can pick an operation and build
 * it from the same arguments; each wraps variable operands into an expression that writes to the
 * given result variable.
 */
namespace ni.utils.calc
{
	public static class CalcVarExpressionCreator
	{
		public delegate ICalcVarExpression OPDelegate( CalcVar varyResult, VariableExpression left,
													   VariableExpression right );


		public static ICalcVarExpression createAddOperation( CalcVar varyResult, VariableExpression left,
															 VariableExpression right )
		{
			return new AddExpression( varyResult, left, right );
		}


		public static ICalcVarExpression createMinusOperation( CalcVar varyResult, VariableExpression left,
															   VariableExpression right )
		{
			return new MinusExpression( varyResult, left, right );
		}


		public static ICalcVarExpression createMulOperation( CalcVar varyResult, VariableExpression left,
															 VariableExpression right )
		{
			return new MulExpression( varyResult, left, right );
		}


		public static ICalcVarExpression createAssignmentOperation( CalcVar varyResult, VariableExpression left,
																	VariableExpression right )
		{
			// Assignment takes its value from the right operand only; the left operand is accepted
			// to fit the shared signature.
			return new AssignmentExpression( varyResult, right );
		}
	}
}
