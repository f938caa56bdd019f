namespace ni.utils.calc
{
	/// <summary>
	/// An expression whose value lands in a CalcVar: calculate evaluates it (operands first), and
	/// getResult gives the variable holding the value.
	/// </summary>
	public interface ICalcVarExpression
	{
		CalcVar getResult();

		void calculate();
	}
}
