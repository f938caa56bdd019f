/*
 * Base for expressions that write their outcome into a result CalcVar, which getResult returns for
 * the caller to read.
 */
namespace ni.utils.calc
{
	public abstract class Expression : ICalcVarExpression
	{
		protected readonly CalcVar myResult;

		protected Expression( CalcVar result )
		{
			myResult = result;
		}

		public CalcVar getResult() { return myResult; }


		public abstract void calculate();
	}
}
