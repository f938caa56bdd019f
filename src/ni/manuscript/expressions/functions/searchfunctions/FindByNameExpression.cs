/*
 * Finds a scene object by name with BaseObject.staticFindChildByNameDeep, stores that BaseObject
 * in the result variable, and returns false while nothing is found. Unlike the entity searches,
 * the stored value is a scene object rather than an entity or list of entities.
 */
using App;
using ni.game.based;

namespace ni.manuscript.expressions.functions.searchfunctions {

	public class FindByNameExpression : FindExpression {

		public FindByNameExpression() : base("findByName") {

		}//constructor

		public override IManuscriptExpression create() {
			return new FindByNameExpression();
		}//create

		public override IManuscriptExpression clone() {
			return (FindByNameExpression)base.clone();
		}//clone

		protected override bool tryFinding(Manuscript script) {
			VarExpression var1 = script.getVar(myVar1);

			BaseObject entity =
				BaseObject.staticFindChildByNameDeep<BaseObject>(var1.getValue());
			// clear() runs before success is reported, as in the other find steps.
			if (entity != null) {
				script.getVar(myResultVarName).setObjectValue(entity);
				clear();
				return true;
			}//if

			return false;
		}//tryFinding

		protected override void logFindFailure(string varName) {
			GameContext.GetLogger(LogLevel.manuscript)?.Log("red", "FindByNameExpression: cannot find object by name - " + varName);
		}//logFindFailure
	}//class FindByNameExpression
}//namespace ni.manuscript.expressions.functions.searchfunctions
