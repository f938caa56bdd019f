/*
 * Base class for delayed info popups: a nine-slice background sized around a content area framed
 * by indents. initialize must run first, because it creates the PopupTiming that showPopup and
 * hidePopup queue through, and it builds the child containers and layouts. A show request is
 * deferred by the timing object. When it fires, it runs layout, clamps the position to a
 * horizontal range and the camera's vertical limits, and then activates the popup. Subclasses fill
 * myContent and can supply their own background name.
 */
using ni.animation;
using ni.animation.mesh;
using ni.camera;
using ni.game.based;
using ni.game.logic;
using ni.ui.alignment;
using ni.utils.str;
using Collections;
using UnityEngine;

namespace ni.ui
{
	public abstract class InfoPopupBase : NIContainer
	{
		private static readonly Str str_TitleTextStyle = Str.create("InfoPopupTitleTextStyle");

		protected bool myIsShowEnabled = true;
		protected float myHorizontalIndent = 0.32f;
		protected float myVerticalIndent = 0.28f;

		protected MeshAnimator myMultilineBack;
		private PopupTiming myPopupTiming;
		protected NIContainer myContent;

		protected NIContainer myContentHolder;
		protected NIContainer topLeft;
		protected NIContainer contentMinSize;
		protected NIContainer rightBottom;

		private const int defaultInfoPopupShowTimeout = 400;
		private const int defaultInfoPopupHideTimeout = 400;
		private const float defaultInfoPopupShowTweenDuration = 0.25f;

		virtual protected Str myBackTexture { get { return Str.Empty; } }

		private void updatePopupInfo()
		{
			layout();
		}
		
		virtual protected void createControls()
		{
			drawGizmos(Color.magenta);

			// Create background
			myMultilineBack = AnimatorRegistry.createFromJson<MeshAnimator>(myBackTexture);
			// If myBackTexture yields no animator (the base returns Str.Empty), a white pixel is
			// used instead.
			if(myMultilineBack == null)
			{
				myMultilineBack = AnimatorRegistry.createFromJson<MeshAnimator>(SystemStrings.strsyswhitepixel);
			}

			myMultilineBack.name = "myMultilineBack";
			myMultilineBack.size_x = 3;
			myMultilineBack.size_y = 3;
			myMultilineBack.myWidths = new float[] { 0.0f, 2.08f/2.0f, 0.0f, 2.08f/2.0f };
            myMultilineBack.myHeights = new float[] { 0.0f, 0.6f, 0.0f, 0.6f };
			var uV = new float[] { 0.0f, 6.0f/12.0f, 6.0f/12.0f, 1.0f };
			var uH = new float[] { 0.0f, 6.0f/14.0f, 8.0f/14.0f, 1.0f };
			myMultilineBack._sys_setMultilineUVs(uV, uH);
			myMultilineBack.applyModifications();
			addChild(myMultilineBack, Vector3.zero, true);
			
			// The indents are read here, so setHorizontalIndent and setVerticalIndent only affect
			// the frame if they are called before initialize.
			topLeft = NIContainerClass.build("topLeft", myHorizontalIndent, myVerticalIndent);
			topLeft.drawGizmos(Color.black);

			addChild(topLeft, new Vector3(), false);

			myContentHolder = NIContainerClass.build("myContentHolder", 0.0f, 0.0f);
			myContentHolder.drawGizmos(Color.black);

			addChild(myContentHolder, new Vector3(0.0f, 0.0f, -0.01f), false);

			rightBottom = NIContainerClass.build("rightBottom", myHorizontalIndent, myVerticalIndent);
			rightBottom.drawGizmos(Color.black);

			addChild(rightBottom, new Vector3(), false);
			
			// A fixed 1.44 by 0.72 container placed inside the holder next to myContent, which is
			// centered in the same holder.
			contentMinSize = NIContainerClass.build("contentMinSize", 1.44f, 0.72f);
			contentMinSize.drawGizmos(Color.cyan);
			myContentHolder.addChild(contentMinSize, new Vector3(), false);

			myContent = NIContainerClass.build("myContent", 0.0f, 0.0f);
			myContent.drawGizmos(Color.yellow);
			myContentHolder.addChild(myContent, new Vector3(), false);
			myContentHolder.addLayout(new CenterLayout(myContent, myContentHolder, Anchor.CENTER, 0.0f, 0.0f));

			// Content
			addLayout(new LeftTopLayout(topLeft, this, Anchor.LEFT_TOP, 0.0f, 0.0f));
			// Each RightBottomLayout places its first container relative to the second, chaining
			// topLeft, the content holder and rightBottom in that order.
			addLayout(new RightBottomLayout(myContentHolder, topLeft, Anchor.LEFT_TOP, 0.0f, 0.0f));
			addLayout(new RightBottomLayout(rightBottom, myContentHolder, Anchor.LEFT_TOP, 0.0f, 0.0f));

			// Background
			addTailLayout(new SameSizeAs(myMultilineBack, this, Anchor.LEFT_TOP, 0.0f, 0.0f));

			// Tail layouts are added apart from the content chain. The background takes the
			// popup's size and is centered on the content holder.
			addTailLayout(new CenterLayout(myMultilineBack, myContentHolder, Anchor.CENTER, 0.0f, 0.0f));
		}

		virtual public void initialize()
		{
			myPopupTiming = new PopupTiming(this, defaultInfoPopupShowTimeout, defaultInfoPopupHideTimeout, defaultInfoPopupShowTweenDuration);
			setCalcVars(null);
			createControls();
		}
		
		virtual public void initialize(int showTimeout, int hideTimeout, float showTweenDuration)
		{
			myPopupTiming = new PopupTiming(this, showTimeout, hideTimeout, showTweenDuration);
			setCalcVars(null);
			createControls();
		}

		public void setHorizontalIndent(float indent)
		{
			myHorizontalIndent = indent;
		}

		public void setVerticalIndent(float indent)
		{
			myVerticalIndent = indent;
		}
		
		protected void cleanUp()
		{
			myPopupTiming.destroy();
			hidePopup(true);
		}

		virtual public void showNow()
		{
			setActive(true);
		}

		virtual public void hideNow()
		{
			setActive(false);
		}

		public void enablePopup(bool isEnabled)
		{
			myIsShowEnabled = isEnabled;
		}

		private void _hidePopup()
		{
			hideNow();
		}

		public void hidePopup(bool forcedHide = false, int hideTimeOut = -1)
		{
			// forcedHide and hideTimeOut are passed to PopupTiming unchanged, with -1 as the
			// default timeout.
			myPopupTiming.queueHidePopup(forcedHide, _hidePopup, hideTimeOut);
		}
		
		public void setPosition(Vector3 position, float minX, float maxX)
		{
			// Uses the background's window size. x is clamped to minX..maxX, and y is clamped
			// after being raised by half the height. The result is then shifted left by half the
			// width and up by half the height, and written in world space to both the transform
			// and TransformDataComponent.
			float newX = CameraUtils.getClampedX(position.x, myMultilineBack.getWindowWidth(), minX, maxX);
			float clampedY = CameraUtils.getClampedY(position.y + myMultilineBack.getWindowHeight()/2.0f, myMultilineBack.getWindowHeight());
			var newPosition = new Vector3(newX - myMultilineBack.getWindowWidth()/2.0f, clampedY + myMultilineBack.getWindowHeight()/2.0f, position.z);

			transform.position = newPosition;
			TransformDataComponent.SetLocalPosition(false);
			TransformDataComponent.SetPositionXYZ(newPosition.x, newPosition.y, newPosition.z);
		}
		
		
		public void showPopup(Vector3 position, float minX, float maxX, int showTimeOut = -1)
		{
			// A disabled popup ignores show requests, while hidePopup still works.
			if(!myIsShowEnabled)
			{
				return;
			}

			// Layout, positioning and activation run inside the queued callback, so clamping uses
			// the size produced by layout at the moment the popup is shown.
			myPopupTiming.queueShowPopup(() =>
				{
					updatePopupInfo();
					setPosition(position, minX, maxX);
					showNow();
				}, _hidePopup, showTimeOut);
		}

		public void showPopup(Vector3 position = new Vector3(), int showTimeOut = -1)
		{
			if(!myIsShowEnabled)
			{
				return;
			}

			// The camera's horizontal limits serve as the clamp range.
			showPopup(position, CameraUtils.getMinX(), CameraUtils.getMaxX(), showTimeOut);
		}
	}
}
