/*
 * On the first call this step finds the button through the entity in the script's "tutorialObj"
 * variable, registers that entity with the tutorial manager, and subscribes to button-click
 * events, counting only clicks on that button. Once the count reaches the configured number, the
 * next call removes the entity from the tutorial manager, sets the button to its up state and
 * completes. A timeout ends the wait first if it runs out. clear() drops the listener and resets
 * the flags and the timer.
 */
using App;
using Components;
using Core;
using ni.events;
using ni.game.tutorial;
using ni.serialization;
using ni.ui.controls;
using ni.utils.math;
using Entity = Core.Entity;

namespace ni.manuscript.expressions.functions {

	/// <summary>
	/// Marks the button held in "tutorialObj" as a tutorial object and waits until it has been
	/// clicked myClickCount times. The goto label is followed on timeout, not after the
	/// clicks.
	/// </summary>
	public class WaitButtonClick : BinaryFunctionExpression {

		public WaitButtonClick() : base("waitButtonClick") {

		}//constructor

		public override IManuscriptExpression create() {
			return new WaitButtonClick();
		}//create

		public override IManuscriptExpression clone() {
			WaitButtonClick expression = (WaitButtonClick)base.clone();
			expression.myGoto = myGoto;
			expression.myTimeoutFloat = myTimeoutFloat;
			return expression;
		}//clone

		public override void serialize(JsonSerializer serializer) {
			base.serialize(serializer);

			if (!string.IsNullOrEmpty(myGoto)) {
				serializer.add("goto", myGoto);
			}

			// Timeout and click count are written only when they differ from the defaults that
			// unSerialize fills in, float.MaxValue and 1.
			if (!NIMathUtils.equal(myTimeoutFloat, float.MaxValue)) {
				serializer.add("timeout", myTimeoutFloat);
			}

			if (myClickCount != 1) {
				serializer.add("clickCount", myClickCount);
			}
		}//serialize

		public override void unSerialize(JsonSerializer serializer) {
			myGoto = serializer.getString("goto", "");
			// The timeout is read as a plain float and used as it is, with no division by 1000.
			myTimeoutFloat = serializer.getFloat("timeout", float.MaxValue);
			myClickCount = serializer.getInt("clickCount", 1);

			base.unSerialize(serializer);
		}//unSerialize

		//Переход на страницу в случае неудачи ожидания
		private string myGoto;
		
		private float myTimeoutFloat;
		private int myClickCount;

		private bool myHasListener = false;
		private bool myCaught = false;

		private IListenerHolder myListenerHolder;

		private float myCurrentTimeout = 0;

		public override bool execute(Manuscript script, float deltaTime) {

			// Time is counted before the click check, so a timeout reached on the same call as the
			// last click takes precedence over the click.
			myCurrentTimeout += deltaTime;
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

				Entity tutEnt = script.getVarAsEntity("tutorialObj");
				TutorialManager.removeObject(tutEnt);

				ButtonControl btnCtrl = getButtonFromEntity(tutEnt);
				btnCtrl.setState(NIButtonStates.up);

				return true;
			}//if

			if (!myHasListener) {
				myHasListener = true;
				// The timer restarts when the listener is set up.
				myCurrentTimeout = 0;

				Entity buttonEntity = script.getVarAsEntity("tutorialObj");
				ButtonControl button = getButtonFromEntity(buttonEntity);
				// Without a usable button the step logs a message and completes at once. No
				// tutorial object or listener is added.
				if (button == null) {
					GameContext.GetLogger(LogLevel.manuscript)?.Log("red", "Кнопка в туториале на найдена");
					return true;
				}//if

				TutorialManager.addObject(buttonEntity);
				
				// The counter lives in the closure, so each subscription counts from zero. With a
				// click count of 3, the third click on this button sets the caught flag.
				int clickCount = 0;
				myListenerHolder = GameContext.eventRouter.registerListener<ButtonClickedEvent>(evt => {
					if (evt.BaseObject == button) {
						clickCount += 1;

						if (clickCount >= myClickCount) {
							myCaught = true;
						}//if
					}//if
				});
			}//if

			return false;
		}//execute

		/// <summary>
		/// Returns the button behind a live entity's mesh animator. Returns null when the entity is
		/// null or dead, or when its animator is not a ButtonControl.
		/// </summary>
		public ButtonControl getButtonFromEntity(Entity buttonEntity) {
			if (buttonEntity != null && buttonEntity.isAlive()) {
				MeshAnimatorComponent view = buttonEntity.get<MeshAnimatorComponent>(MeshAnimatorComponent.index);
				object gView = view.GetMeshAnimator();

				ButtonControl btnCtrl = gView as ButtonControl;
				return btnCtrl;
			}//if

			return null;
		}//getButtonFromEntity

		public override void clear() {
			base.clear();

			if (myListenerHolder != null) {
				myListenerHolder.unlisten();
				myListenerHolder = null;
			}//if

			myCaught = false;
			myHasListener = false;
			myCurrentTimeout = 0;
		}//clear
	}//class WaitButtonClick
}//namespace ni.manuscript.expressions.functions
