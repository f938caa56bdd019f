/*
 * An ordered list of named comparable values, with names kept unique by addVariable and found by a
 * linear scan using Str's == operator. Serialization writes one key per variable and reads every
 * key back as a variable.
 */
using System;
using System.Collections.Generic;
using ni.serialization;
using ni.utils.str;

namespace ni.utils.calc
{
	public class VariablesList : ISerializable
	{
		public delegate void DelegateProcessVariable( Variable variable );


		private readonly List<Variable> myVariablesList = new List<Variable>();

		public List<Variable> getVariablesList()
		{
			return myVariablesList;
		}


		public void serialize( JsonSerializer serializer )
		{
			forEach( variable => { serializer.add( variable.getName().String, variable.getValue() ); } );
		}

		public void unSerialize( JsonSerializer serializer )
		{
			var list = serializer.getKeys();
			for( var i = 0; i < list.Count; i++ )
			{
				var key = list[i];
				// Each stored value is cast to IComparable, and loaded entries replace same-named
				// ones already present rather than clearing the list first.
				addVariable( new Variable( Str.create( key ), (IComparable)serializer.getValue( key ) ) );
			}
		}

		public void forEach( DelegateProcessVariable delegateProcessVariable )
		{
			for( var i = 0; i < myVariablesList.Count; i++ )
			{
				delegateProcessVariable( myVariablesList[i] );
			}
		}

		public IComparable getVariableValue( Str name )
		{
			// Returns null when no variable has the name.
			var ret = (IComparable)null;
			for( var i = 0; i < myVariablesList.Count; i++ )
			{
				if( name == myVariablesList[i].getName() )
				{
					ret = myVariablesList[i].getValue();
					break;
				}
			}

			return ret;
		}

		public void addVariable( Variable item )
		{
			// Replacing a name removes the old entry, so the new one moves to the end of the list.
			removeVariable( item.getName() );
			myVariablesList.Add( item );
		}

		public void removeVariable( Str name )
		{
			for( var i = 0; i < myVariablesList.Count; i++ )
			{
				if( name == myVariablesList[i].getName() )
				{
					myVariablesList.Remove( myVariablesList[i] );
					return;
				}
			}
		}

		public void setVariable( Str name, IComparable value )
		{
			for( var i = 0; i < myVariablesList.Count; i++ )
			{
				if( name == myVariablesList[i].getName() )
				{
					myVariablesList[i].setValue( value );
					// An unknown name is ignored, because setVariable never adds.
					return;
				}
			}
		}
	}
}
