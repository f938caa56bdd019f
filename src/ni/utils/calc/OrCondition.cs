/*
 * Combines child conditions with logical OR: check passes as soon as any child passes, listening
 * goes to every child, and the group saves as an "OR" op with a nested "conditions" array that is
 * rebuilt through CalcConditionFabric on load.
 */
using System.Collections.Generic;
using ni.game.logic;
using ni.serialization;

namespace ni.utils.calc
{
	public class OrCondition : ICalcCondition, ISerializable
	{
		private readonly LogicManager myLogicManager;
		private List<ICalcCondition> myConditions = new List<ICalcCondition>();

		public OrCondition( LogicManager logicManager )
		{
			myLogicManager = logicManager;
		}

		public void addCondition( ICalcCondition condition )
		{
			myConditions.Add( condition );
		}

		public string getOp()
		{
			return "OR";
		}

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
			// Every leaf gets the same callback and, when its variable changes, reports itself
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
			for( var i = 0; i < myConditions.Count; i++ )
			{
				if( myConditions[i].check() )
				{
					return true;
				}
			}
			// An empty group fails.
			return false;
		}


		public void serialize( JsonSerializer serializer )
		{
			serializer.add( "op", "OR" );
			var childs = serializer.addArray( "conditions" );
			for( var i = 0; i < myConditions.Count; i++ )
			{
				myConditions[i].serialize( childs.addItem() );
			}
		}

		public void unSerialize( JsonSerializer serializer )
		{
			// Loaded children are appended to existing ones, and nested AND and OR items recurse
			// through their own unSerialize.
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
