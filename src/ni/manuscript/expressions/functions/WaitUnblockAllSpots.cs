using App;
using ni.events;
using ni.game.spots;

namespace ni.manuscript.expressions.functions {

	/// <summary>
	/// Completes once an AllSpotsUnblockedEvent arrives after the first step.
	/// </summary>
	public class WaitUnblockAllSpots : BinaryFunctionExpression {

		public WaitUnblockAllSpots() : base("waitUnblockAllSpots") {

		}//constructor

		public override IManuscriptExpression create() {
			return new WaitUnblockAllSpots();
		}//create

		public override IManuscriptExpression clone() {
			return (WaitUnblockAllSpots)base.clone();
		}//clone

		private IListenerHolder myListenerHolder;

		private bool isComplete = false;

		public override bool execute(Manuscript script, float deltaTime) {
			// Once complete, the step keeps completing at once until clear() resets it.
			if (isComplete) {
				return true;
			}//if

			// A non-null holder means the listener is already registered, so only one is ever
			// added.
			if (myListenerHolder != null) {
				return false;
			}//if

			myListenerHolder = GameContext.eventRouter.registerListener<AllSpotsUnblockedEvent>(evt => {
				// The handler unregisters itself after the first event.
				myListenerHolder.unlisten();

				isComplete = true;
			});
			return false;
		}//execute

		public override void clear() {
			base.clear();
			isComplete = false;
			if (myListenerHolder != null) {
				myListenerHolder.unlisten();
				myListenerHolder = null;
			}//if
		}
	}//class WaitUnblockAllSpots
}//namespace ni.manuscript.expressions.functions
