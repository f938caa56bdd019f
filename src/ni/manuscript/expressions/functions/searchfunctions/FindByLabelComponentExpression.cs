/*
 * Collects every entity that carries the label named by the first script variable, using the
 * blackboard component, and stores the whole list in the result variable. The search counts as
 * failed while that list is empty. logFindFailure supplies the text of the failure message.
 */
using App;
using Core;
using ni.utils.str;
using Spots;
using System.Collections.Generic;
using Entity = Core.Entity;

namespace ni.manuscript.expressions.functions.searchfunctions {

	public class FindByLabelComponentExpression : FindExpression {

		public FindByLabelComponentExpression() : base("findByLabel") {

		}//constructor

		public override IManuscriptExpression create() {
			return new FindByLabelComponentExpression();
		}//create

		public override IManuscriptExpression clone() {
			return (FindByLabelComponentExpression)base.clone();
		}//clone

		protected override bool tryFinding(Manuscript script) {
			VarExpression var1 = script.getVar(myVar1);

			List<Entity> entities =
				BlackboardComponent.GetLabeledEntities(Str.create(var1.getValue()));
			// The list itself goes into the result variable, not its first entity. clear() runs
			// before success is reported.
			if (entities.Count > 0) {
				script.getVar(myResultVarName).setObjectValue(entities);
				clear();
				return true;
			}//if

			return false;
		}//tryFinding

		protected override void logFindFailure(string varName) {
			GameContext.GetLogger(LogLevel.manuscript)?.Log("red", "FindByLabelComponentExpression: cannot find object by label - " + varName);
		}//logFindFailure

	}//class FindByLabelComponentExpression
}//namespace ni.manuscript.expressions.functions.searchfunctions
