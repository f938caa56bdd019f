/*
 * A named holder for any comparable value, used as an entry in VariablesList; the value can be
 * replaced, but the name cannot.
 */
using System;
using ni.utils.str;

namespace ni.utils.calc
{
	public class Variable
	{
		private readonly Str myName;
		private IComparable myValue;

		public Variable( Str name, IComparable value )
		{
			myName = name;
			myValue = value;
		}

		public Str getName() { return myName; }


		public IComparable getValue() { return myValue; }


		public void setValue( IComparable value )
		{
			myValue = value;
		}
	}
}
