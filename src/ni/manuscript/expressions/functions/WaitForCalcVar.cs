/*
 * Waits until a logic variable satisfies a comparison against a value. The variable is looked up
 * by name in the level logic manager and then in the global one. The operator, the variable name,
 * the compare value and the optional goto label are each names of script variables, resolved again
 * on every call. If the timeout runs out first, the step jumps to the goto label when one is set
 * and otherwise just completes.
 */
using App;
using ni.serialization;
using ni.utils.calc;
using ni.utils.math;
using ni.utils.str;

namespace ni.manuscript.expressions.functions {

	public class WaitForCalcVar : BinaryFunctionExpression {

		public WaitForCalcVar() : base("waitForCalcVar") {

		}//constructor

		public override IManuscriptExpression create() {
			return new WaitForCalcVar();
		}//create

		public override IManuscriptExpression clone() {
			WaitForCalcVar expression = (WaitForCalcVar)base.clone();
			expression.myGoto = myGoto;
			expression.myTimeout = myTimeout;
			expression.myTimeoutFloat = myTimeoutFloat;
			expression.myOp = myOp;
			expression.myCalcVar = myCalcVar;
			expression.myValue = myValue;
			return expression;
		}//clone

		public override void serialize(JsonSerializer serializer) {
			base.serialize(serializer);

			if (!string.IsNullOrEmpty(myGoto)) {
				serializer.add("goto", myGoto);
			}

			if (!string.IsNullOrEmpty(myTimeout)) {
				serializer.add("timeout", myTimeout);
			}

			serializer.add("op", myOp);
			serializer.add("calcvar", myCalcVar);
			serializer.add("value", myValue);
		}//serialize

		public override void unSerialize(JsonSerializer serializer) {
			myOp = serializer.getString("op", "");
			myCalcVar = serializer.getString("calcvar", "");
			myValue = serializer.getString("value", "");

			myGoto = serializer.getString("goto", "");
			myTimeout = serializer.getString("timeout", "");

			// An absent timeout becomes float.MaxValue, so the wait never times out. Otherwise the
			// text is in milliseconds and is divided by 1000: "500" gives 0.5.
			if (string.IsNullOrEmpty(myTimeout)) {
				myTimeoutFloat = float.MaxValue;
			}//if
			else {
				myTimeoutFloat = NIMathUtils.ParseToFloat(myTimeout) / 1000;
			}//if

			base.unSerialize(serializer);
		}//unSerialize

		//Переход на страницу в случае неудачи ожидания
		private string myGoto;
		//Максимальное время ожидания
		private string myTimeout;
		private float myTimeoutFloat;
		private float myCurrentTimeout;
		//Оператор сравнения
		private string myOp;
		//Переменная для сравнения
		private string myCalcVar;
		//Значение для сравнения
		private string myValue;

		public override bool execute(Manuscript script, float deltaTime) {
			// Success and timeout both reset the elapsed time through clear().
			bool result = _execute(script, deltaTime);
			if (result) {
				clear();
			}//if
			return result;
		}//execute

		public bool _execute(Manuscript script, float deltaTime) {
			VarExpression varCalcVarName = script.getVar(myCalcVar);
			Str sCalcVarName = Str.create(varCalcVarName.getValue());

			CalcVar calcVar = GameContext.logicManager.getVariable(sCalcVarName);

			if (calcVar == null) {
				calcVar = GameContext.globalLogicManager.getVariable(sCalcVarName);
			}//if

			if (calcVar == null) {
				GameContext.GetLogger(LogLevel.manuscript)?.Log("red", "Cannot find CalcVar:" + varCalcVarName.getValue());
			}//if
			
			VarExpression value = script.getVar(myValue);
			// When the logic variable is missing, the operator is forced to an empty string. No
			// branch below then touches the variable, and the call goes straight to the timeout
			// check.
			string op = calcVar == null ? "" : script.getVar(myOp).getValue();

			// One-character operators are > and <, and two-character ones are ==, !=, >= and <=.
			// Any other text matches nothing and leaves the timeout as the only way out.
			if (op.Length == 1) {
				if (op[0] == '>') {
					if (calcVar.getValue() > value.getValueAsFloat()) {
						return true;
					}
				}
				else if (op[0] == '<') {
					if (calcVar.getValue() < value.getValueAsFloat()) {
						return true;
					}
				}
			}
			else if (op.Length == 2) {

				if (op[0] == '=' && op[1] == '=') {
					if (NIMathUtils.equal(calcVar.getValue(), value.getValueAsFloat())) {
						return true;
					}
				}
				else if (op[0] == '!' && op[1] == '=') {
					if (NIMathUtils.notEqual(calcVar.getValue(), value.getValueAsFloat())) {
						return true;
					}
				}
				else if (op[0] == '>' && op[1] == '=') {
					if (calcVar.getValue() >= value.getValueAsFloat()) {
						return true;
					}
				}
				else if (op[0] == '<' && op[1] == '=') {
					if (calcVar.getValue() <= value.getValueAsFloat()) {
						return true;
					}
				}
			}//if

			// Time is added only after a failed check. With a 0.5 timeout and 0.2 per call, the
			// third failed call reaches 0.6 and ends the wait.
			myCurrentTimeout += deltaTime;
			if (myCurrentTimeout >= myTimeoutFloat) {
				if (!string.IsNullOrEmpty(myGoto)) {
					VarExpression gotoExpr = script.getVar(myGoto);
					return script.gotoLabel(gotoExpr.getValue());
				}//if
				return true;
			}//if
			return false;
		}//_execute

		public override void clear() {
			base.clear();
			myCurrentTimeout = 0;
		}//clear
	}//class WaitForCalcVar
}//namespace ni.manuscript.expressions.functions
