using ni.serialization;

namespace ni.utils.calc
{
	/// <summary>
	/// A condition over CalcVars that a trigger checks, and listens to so it is told when a
	/// variable it depends on changes. A simple condition compares one variable (getCalcVar) with
	/// a number (getValue); And and Or conditions hold child conditions.
	/// </summary>
	public interface ICalcCondition : ISerializable
	{
		CalcVar getCalcVar();

		float getValue();

		void startListen( DelegateVarChanged varChanged );

		void stopListen();

		bool check();
	}
}
