/*
 * Drives a level-UI booster indicator: it shows a counter value, loads and sizes an icon, and can
 * run a countdown that hides the component when it runs out. onObjectCreated must run first,
 * because it looks up the child text and icon objects that setValue and setIcon use. One info
 * popup is shared by every instance through a static field, and it is hidden both on creation and
 * on destroy.
 */
using App;
using Spots;
using ni.animation;
using ni.animation.mesh;
using ni.events;
using ni.game.based;
using ni.game.based.text;
using ni.ui.windows;
using ni.utils.str;
using UnityEngine;

namespace ni.ui.levelui {
	public class BoosterProgressComponent : UIWindowBase {
		private TextObjectTMP myBonusProgressCount;
		private MeshAnimator myBonusProgressIcon;
		private MeshAnimator myBonusProgressBack;
		private Str myVarName;
		/// <summary>
		/// Static, so it is built and parked once and then reused by every later instance.
		/// </summary>
		private static MapInfoPopup myBonusProgressInfoPopup;
		private int myCountDownJob;
		private int timeLeft;

		public override void onObjectCreated() {
			myBonusProgressCount = this.findChildByNameAndTypeDeep<TextObjectTMP>("BonusProgressCount");
			myBonusProgressIcon = this.findChildByNameAndTypeDeep<MeshAnimator>("BonusProgressIcon");
			myBonusProgressBack = this.findChildByNameAndTypeDeep<MeshAnimator>("BonusProgressBack");
			if (myBonusProgressInfoPopup == null) {
				myBonusProgressInfoPopup = MapInfoPopupClass.build();
				myBonusProgressInfoPopup.initialize();
				WindowManager.park(myBonusProgressInfoPopup, default);
			}

			myBonusProgressInfoPopup.hidePopup(true);
			addDestroyHandler(() => {
				myBonusProgressInfoPopup.hidePopup(true);
			});
		}

		public void setVarName(Str varName) {
			myVarName = varName;
		}

		public void setIcon(Str resName) {
			AnimatorRegistry.reloadFromResource(myBonusProgressIcon, resName);
			fitIconToContainer();
			myBonusProgressIcon.getEntity().getComponent<AnimationComponent>(AnimationComponent.index).Play();
			var shadow = myBonusProgressIcon.getShadow();
			if (shadow != null) {
				shadow.setActive(false);
			}


			myBonusProgressIcon.clearHoverCollider();
		}

		private float myScaleX = 0.6f;
		private float myScaleY = 0.6f;
		private static readonly Vector4 hoverHSBA = new Vector4(0.0f, 0.0f, 0.3f, 1f);

		/// <summary>
		/// Scales the icon uniformly so its largest extent fits a 0.6 by 0.6 box. It then shifts
		/// the icon so the current frame's vertical centre sits at the origin. Example: a max size
		/// of 1.2 by 0.6 gives min(0.5, 1.0) = 0.5.
		/// </summary>
		private void fitIconToContainer() {
			var aabb = myBonusProgressIcon.calculateFrameAABB();
			var max = myBonusProgressIcon.calculateMaxAABB().size;

			var maxX = max.x;
			var maxY = max.y;
			// A zero extent is treated as 1, so the division below never divides by zero.
			if (maxX == 0) {
				maxX = 1;
			}

			if (maxY == 0) {
				maxY = 1;
			}

			var scaleKoef = Mathf.Min(myScaleX / maxX, (myScaleY / maxY));
			myBonusProgressIcon.transform.localScale = new Vector3(scaleKoef, scaleKoef, 1);
			// Scale and position are written both to the Unity transform and to
			// TransformDataComponent, which keeps the two in step.
			myBonusProgressIcon.TransformDataComponent.SetScale(scaleKoef, scaleKoef);
			var localPosition = new Vector3(0, -(aabb.center.y) * scaleKoef, 0);
			myBonusProgressIcon.transform.localPosition = localPosition;
			myBonusProgressIcon.TransformDataComponent.SetPosition(localPosition);
		}

		public void setValue(int value) {
			if (myBonusProgressCount != null) {
				myBonusProgressCount.setText(StringUtils.formatInt(value), "");
			}
		}

		public void startCountdown(int startTime) {
			timeLeft = startTime;
			setValue(timeLeft);
			// Cancels any countdown that is already running, so two jobs never decrement the same
			// timeLeft.
			if (myCountDownJob > 0) {
				GameContext.gameplayProcessor.Cancel(myCountDownJob);
				myCountDownJob = 0;
			}

			// Each tick lowers timeLeft and shows it. When it reaches zero, the component is
			// hidden and the job cancels itself. Example: startCountdown(3) shows 3, then 2 and 1,
			// and the third tick hides it without ever showing 0.
			myCountDownJob = GameContext.gameplayProcessor.Schedule(1000, () => {
				timeLeft--;
				if (timeLeft > 0) {
					setValue(timeLeft);
					return;
				}

				setActive(false);
				GameContext.gameplayProcessor.Cancel(myCountDownJob);
				myCountDownJob = 0;
			}, "CountDownUpdate", true, 0, null);
			// Each call adds another destroy handler, and every one cancels whichever job id is
			// stored at destroy time.
			addDestroyHandler(() => {
				GameContext.gameplayProcessor.Cancel(myCountDownJob);
				myCountDownJob = 0;
			});
		}
	}
}
