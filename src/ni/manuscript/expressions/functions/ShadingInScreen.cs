/*
 * Starts the level manager's shading tween on the first call, then returns false on each call
 * until the tween's completion callback sets the completed flag. The call after that returns true
 * and resets both flags, so the same instance can run again.
 */
using App;
using ni.tween;

namespace ni.manuscript.expressions.functions {

	public class ShadingInScreen : BaseFunctionExpression {

		#region Public methods
		public ShadingInScreen() : base("shadingInScreen") {
		}//constructor

		public override IManuscriptExpression create() {
			return new ShadingInScreen();
		}//create

		public override void clear() {
			myCompleted = false;
			myStarted = false;
		}//clear

		public override bool execute(Manuscript script, float deltaTime) {

			if (myCompleted) {
				clear();
				return true;
			}//if

			if (myStarted) {
				return false;
			}//if

			// The flag is set before the tween is created, so later calls wait instead of starting
			// a second tween.
			myStarted = true;

			GameContext.levelManager.createShadingTween(() => {
				myCompleted = true;
			});

			return false;
		}//execute
		#endregion

		#region Non-Public fields

		private bool myCompleted = false;
		private bool myStarted = false;
		#endregion

	}//class ShadingInScreen
}//namespace ni.manuscript.expressions.functions
