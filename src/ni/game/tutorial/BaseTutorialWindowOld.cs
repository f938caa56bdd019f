/*
 * Older tooltip-based tutorial balloon whose content window is created and loaded from the
 * Data/Windows/Tutorial path. onSetup reads the text, target position, target distance and
 * mouse-icon flag once, so callers must set them before the tooltip is set up. It then finds the
 * named child controls and ties the hide-tutorials checkbox to the user profile. It starts a
 * repeating fade on the click-to-continue text, fills the text, positions the box and plays the
 * popup jump. Size and placement come from the TooltipMainWindow child when it exists, else from
 * the tooltip itself.
 */
using ni.animation.mesh;
using ni.camera;
using ni.events;
using ni.game.based;
using ni.game.based.text;
using ni.tween;
using ni.ui;
using ni.ui.controls;
using ni.ui.tooltip;
using ni.utils.math;
using ni.utils.str;
using UnityEngine;
using ni.manuscript.expressions.functions;

namespace ni.game.tutorial
{
	public class BaseTutorialWindowOld : TooltipBase
	{
		private static readonly Str str_TutorialBoxPath = Str.create("Data/Windows/Tutorial");
		
		protected string myText;

		protected TextObjectTMP myTutorialText;
		protected Vector3 myOriginalTutorialTextPosition;

		protected CheckboxControl myHideTutorialsCheckbox;

		protected TextObjectTMP myClickToContinueText;
		protected TextObjectTMP myHideTutorialsText;
		/// <summary>
		/// Built on the first setup that shows the mouse icon and reused after that; the destroy
		/// handler registered in onObjectCreated is the only place here that takes it out of the
		/// engine.
		/// </summary>
		private ITween myClickToContinueTextTween;

		private bool myIsShowMouseIcon = true;
		protected MeshAnimator myMouseIcon;

		protected Vector2 myTargetPosition = Vector2.zero;
		protected float myTargetToBoxDistance;

		protected MeshAnimator myTooltipMainWindowAsMeshAnimator;

		protected override BaseObject getContent()
		{
			UIWindowBaseObject control = App.GameContext.windowManager.createAsControl<UIWindowBaseObject>(str_TutorialBoxPath.String);
			control.loadFromFile(str_TutorialBoxPath);
			return control;
		}

		public override void onObjectCreated()
		{
			base.onObjectCreated();

			registerForUpdates();

			addDestroyHandler(() => TweenEngine.removeTween(myClickToContinueTextTween));
		}

		public void setBoxText(string text)
		{
			myText = text;
		}

		public void setTargetDistance(float distance)
		{
			myTargetToBoxDistance = distance;
		}

		public void setTargetPosition(Vector2 position)
		{
			myTargetPosition = position;
		}

		public void setShowMouseIcon(bool isVisible)
		{
			myIsShowMouseIcon = isVisible;
		}

		protected Vector2 getHideTutorialsCheckboxSize()
		{
			if (myHideTutorialsCheckbox != null)
			{
				return myHideTutorialsCheckbox.calculateMaxAABB().size;
			}

			return Vector2.zero;
		}

		protected override void onSetup(BaseObject tooltipOwner)
		{
			myTooltipMainWindowAsMeshAnimator = findChildByNameAndTypeDeep<MeshAnimator>("TooltipMainWindow");

			myHideTutorialsCheckbox = findChildByNameAndTypeDeep<CheckboxControl>("HideTutorialsCheckbox");
			if (myHideTutorialsCheckbox != null)
			{
				// Checked means hide tips, so the box shows the inverse of the profile's hint
				// state. Every toggle writes the inverse back and saves the profile.
				myHideTutorialsCheckbox.setChecked(App.GameContext.userProfile.GetHintCheckboxState() == false);
				myHideTutorialsCheckbox.addListener(_ =>
				{
					App.GameContext.userProfile.SetHintCheckboxState(myHideTutorialsCheckbox.isChecked() == false);
					App.GameContext.userProfile.SaveProfile(false);
				});
				// Waiting for a click is switched off while the cursor is over the checkbox and
				// switched back on when it leaves.
				myHideTutorialsCheckbox.addBubbleListener(EventDispatcher._hoverEnterEvent, evt =>
				{
					WaitForClick.isWaitingAllowed = false;
				});
				myHideTutorialsCheckbox.addBubbleListener(EventDispatcher._hoverLeaveEvent, evt =>
				{
					WaitForClick.isWaitingAllowed = true;
				});
				TutorialManager.addObject(myHideTutorialsCheckbox.getEntity());
			}

			myMouseIcon = findChildByNameAndTypeDeep<MeshAnimator>("MouseIcon");
			if (myMouseIcon != null)
			{
				myMouseIcon.setActive(myIsShowMouseIcon);
			}

			myClickToContinueText = findChildByNameAndTypeDeep<TextObjectTMP>("ClickToContinueText");
			myHideTutorialsText = findChildByNameAndTypeDeep<TextObjectTMP>("HideTutorialsText");

			// The click-to-continue text follows the same flag as the mouse icon, and the fade
			// tween is added only when the text is shown.
			myClickToContinueText.setActive(myIsShowMouseIcon);
			if (myIsShowMouseIcon)
			{
				if (myClickToContinueTextTween == null)
				{
					myClickToContinueTextTween = new TweenChain(TweenEffects.alphaEffect(myClickToContinueText, false, 1, 0, 1), false).repeatable();
				}

				TweenEngine.addTween(myClickToContinueTextTween);
			}

			myTutorialText = findChildByNameAndTypeDeep<TextObjectTMP>("TutorialText");
			if (myTutorialText != null)
			{
				// The layout position is saved before any text is set, so resizeBox overrides can
				// start from it.
				myOriginalTutorialTextPosition = myTutorialText.transform.localPosition;

				// With null or empty text, the layout's own text stays and resizeBox is not
				// called.
				if (string.IsNullOrEmpty(myText) == false)
				{
					myTutorialText.setText(myText);
					resizeBox();
				}
			}

			// Runs after resizeBox because placement reads the current window size.
			setBoxPosition();

			// анимация появления окна (popped out)
			if (myTooltipMainWindowAsMeshAnimator != null)
			{
				TweenFactory.standardPopupJump(myTooltipMainWindowAsMeshAnimator, myTooltipMainWindowAsMeshAnimator.transform.localPosition);
			}
		}

		/// <summary>
		/// Width and height report the TooltipMainWindow child when it is present, else the base
		/// values.
		/// </summary>
		public override float getWindowWidth()
		{
			if (myTooltipMainWindowAsMeshAnimator != null)
			{
				return myTooltipMainWindowAsMeshAnimator.getWindowWidth();
			}

			return base.getWindowWidth();
		}

		public override float getWindowHeight()
		{
			if (myTooltipMainWindowAsMeshAnimator != null)
			{
				return myTooltipMainWindowAsMeshAnimator.getWindowHeight();
			}

			return base.getWindowHeight();
		}

		/** Method to resize the window based on the text */
		protected virtual void resizeBox()
		{
		}

		/// <summary>
		/// TutorialManager parks the balloon through hideWindow when the next one shows or the
		/// tutorial objects are removed: it leaves the window manager and the screen.
		/// </summary>
		protected override void onHideWindow()
		{
			base.onHideWindow();
			App.GameContext.windowManager.removeWindow(this);
			setActive(false);
		}

		/// <summary>
		/// Same corner choice as in BaseTutorialWindow: the camera-corner centre farthest from
		/// target by squared distance, with the first of equals winning. It is virtual so
		/// subclasses can choose another anchor.
		/// </summary>
		public virtual Vector2 getOutermostPoint(Vector2 target)
		{
			Vector2 size = getWindowSize() / 2;
			Vector2[] points = new Vector2[] 
			{ 
				new Vector2(CameraUtils.getMinX() + size.x, CameraUtils.getMinY() + size.y),
				new Vector2(CameraUtils.getMinX() + size.x, CameraUtils.getMaxY() - size.y),
				new Vector2(CameraUtils.getMaxX() - size.x, CameraUtils.getMinY() + size.y),
				new Vector2(CameraUtils.getMaxX() - size.x, CameraUtils.getMaxY() - size.y),
			};

			Vector2 position = points[0];
			float distance = 0;
			int iMax = points.Length;
			for (int i = 0; i < iMax; i++)
			{
				float delta = (target - points[i]).sqrMagnitude;
				if (delta > distance)
				{
					distance = delta;
					position = points[i];
				}
			}

			return position;
		}

		protected Vector2 getWindowSize()
		{
			if (myTooltipMainWindowAsMeshAnimator != null)
			{
				return myTooltipMainWindowAsMeshAnimator.calculateMaxAABB().size;
			}

			return calculateMaxAABB().size;
		}

		private void setBoxPosition()
		{
			var outermost = getOutermostPoint(myTargetPosition);
			var resultPosition = myTargetPosition + (outermost - myTargetPosition).normalized * myTargetToBoxDistance;

			setBoxPosition(resultPosition.x, resultPosition.y);
		}

		public virtual void setBoxPosition(float x, float y)
		{
			Vector2 size = getWindowSize();
			// Turns the centre into the top-left corner, passes it through roundXdigits with 2 and
			// clamps it so the window stays inside the camera. Example: centre (9,1), size 2x2 and
			// camera 0..10 by 0..6 give (8,2).
			x = Mathf.Clamp(NIMathUtils.roundXdigits(x - size.x / 2, 2), CameraUtils.getMinX(), CameraUtils.getMaxX() - size.x);
			y = Mathf.Clamp(NIMathUtils.roundXdigits(y + size.y / 2, 2), CameraUtils.getMinY() + size.y, CameraUtils.getMaxY());

			transform.position = new Vector3(x, y, transform.position.z);
		}
	}
}
