/*
 * Arrow mesh that points at a game object or button and bobs up and down by a stored distance.
 * addToObject parents it to the object above the top of its hotzone, or above its full bounds when
 * there is no hotzone. addToButton parents it beside the button's right edge, tilted, with a
 * brightness pulse. Either can make the arrow fade out and destroy itself on the target's first
 * click or press.
 */
using ni.animation.mesh;
using ni.game.based;
using ni.ui;
using ni.ui.controls;
using ni.utils.str;
using UnityEngine;
using ni.tween;
using ni.utils;
using ni.game.logic;

namespace ni.game.tutorial
{
	public class TutorialArrow : MeshAnimator
	{
		private float myDistance;

		public float Distance => myDistance;

		private void setup(float distance)
		{
			myDistance = distance;
			TweenEffects.addMoveUpDownTween(this, distance);
		}

		public void addToObject(BaseObject baseObject, float deltaZ, float distance = 0.32f, bool addHideOnClick = false)
		{
			baseObject.addChild(this);
			
			BaseObject hotzone = baseObject.getPartByType(PartTypeEnum.hotzone);
			UnityEngine.Bounds bounds;
			if(hotzone != null)
			{
				bounds = hotzone.calculateFrameAABB();
			}
			else
			{
				bounds = baseObject.calculateMaxAABB();
			}

			Vector3 buildingPosition = baseObject.transform.position;
			// The bounds top is added to the object's world y. Example: an object at (5,2,0) with
			// bounds top 1.5 and width 1 puts the arrow at (5.5, 3.62, -1 + deltaZ).
			float arrowStartPosition = buildingPosition.y + bounds.max.y;
			
			transform.position = new Vector3(buildingPosition.x + baseObject.getWindowWidth() / 2, arrowStartPosition + 0.12f, buildingPosition.z - 1 + deltaZ);

			if (addHideOnClick)
			{
				addHideIfObjectClicked(baseObject);
			}
			setup(distance);
		}

		public void addToButton(BaseObject baseObject, float movingDistance = 0.08f)
		{
			// Sets myDistance directly instead of calling setup, and always hides the arrow on
			// click.
			myDistance = movingDistance;

			transform.localRotation = Quaternion.Euler(0, 0, -15);
			baseObject.addChild(this);

			Vector3 position = baseObject.transform.position;
			Vector2 offset = new Vector2(-0.24f, -0.28f);
			float x = position.x + baseObject.getWindowWidth() + offset.x;
			float y = position.y + offset.y;
			transform.position = new Vector3(x, y, position.z - 1);

			TweenEffects.addMoveUpDownTween(this, myDistance);

			ITween tween = TweenEffects.pulseBrightnessForSelectedMAEffect(this);
			// The pulse is registered under the highlightByManager key on the arrow's entity as
			// well as added to the engine.
			EntityUtils.addTweenToTweenComponent(getEntity(), SystemStrings.str_highlightByManager, tween);
			TweenEngine.addTween(tween);

			// скрытие наконечника и удаление с заднего плана
			addHideIfObjectClicked(baseObject);
		}

		private void addHideIfObjectClicked(BaseObject baseObject)
		{
			TutorialArrow arrow = this;
			ButtonControl button = baseObject as ButtonControl;
			if (button != null)
			{
				// Declared before it is assigned so the lambda can unsubscribe itself, which makes
				// the hide fire once. The isAlive check covers an arrow destroyed before the
				// click. The alpha effect runs from getAlpha() to 0 with 0.25 and destroys the
				// arrow on completion.
				var pressedDelegate = default(ButtonBaseControl.onButtonPressed);
				pressedDelegate = self =>
				{
					button.removeListener(pressedDelegate);
					if (arrow != null && arrow.isAlive())
					{
						ITween tween = TweenEffects.alphaEffect(arrow, false, getAlpha(), 0, 0.25f);
						EntityUtils.addTweenToTweenComponent(arrow.getEntity(), SystemStrings.str_alphaTweenHide, tween, true);
						tween.setTweenCompletedDelegate(arrow.destroy);
						TweenEngine.addTween(tween);
					}
				};
				button.addListener(pressedDelegate);
			}
			else
			{
				var hideDelegate = default(Collections.ValueCallback<IEvent>);
				hideDelegate = click =>
				{
					baseObject.removeBubbleListener(EventDispatcher._leftClickEvent, hideDelegate);

					if (arrow != null && arrow.isAlive())
					{
						ITween tween = TweenEffects.alphaEffect(arrow, false, getAlpha(), 0, 0.25f);
						EntityUtils.addTweenToTweenComponent(arrow.getEntity(), SystemStrings.str_alphaTweenHide, tween, true);
						tween.setTweenCompletedDelegate(arrow.destroy);
						TweenEngine.addTween(tween);
					}
				};
				baseObject.addBubbleListener(EventDispatcher._leftClickEvent, hideDelegate);
			}
		}
	}
}
