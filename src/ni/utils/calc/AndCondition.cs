/*
 * Combines child conditions with logical AND: check passes only when every child passes, listening
 * is forwarded to each child, and the group serializes as an "AND" op with a nested "conditions"
 * array. On load, each child is rebuilt through CalcConditionFabric from the item's own "op", so
 * groups can nest.
 */
using System.Collections.Generic;
using ni.game.logic;
using ni.serialization;

namespace ni.utils.calc
{
	public class AndCondition : ICalcCondition, ISerializable
	{
		private readonly LogicManager myLogicManager;
		private List<ICalcCondition> myConditions = new List<ICalcCondition>();

		public List<ICalcCondition> getConditions() { return myConditions; }


		public AndCondition( LogicManager logicManager )
		{
			myLogicManager = logicManager;
		}

		public void addCondition( ICalcCondition condition )
		{
			myConditions.Add( condition );
		}

		public string getOp()
		{
			return "AND";
		}

		/// <summary>
		/// A group has no single variable or threshold, so these return null and 0.
		/// </summary>
		public CalcVar getCalcVar()
		{
			return null;
		}

		public float getValue()
		{
			return 0;
		}

		public void startListen( DelegateVarChanged varChanged )
		{
			// Every leaf gets the same callback and, when its variable changes, passes itself
			// rather than this group.
			for( var i = 0; i < myConditions.Count; i++ )
			{
				myConditions[i].startListen( varChanged );
			}
		}

		public void stopListen()
		{
			for( var i = 0; i < myConditions.Count; i++ )
			{
				myConditions[i].stopListen();
			}
		}

		public bool check()
		{
			// Stops at the first failing child; an empty group passes.
			for( var i = 0; i < myConditions.Count; i++ )
			{
				if( !myConditions[i].check() )
				{
					return false;
				}
			}
			return true;
		}


		public void serialize( JsonSerializer serializer )
		{
			serializer.add( "op", "AND" );
			var childs = serializer.addArray( "conditions" );
			for( var i = 0; i < myConditions.Count; i++ )
			{
				myConditions[i].serialize( childs.addItem() );
			}
		}

		public void unSerialize( JsonSerializer serializer )
		{
			// Loaded children are appended to any already present; an item without "op" gets an
			// empty op, which the factory logs and turns into a ">=" condition.
			var conditions = serializer.getJsonSerializerArray( "conditions" );
			if( conditions != null )
				for( var i = 0; i < conditions.size(); i++ )
				{
					var condition = conditions.getItem( i );
					var calcCondition = CalcConditionFabric.create( myLogicManager, condition.getString( "op", "" ) );
					calcCondition.unSerialize( condition );
					addCondition( calcCondition );
				}
		}
	}
}
