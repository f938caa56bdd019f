/*
 * Computes one target CalcVar from source variables through delegateCalcFunction and keeps the
 * links on both sides in step. Adding a source registers the rule on that variable, whose
 * promoteChange then recalculates this rule.
 */
using System;
using System.Collections.Generic;
using ni.utils.str;

namespace ni.utils.calc
{
	public class CalcRule
	{
		public delegate float DelegateCalcFunction();


		private static int RULE_COUNTER;
		private readonly Str myName;

		public DelegateCalcFunction delegateCalcFunction;

		private readonly CalcVar myTargetVar;
		private List<CalcVar> mySourceValues = new List<CalcVar>();


		public CalcRule( Str name, CalcVar targetVar )
		{
			// The static counter makes names unique: if the first two rules are both named "hp",
			// they become "hp #0" and "hp #1".
			myName = Str.create( name.String + " #" + RULE_COUNTER++ );
			myTargetVar = targetVar;
			myTargetVar.addRuleAsTarget( this );
		}


		public Str getName()
		{
			return myName;
		}


		/// <summary>
		/// The source list is swapped first because each source's removeRule calls back into this rule.
		/// </summary>
		public void removeRule()
		{
			// Affects the target only when it is also registered as one of this rule's sources.
			myTargetVar.removeRule( this );
			var oldSourceValues = mySourceValues;
			mySourceValues = new List<CalcVar>();
			for( var i = 0; i < oldSourceValues.Count; i++ )
			{
				oldSourceValues[i].removeRule( this );
			}
		}

		public void addSourceValue( CalcVar sourceValue, bool markToRecalculate = true )
		{
			sourceValue.addRule( this );
			mySourceValues.Add( sourceValue );
			if( markToRecalculate )
			{
				calculate();
			}
		}

		public void removeSourceValue( CalcVar sourceValue )
		{
			// When the rule is registered there, the variable's removeRule calls back into this
			// method once, and its failed Remove on that pass ends the recursion.
			sourceValue.removeRule( this );
			mySourceValues.Remove( sourceValue );
		}

		public List<CalcVar> getSourceValues()
		{
			return mySourceValues;
		}


		public void calculate()
		{
			// Promotes only on a real change, so a cascade through chained rules stops once a
			// value stays the same.
			if( myTargetVar._setValue( calcFunction() ) )
			{
				myTargetVar.promoteChange();
			}
		}

		public float calcFunction()
		{
			if( delegateCalcFunction != null )
			{
				return delegateCalcFunction();
			}
			else
			{
				// Without a delegate the target keeps its own value, so calculate changes nothing.
				return myTargetVar.getValue();
			}
		}

		public override string ToString()
		{
			return "Rule: " + myName;
		}
	}
}
