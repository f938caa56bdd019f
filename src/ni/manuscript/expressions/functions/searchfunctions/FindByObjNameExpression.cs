/*
 * Collects every entity with the name held in the first script variable through the blackboard
 * component, and stores the list in the result variable. The step reports not found while the list
 * is empty. It always stores a list, never a single entity.
 */
using App;
using Core;
using ni.utils.str;
using Spots;
using System.Collections.Generic;
using Entity = Core.Entity;

namespace ni.manuscript.expressions.functions.searchfunctions {

	public class FindByObjNameExpression : FindExpression {

		public FindByObjNameExpression() : base("findByObjName") {

		}//constructor

		public override IManuscriptExpression create() {
			return new FindByObjNameExpression();
		}//create

		public override IManuscriptExpression clone() {
			return (FindByObjNameExpression)base.clone();
		}//clone

		protected override bool tryFinding(Manuscript script) {
			VarExpression var1 = script.getVar(myVar1);

			List<Entity> entities =
				BlackboardComponent.GetNamedEntityList(Str.create(var1.getValue()));
			// An empty list means not found: the caller gets false and the result variable is left
			// untouched.
			if (entities.Count > 0) {
				script.getVar(myResultVarName).setObjectValue(entities);
				clear();
				return true;
			}//if

			return false;
		}//tryFinding

		protected override void logFindFailure(string varName) {
			GameContext.GetLogger(LogLevel.manuscript)?.Log("red", "FindByObjNameExpression: cannot find object by name - " + varName);
		}//logFindFailure

	}//class FindByObjNameExpression
}//namespace ni.manuscript.expressions.functions.searchfunctions
