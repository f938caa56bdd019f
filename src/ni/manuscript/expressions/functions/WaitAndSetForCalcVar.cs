/*
 * Waits until a logic variable satisfies a comparison, then writes a new value into it. Each field
 * names a script variable: one holds the logic variable's name, one the operator, one the value to
 * compare against, one the value to write, and optionally one a goto label. The logic variable is
 * looked up in the level logic manager first and then in the global one. If the condition is not
 * met before the timeout, the step jumps to the goto label or, without one, completes without
 * writing anything.
 */
using App;
using ni.serialization;
using ni.utils.calc;
using ni.utils.math;
using ni.utils.str;

namespace ni.manuscript.expressions.functions {

	public class WaitAndSetForCalcVar : BinaryFunctionExpression {

		public WaitAndSetForCalcVar() : base("waitAndSetForCalcVar") {

		}//constructor

		public override IManuscriptExpression create() {
			return new WaitAndSetForCalcVar();
		}//create

		public override IManuscriptExpression clone() {
			WaitAndSetForCalcVar expression = (WaitAndSetForCalcVar)base.clone();
			expression.myGoto = myGoto;
			expression.myTimeout = myTimeout;
			
			expression.myTimeoutFloat = myTimeoutFloat;
			// The elapsed time is not carried over, so the clone starts its timeout from zero.
			expression.myCurrentTimeout = 0;

			expression.myOp = myOp;
			expression.myCalcVar = myCalcVar;
			expression.myValue = myValue;
			expression.myNewValue = myNewValue;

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
			serializer.add("newValue", myNewValue);
		}//serialize

		public override void unSerialize(JsonSerializer serializer) {
			myOp = serializer.getString("op", "");
			myCalcVar = serializer.getString("calcvar", "");
			myValue = serializer.getString("value", "");
			myNewValue = serializer.getString("newValue", "");

			myGoto = serializer.getString("goto", "");
			myTimeout = serializer.getString("timeout", "");

			// With no timeout the limit is float.MaxValue, so the summed time never reaches it. A
			// given timeout is in milliseconds: "2000" becomes 2 and is compared with the summed
			// deltaTime.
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
		//Значение для установки
		private string myNewValue;

		public override bool execute(Manuscript script, float deltaTime) {
			// Success and timeout both reset the elapsed time through clear(), so the same
			// instance can wait again from zero.
			bool result = _execute(script, deltaTime);
			if (result) {
				clear();
			}//if
			return result;
		}//execute

		/// <summary>
		/// Compares the logic variable with the compare value using the operator text: one
		/// character for &gt; and &lt;, two characters for ==, !=, &gt;= and &lt;=. Any other text,
		/// including an empty string, gives false, so the step can then end only by timeout.
		/// </summary>
		private bool setIfOperationSuccess(Manuscript script, CalcVar calcVar) {
			VarExpression value = script.getVar(myValue);
			string op = script.getVar(myOp).getValue();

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
					// Equality and inequality go through NIMathUtils.equal and notEqual rather
					// than the plain float operators.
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

			return false;
		}//setIfOperationSuccess

		public bool _execute(Manuscript script, float deltaTime) {
			VarExpression varCalcVarName = script.getVar(myCalcVar);
			Str sCalcVarName = Str.create(varCalcVarName.getValue());

			CalcVar calcVar = GameContext.logicManager.getVariable(sCalcVarName);
			if (calcVar == null) {
				calcVar = GameContext.globalLogicManager.getVariable(sCalcVarName);
			}//if

			// A missing variable is logged on every call, and the step falls through to the
			// timeout check.
			if (calcVar == null) {
				GameContext.GetLogger(LogLevel.manuscript)?.Log("red", "Cannot find CalcVar:" + varCalcVarName.getValue());
			}//if

			if (calcVar != null && setIfOperationSuccess(script, calcVar)) {
				VarExpression value = script.getVar(myNewValue);
				calcVar.setValue(value.getValueAsFloat());

				return true;
			}//if

			// Time is added only after a failed check, so a condition that is already true on the
			// first call completes with no time counted.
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
	}//class WaitAndSetForCalcVar
}//namespace ni.manuscript.expressions.functions
