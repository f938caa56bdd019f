/*
 * Plays a named comics for the current level with level logic paused, and waits until it finishes.
 * While a tutorial is active the step just returns false, and with no level object it completes at
 * once. The first call pauses time, sets the tutorial-active logic variable to 1 and hands the
 * comics to the boot manager. The completion callback undoes both and marks the comics ended, so
 * the next call returns true.
 */
using App;
using ni.game.based;
using ni.game.briefings;
using ni.game.logic;
using ni.game.tutorial;
using ni.serialization;
using ni.utils.str;

namespace ni.manuscript.expressions.functions {
	public class StartComics : BinaryFunctionExpression {

		public StartComics() : base("startComics") {

		}//constructor

		public override IManuscriptExpression clone() {
			return (StartComics)base.clone();
		}//clone

		public override IManuscriptExpression create() {
			return new StartComics();
		}//create

		public override void serialize(JsonSerializer serializer) {
			base.serialize(serializer);
			serializer.add("name", myComicsName);
		}//serialize

		public override void unSerialize(JsonSerializer serializer) {
			myComicsName = serializer.getStr("name");
			base.unSerialize(serializer);
		}//unSerialize

		private Str myComicsName;

		private bool isComicsRunning = false;
		private bool isComicsEnded = false;

		public override bool execute(Manuscript script, float deltaTime) {

			if (TutorialManager.isTutorialActive()) {
				return false;
			}//if

			LevelObject level = LevelObject.getLevelObject();
			if (level != null) {

				// Both flags false means the comics has not started in this run. The ended flag is
				// cleared below before returning true, so a later run starts it again.
				if (!isComicsRunning && !isComicsEnded) {
					isComicsRunning = true;
					
					TimeManager.SetPauseByLevelLogic(true);

					GameContext.logicManager.getVariable(SystemStrings.str_IsTutorialActive).setValue(1);

					GameContext.GetBootManager().processComics(
						Comics.getComics(level.getWindowName(), myComicsName),
						() => {
							TimeManager.SetPauseByLevelLogic(false);

							isComicsRunning = false;
							isComicsEnded = true;

							GameContext.logicManager.getVariable(SystemStrings.str_IsTutorialActive).setValue(0);
						});
				}//if

				if (isComicsEnded) {
					isComicsEnded = false;
					return true;
				}//if

				return false;
			}//if

			return true;
		}//execute
	}//class StartComics
}//namespace ni.manuscript.expressions.functions
