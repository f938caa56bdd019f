/*
 * Waits for any click reported by the window manager after an initial delay, then plays a typing
 * sound and completes. While the static isWaitingAllowed flag is false, every instance that has
 * passed its delay keeps returning false. A timeout ends the wait through the goto label, or by
 * completing when no label is set.
 */
using App;
using ni.serialization;
using ni.utils.math;

namespace ni.manuscript.expressions.functions {

	public class WaitForClick : BinaryFunctionExpression {

		public WaitForClick() : base("waitForClick") {

		}//constructor

		/// <summary>
		/// The flag is static, so setting it to false holds every instance at once, each after its
		/// own delay has passed.
		/// </summary>
		public static bool isWaitingAllowed = true;

		/// <summary>
		/// This delay is used when no "delay" field is given. It is in the same unit as the
		/// millisecond values divided by 1000, so 0.75 matches 750 ms.
		/// </summary>
		const float defaultDelay = 0.75f;

		public override IManuscriptExpression create() {
			return new WaitForClick();
		}//create

		public override IManuscriptExpression clone() {
			WaitForClick expression = (WaitForClick)base.clone();
			expression.myGoto = myGoto;
			expression.myTimeout = myTimeout;
			expression.myDelay = myDelay;
			expression.myTimeoutFloat = myTimeoutFloat;
			expression.myDelayFloat = myDelayFloat;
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

			if (!string.IsNullOrEmpty(myDelay)) {
				serializer.add("delay", myDelay);
			}
		}//serialize

		public override void unSerialize(JsonSerializer serializer) {
			myGoto = serializer.getString("goto", "");
			myTimeout = serializer.getString("timeout", "");
			myDelay = serializer.getString("delay", "");

			if (string.IsNullOrEmpty(myTimeout)) {
				myTimeoutFloat = float.MaxValue;
			}//if
			else {
				myTimeoutFloat = NIMathUtils.ParseToFloat(myTimeout) / 1000;
			}//if

			if (string.IsNullOrEmpty(myDelay)) {
				myDelayFloat = defaultDelay;
			}//if
			else {
				myDelayFloat = NIMathUtils.ParseToFloat(myDelay) / 1000;
			}//if

			base.unSerialize(serializer);
		}//unSerialize

		//Переход на страницу в случае неудачи ожидания
		private string myGoto;
		//Максимальное время ожидания
		private string myTimeout;
		private string myDelay;
		private float myTimeoutFloat;
		private float myDelayFloat;

		private float myCurrentTimeout = 0;
		private float myCurrentDelay = 0;

		public override bool execute(Manuscript script, float deltaTime) {
			// Clicks during the delay are ignored. With the default 0.75 and 0.25 per call, the
			// fourth call is the first one that looks at clicks.
			if (myCurrentDelay < myDelayFloat) {
				myCurrentDelay += deltaTime;
				return false;
			}//if

			// The timeout is not counted while waiting is disallowed.
			if (!isWaitingAllowed) {
				return false;
			}//if

			bool anyClicked = GameContext.windowManager.isAnyClicked();

			if (anyClicked) {
				GameContext.audioManager.PlaySoundByName("ui/typing");
				clear();
				return true;
			}//if

			myCurrentTimeout += deltaTime;
			if (myCurrentTimeout >= myTimeoutFloat) {
				if (!string.IsNullOrEmpty(myGoto)) {
					VarExpression gotoExpr = script.getVar(myGoto);
					// clear() resets both timers before the jump, so a later run starts again with
					// the full delay.
					clear();
					return script.gotoLabel(gotoExpr.getValue());
				}//if
				clear();
				return true;
			}//if

			return false;
		}//execute

		public override void clear() {
			base.clear();
			myCurrentTimeout = 0;
			myCurrentDelay = 0;
		}//clear
	}//class WaitForClick
}//namespace ni.manuscript.expressions.functions
