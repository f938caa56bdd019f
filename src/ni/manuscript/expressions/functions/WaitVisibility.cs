/*
 * Completes once the entity in the script's "tutorialObj" variable is alive and its transform's
 * base object is active deeply. Otherwise it returns false on each call, including when the
 * variable holds no entity.
 */
using Components;
using Core;

namespace ni.manuscript.expressions.functions {

	public class WaitVisibility : BinaryFunctionExpression {

		public WaitVisibility() : base("waitVisibility") {

		}//constructor

		public override IManuscriptExpression create() {
			return new WaitVisibility();
		}//create

		public override IManuscriptExpression clone() {
			return (WaitVisibility)base.clone();
		}//clone

		public override bool execute(Manuscript script, float deltaTime) {

			// The variable is read again on every call, so it can be set after the wait has begun.
			Entity tutorialEntity = script.getVarAsEntity("tutorialObj");
			
			if (tutorialEntity!=null && tutorialEntity.isAlive()) {
				EntityTransform view = tutorialEntity.get<EntityTransform>(EntityTransform.index);

				if (view.GetBaseObject().isActiveDeeply()) {
					return true;
				}//if
			}//if

			return false;
		}//execute

	}//class WaitVisibility
}//namespace ni.manuscript.expressions.functions
