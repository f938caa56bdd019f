using App;
using ni.events;
using ni.game.gameresources.events;
using ni.serialization;
using ni.utils.math;

namespace ni.manuscript.expressions.functions {

	/// <summary>
	/// Waits for an ActionEvent matching the named action and stores the event's target in the
	/// result variable. On timeout it follows the goto label; on success it just completes.
	/// </summary>
	public class WaitForAction : BinaryFunctionExpression {

		public WaitForAction() : base("waitForAction") {

		}//constructor

		public override IManuscriptExpression create() {
			return new WaitForAction();
		}//create

		public override IManuscriptExpression clone() {
			WaitForAction expression = (WaitForAction)base.clone();
			expression.myGoto = myGoto;
			expression.myAction = myAction;
			expression.myTimeout = myTimeout;
			expression.myTimeoutFloat = myTimeoutFloat;
			return expression;
		}//clone

		public override void serialize(JsonSerializer serializer) {
			base.serialize(serializer);

			serializer.add("action", myAction);

			if (!string.IsNullOrEmpty(myGoto)) {
				serializer.add("goto", myGoto);
			}

			if (!string.IsNullOrEmpty(myTimeout)) {
				serializer.add("timeout", myTimeout);
			}
		}//serialize

		public override void unSerialize(JsonSerializer serializer) {
			myGoto = serializer.getString("goto", "");
			myAction = serializer.getString("action", "");
			myTimeout = serializer.getString("timeout", "");
			if (string.IsNullOrEmpty(myTimeout)) {
				myTimeoutFloat = float.MaxValue;
			}//if
			else {
				// Milliseconds to seconds: "2000" gives 2 seconds. An empty value means no limit.
				myTimeoutFloat = (NIMathUtils.ParseToFloat(myTimeout) / 1000);
			}//if

			base.unSerialize(serializer);
		}//unSerialize

		//Переход на страницу в случае неудачи ожидания
		private string myGoto;
		//Действие, которое нужно отловить
		private string myAction;
		//Максимальное время ожидания
		private string myTimeout;
		private float myTimeoutFloat;

		private string myActionName;//Имя события, которое ждем

		private bool myHasListener = false;
		private bool myCaught = false;

		private IListenerHolder myListenerHolder;

		private float myCurrentTimeout = 0;

		private Manuscript myScript;

		/// <summary>
		/// The script is kept in a field because the handler runs outside execute and needs it to
		/// set the result variable.
		/// </summary>
		private void eventHandler(ActionEvent evt) {
			if (evt.check(myActionName)) {
				myCaught = true;
				if (evt.myTarget != null) {
					myScript.getVar(myResultVarName).setObjectValue(evt.myTarget);
				}//if
			}//if
		}//eventHandler

		public override bool execute(Manuscript script, float deltaTime) {
			myCurrentTimeout += deltaTime;
			// The timeout is tested before the caught flag, so a late catch after expiry is
			// ignored.
			if (myCurrentTimeout >= myTimeoutFloat) {
				clear();		

				if (!string.IsNullOrEmpty(myGoto)) {
					VarExpression gotoExpr = script.getVar(myGoto);
					return script.gotoLabel(gotoExpr.getValue());
				}//if

				return true;
			}//if

			if (myCaught) {
				clear();
				return true;
			}//if

			if (!myHasListener) {
				myHasListener = true;
				myCurrentTimeout = 0;

				VarExpression actionName = script.getVar(myAction);
				// The action name is resolved once, when the listener is registered.
				myActionName = actionName.getValue();
				myScript = script;

				myListenerHolder = GameContext.eventRouter.registerListener<ActionEvent>(eventHandler);
			}//if

			return false;
		}//execute

		public override void clear() {
			base.clear();

			if (myListenerHolder != null) {
				myListenerHolder.unlisten();
				myListenerHolder = null;
			}//if

			myCaught = false;
			myHasListener = false;
			myCurrentTimeout = 0;

			// Clearing drops the script reference so the instance does not keep it alive between
			// runs.
			myScript = null;
		}//clear

	}//class WaitForAction
}//namespace ni.manuscript.expressions.functions
