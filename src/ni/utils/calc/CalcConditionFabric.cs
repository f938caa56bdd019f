/*
 * Maps a serialized op string to a new, empty condition of the matching class: "AND" and "OR" give
 * groups, and the six comparison ops give threshold conditions.
 */
using App;

namespace ni.utils.calc
{
	public static class CalcConditionFabric
	{
		public static ICalcCondition create( game.logic.LogicManager logicManager, string op )
		{
			switch( op )
			{
				case "AND": return new AndCondition( logicManager );
				case "OR": return new OrCondition( logicManager );
				case "=": return new EqualCalcCondition( logicManager );
				case "<>": return new NotEqualCalcCondition( logicManager );
				case ">=": return new MoreOrEqualCalcCondition( logicManager );
				case "<=": return new LessOrEqualCalcCondition( logicManager );
				case ">": return new MoreCalcCondition( logicManager );
				case "<": return new LessCalcCondition( logicManager );
			}
			// Any other op, including an empty one, is logged when a logger exists and falls back
			// to ">=".
			GameContext.GetLogger( null )?.Log( "BAD CALC CONDITION:" + op );
			return new MoreOrEqualCalcCondition( logicManager );
		}
	}
}
