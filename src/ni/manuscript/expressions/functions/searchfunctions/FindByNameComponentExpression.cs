/*
 * Looks up entities by name through the blackboard component and stores what it finds in the
 * result variable. With the "findAll" flag it stores the full list of named entities, otherwise
 * only the first entity, so the type of the result variable's value depends on that flag. The flag
 * defaults to false and is serialized only when it is true.
 */
using App;
using Core;
using ni.serialization;
using ni.utils.str;
using Spots;
using System.Collections.Generic;
using Entity = Core.Entity;

namespace ni.manuscript.expressions.functions.searchfunctions {

	public class FindByNameComponentExpression : FindExpression {

		public FindByNameComponentExpression() : base("findByObjName") {

		}//constructor

		public override IManuscriptExpression create() {
			return new FindByNameComponentExpression();
		}//create

		public override IManuscriptExpression clone() {
			FindByNameComponentExpression e = (FindByNameComponentExpression)base.clone();
			e.myFindAll = myFindAll;
			return e;
		}//clone

		public override void serialize(JsonSerializer serializer) {
			base.serialize(serializer);

			if (myFindAll) {
				serializer.add("findAll", myFindAll);
			}//if
		}//serialize

		public override void unSerialize(JsonSerializer serializer) {
			myFindAll = serializer.getBool("findAll", false);

			base.unSerialize(serializer);
		}//unSerialize

		private bool myFindAll = false;

		protected override bool tryFinding(Manuscript script) {
			VarExpression var1 = script.getVar(myVar1);

			// An empty list counts as not found, just as a null first entity does in the other
			// branch. In both cases false is returned and nothing is stored.
			if (myFindAll) {
				List<Entity> entities = BlackboardComponent.GetNamedEntityList(Str.create(var1.getValue()));
				if (entities.Count > 0) {
					script.getVar(myResultVarName).setObjectValue(entities);
					clear();
					return true;
				}//if
			}
			else {
				Core.Entity entity = BlackboardComponent.GetFirstNamedEntity(Str.create(var1.getValue()));
				if (entity != null) {
					script.getVar(myResultVarName).setObjectValue(entity);
					clear();
					return true;
				}//if
			}//if
			return false;
		}//tryFinding

		protected override void logFindFailure(string varName) {
			GameContext.GetLogger(LogLevel.manuscript)?.Log("red", "FindByObjNameExpression: cannot find entity by name " + varName);
		}//logFindFailure

	}//class FindByNameComponentExpression
}//namespace ni.manuscript.expressions.functions.searchfunctions
