/*
 * Runs a named dialog for the current level through the boot manager and waits until it finishes.
 * While a tutorial is active it returns false, and with no level object it completes at once. The
 * tutorial-active logic variable is set to 1 when the dialog starts and back to 0 in the
 * completion callback.
 */
using App;
using ni.game.based;
using ni.game.briefings;
using ni.game.logic;
using ni.game.tutorial;
using ni.serialization;
using ni.utils.str;

namespace ni.manuscript.expressions.functions {

	public class StartDialog : BinaryFunctionExpression {

		public StartDialog() : base("startDialog") {

		}//constructor

		public override IManuscriptExpression clone() {
			StartDialog e = (StartDialog)base.clone();
			e.myDialogName = myDialogName;
			return e;
		}//clone

		public override IManuscriptExpression create() {
			return new StartDialog();
		}//create

		public override void serialize(JsonSerializer serializer) {
			base.serialize(serializer);
			serializer.add("name", myDialogName);
		}//serialize

		public override void unSerialize(JsonSerializer serializer) {
			myDialogName = serializer.getStr("name");
			base.unSerialize(serializer);
		}//unSerialize

		private Str myDialogName;

		private bool myIsDialogWorking = false;
		private bool myIsDialogEnded = false;

		public override bool execute(Manuscript script, float deltaTime) {

			if (TutorialManager.isTutorialActive()) {
				return false;
			}//if

			LevelObject level = LevelObject.getLevelObject();
			if (level != null) {

				if (!myIsDialogWorking && !myIsDialogEnded) {
					myIsDialogWorking = true;

					DialogControl dialog = DialogControl.getDialog(level.getWindowName(), myDialogName);
					// A missing dialog is logged and the step completes instead of waiting. The
					// working flag is cleared, so a later run looks the dialog up again.
					if (dialog == null) {
						GameContext.GetLogger(LogLevel.error)?.Log("Диалог для уровня" + level.getWindowName() + ", не найден.Имя диалога=" + myDialogName);

						myIsDialogWorking = false;
						return true;
					}//if

					dialog.reset();
					
					GameContext.logicManager.getVariable(SystemStrings.str_IsTutorialActive).setValue(1);

					GameContext.GetBootManager().processDialog(
						dialog,
						() => {
							myIsDialogWorking = false;
							myIsDialogEnded = true;

							GameContext.logicManager.getVariable(SystemStrings.str_IsTutorialActive).setValue(0);
						});
				}//if

				if (myIsDialogEnded ) {
					myIsDialogEnded = false;
					return true;
				}//if

				// This line is reached only while the dialog is still running, so it always
				// returns false here.
				return myIsDialogEnded;
			}//if

			return true;
		}//execute

	}//class StartDialog
}//namespace ni.manuscript.expressions.functions
