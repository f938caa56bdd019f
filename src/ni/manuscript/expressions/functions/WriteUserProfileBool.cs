/*
 * Writes a boolean into the user profile under the key from the first script variable, using the
 * second variable's value, then saves the profile with false as the argument. The step completes
 * in one call.
 */
using App;

namespace ni.manuscript.expressions.functions {

	public class WriteUserProfileBool : BinaryFunctionExpression {

		public WriteUserProfileBool() : base("writeUserProfileBool") {

		}//constructor

		public override IManuscriptExpression create() {
			return new WriteUserProfileBool();
		}//create

		public override bool execute(Manuscript script, float deltaTime) {

			VarExpression varName = script.getVar(myVar1);
			VarExpression varValue = script.getVar(myVar2);

			GameContext.userProfile.SetBool(varName.getValue(), varValue.getValueAsBool());
			GameContext.userProfile.SaveProfile(false);
			
			return true;
		}//execute

	}//class WriteUserProfileBool
}//namespace ni.manuscript.expressions.functions
