/*
 * A pending change to one CalcVar whose amount comes from an expression; commit applies it, and
 * rollback reverts it for increments. The expression is recalculated on every read, so each call
 * uses its current value.
 */
using ni.utils.str;

namespace ni.utils.calc
{
	public abstract class CalcVarOperation
	{
		private readonly CalcVar myVariable;
		private readonly ICalcVarExpression myValue;

		/// <summary>
		/// Private, so the nested Increment and Set are the only subclasses.
		/// </summary>
		private CalcVarOperation( CalcVar variable, ICalcVarExpression value )
		{
			myVariable = variable;
			myValue = value;
		}

		public Str getVarName() { return myVariable.getName(); }


		public float getVarValue()
		{
			myValue.calculate();
			return myValue.getResult().getValue();
		}

		public abstract string getOp();

		public abstract void commit();

		public virtual void rollback()
		{
		}


		public class Increment : CalcVarOperation
		{
			public Increment( CalcVar variable, ICalcVarExpression value ) : base( variable, value )
			{
			}

			public override void commit()
			{
				myValue.calculate();
				myVariable.inc( myValue.getResult().getValue() );
			}

			/// <summary>
			/// Subtracts the amount as it is now: committing 5 onto 10 gives 15, and rollback
			/// returns to 10 only if the expression still yields 5.
			/// </summary>
			public override void rollback()
			{
				myValue.calculate();
				myVariable.dec( myValue.getResult().getValue() );
			}

			public override string getOp()
			{
				return "inc";
			}
		}

		public class Set : CalcVarOperation
		{
			public Set( CalcVar variable, ICalcVarExpression value ) : base( variable, value )
			{
			}

			public override void commit()
			{
				myValue.calculate();
				myVariable.setValue( myValue.getResult().getValue() );
			}

			public override string getOp()
			{
				return "set";
			}
		}
	}
}
