/*
 * Starts the level manager's unshading tween with 0.5 as its argument and returns true at once,
 * without waiting for the tween to end.
 */
using App;

namespace ni.manuscript.expressions.functions {

	public class ShadingOutScreen : BaseFunctionExpression {

		#region Public methods
		public ShadingOutScreen() : base("shadingOutScreen") {
		}//constructor

		public override IManuscriptExpression create() {
			return new ShadingOutScreen();
		}//create

		public override bool execute(Manuscript script, float deltaTime) {

			GameContext.levelManager.createUnshadingTween(0.5f);

			return true;
		}//execute

		#endregion
	}//class ShadingOutScreen
}//namespace ni.manuscript.expressions.functions
