/*
 * Leaf expression wrapping an existing non-null CalcVar; calculate does nothing, and getResult
 * returns that variable itself.
 */
using ni.utils.debug;

namespace ni.utils.calc
{
	public class VariableExpression : ICalcVarExpression
	{
		private readonly CalcVar myVariable;

		public VariableExpression( CalcVar vary )
		{
			Guard.NullArgument( vary, "vary" );
			myVariable = vary;
		}

		public CalcVar getResult()
		{
			return myVariable;
		}

		public void calculate()
		{
		}
	}
}
