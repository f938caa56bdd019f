/*
 * Tutorial balloon window that places itself on screen relative to a target point. It sits in the
 * window manager as a tooltip only while shown, and a level unload removes an open balloon.
 * onObjectCreated runs the findControls hook for subclasses. Callers set the target distance first
 * and then call setBoxPosition with the target. The box moves from the target toward the farthest
 * screen corner and is clamped inside the camera. Hiding also unchecks the hide-tips checkbox.
 */
using ni.animation.mesh;
using ni.camera;
using ni.events;
using ni.game.based;
using ni.game.based.text;
using ni.ui;
using ni.ui.controls;
using ni.utils.math;
using UnityEngine;

namespace ni.game.tutorial
{
	public class BaseTutorialWindow : MeshAnimator
	{
		protected TextObjectTMP myTitleText;
		protected TextObjectTMP myDescriptionText;
		protected CheckboxControl myHideTipsCheckBox;
		protected BaseObject myHideCheckboxContainer;

		public BaseObject Arrow => myArrow;

		protected BaseObject myArrow;
		/// <summary>
		/// Offset from the target toward the farthest corner; it stays 0 until setTargetDistance,
		/// which leaves the box centred on the target.
		/// </summary>
		private float myTargetToBoxDistance;

		public TextObjectTMP TitleText => myTitleText;

		public TextObjectTMP TutorialText => myDescriptionText;

		public CheckboxControl HideTipsCheckBox => myHideTipsCheckBox;

		public BaseObject HideCheckboxContainer => myHideCheckboxContainer;

		public override void onObjectCreated()
		{
			base.onObjectCreated();
			findControls();

			listenEvents<LevelUnLoadedEvent>(evt =>
			{
				if (isActive())
				{
					App.GameContext.windowManager.removeWindow(this);
					setActive(false);
				}
			});
		}

		protected virtual void findControls()
		{
		}

		public void setTargetDistance(float distance)
		{
			myTargetToBoxDistance = distance;
		}

		/// <summary>
		/// Of the four centres at which the window just fits into a camera corner, returns the one
		/// farthest from target by squared distance; on ties the earlier point wins. Example:
		/// camera 0..10 by 0..6, window 2x2 and target (2,4) give squared distances 10, 2, 58 and
		/// 50, so (9,1) wins.
		/// </summary>
		private Vector2 getOutermostPoint(Vector2 target)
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

		private Vector2 getWindowSize()
		{
			return new Vector2(getWindowWidth(), getWindowHeight());
		}

		public void setBoxPosition(Vector2 targetPosition)
		{
			var outermost = getOutermostPoint(targetPosition);
			// If the corner equals the target, Unity's normalized gives a zero vector and the box
			// centres on the target.
			var resultPosition = targetPosition + (outermost - targetPosition).normalized * myTargetToBoxDistance;

			setBoxPosition(resultPosition.x, resultPosition.y);
		}

		private void setBoxPosition(float x, float y)
		{
			Vector2 size = getWindowSize();
			// Turns the centre into the top-left corner (x minus half width, y plus half height)
			// and clamps it so the whole window stays inside the camera. Example: centre (9,1)
			// with size 2x2 gives (8,2), already in range.
			x = Mathf.Clamp(NIMathUtils.roundXdigits(x - size.x / 2, 2), CameraUtils.getMinX(), CameraUtils.getMaxX() - size.x);
			y = Mathf.Clamp(NIMathUtils.roundXdigits(y + size.y / 2, 2), CameraUtils.getMinY() + size.y, CameraUtils.getMaxY());

			transform.position = new Vector3(x, y, transform.position.z);
		}

		protected override void onHideWindow()
		{
			base.onHideWindow();
			App.GameContext.windowManager.removeWindow(this);
			setActive(false);

			if (myHideTipsCheckBox != null)
			{
				myHideTipsCheckBox.setChecked(false);
			}
		}

		protected override void onShowWindow()
		{
			base.onShowWindow();

			TutorialManager.addBalloon(this);

			App.GameContext.windowManager.addWindow(this, WindowType.Tooltip);
			setActive(true);
		}
	}
}
