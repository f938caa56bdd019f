/*
 * Reads two script variables, treats the first as a scene object, and sets that object's text to
 * the second variable's value if it carries a TextObjectTMP component. The step finishes in one
 * call.
 */
using ni.game.based;
using ni.game.based.text;
using UnityEngine;

namespace ni.manuscript.expressions.functions {

	public class SetTextObject : BinaryFunctionExpression {

		public SetTextObject() : base("setTextObject") {

		}//constructor

		public override IManuscriptExpression create() {
			return new SetTextObject();
		}//create

		public override bool execute(Manuscript script, float deltaTime) {

			VarExpression varName = script.getVar(myVar1);
			VarExpression textValue = script.getVar(myVar2);

			// The cast assumes the first variable holds a BaseObject. A value of any other type
			// throws here.
			BaseObject textObjectGO = (BaseObject)varName.getValueAsObject();

			TextObjectTMP textObject = textObjectGO.GetComponent<TextObjectTMP>();
			// Without the component the text update is skipped, but the step still reports
			// completion.
			if (textObject != null) {
				textObject.setText(textValue.getValue());
			}

			return true;
		}//execute

	}//class SetTextObject
}//namespace ni.manuscript.expressions.functions
