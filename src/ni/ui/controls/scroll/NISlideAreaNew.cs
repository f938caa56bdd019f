/*
 * Builds a scrollable area: a masked container whose GridLayoutNew content moves vertically as a
 * bound NIScrollMesh changes. A ControlBinder finds the scroll control by name. Its fraction is
 * inverted before being applied, so a fraction of 1 shows the content at offset 0. Wheel input on
 * the area is forwarded to the content's scroll control, and each update asks the binder to bind
 * again.
 */
namespace ni.ui.controls.scroll
{
	using ni.animation.mesh;
	using ni.serialization;
	using ni.utils.material;
	using UnityEngine;
	using M        = ni.utils.material.MaterialUtils;


	public class NISlideAreaNew : NIContainer
	{
		//Fields
		private string SCROLL_CONTROL_NAME = "Scroll";
		private string GRID_ITEM           = string.Empty;

		private ControlBinder myScrollBinder = null;
		private GridLayoutNew myContent      = null;

		//Methods
		public override void onObjectCreated() {
			base.onObjectCreated();
			NeedRepack = false;

			// An optional child named SliderMask gets a stencil-mask material; updateShader is
			// called after the stencil fields are set.
			MeshAnimator maskMesh = findChildByNameAndTypeDeep<MeshAnimator>("SliderMask");
			if (maskMesh != null) {
				maskMesh.rendererHolder.allocMaterial("mask", M.shaderStencilMask);
				maskMesh.stencilComp = 8;
				maskMesh.stencilMask = 0xFF;
				maskMesh.updateShader();
			}

			myContent = GridLayoutNewClass.build();
			myContent.name = "Content";
			addChild(myContent);
			// resetContent runs here before myScrollBinder is assigned, so its scroll reset is
			// skipped at creation; the binder's setup delegate sets the fraction instead.
			resetContent();

			myScrollBinder = new ControlBinder(this, delegate(ni.game.based.BaseObject parent) {
				var scrollControl = parent.findChildByNameAndTypeDeep<NIScrollMesh>(SCROLL_CONTROL_NAME);
				if (scrollControl != null) {
					return scrollControl;
				}
				return parent.findChildByNameAndTypeDeep<NIScrollMesh>(SCROLL_CONTROL_NAME);
			}, delegate (ni.game.based.BaseObject ctrl) {
				// The change delegate is installed before setPercentage(1.0f), so that call
				// already runs setContentPosition(0) through the delegate.
				var scrollControl = (IScroll)myScrollBinder.getControl();
				scrollControl.setChangeScrollDelegate(delegate {
					float percantage = scrollControl.getPercentage();
					setContentPosition(1 - percantage);
				});
				scrollControl.setPercentage(1.0f);
				myContent.setScrollControl(scrollControl);
			});
			myScrollBinder.bindControls();
		}

		/// <summary>
		/// Moves the content by the part of its height that does not fit. With content 500 high, an
		/// area 200 high and a scroll fraction of 0.25, the argument is 0.75 and Y becomes -(300 *
		/// 0.75) = -225.
		/// </summary>
		public void setContentPosition(float percentage)
		{
			percentage = Mathf.Clamp(percentage, 0.0f, 1.0f);
			float contentHeight = myContent.getWindowHeight();
			float areaHeight    = getWindowHeight();
			float delta         = contentHeight - areaHeight;
			// When the content fits (delta <= 0), its position is left unchanged.
			if (delta > 0)
			{
				myContent.setWindowY(-(delta * percentage));
				myContent.changePosition();
			}
			// Every text child is refreshed after each call, whether or not the content moved.
			myContent.forEachChildren<ni.game.based.text.TextObjectTMP>(delegate (ni.game.based.text.TextObjectTMP child) {
				child.forceUpdatePatch();
				return true;
			}, true);
		}

		public void setWheelEnabled(bool isWheelEnabled) 
		{
			myContent.setWheelEnabled(isWheelEnabled);
		}

		public bool getWheelEnabled() 
		{
			return myContent.getWheelEnabled();
		}

		public override void bubbleWheelEvent(float wheelValue, IEvent evt) 
		{
			if (myContent.getWheelEnabled())
			{
				var iscroll = myContent.getScrollControl();
				if (iscroll != null) 
				{
					// The raw wheel value is added to the scroll's fraction; the scroll clamps it,
					// and its change delegate then moves the content.
					iscroll.setPercentage(iscroll.getPercentage() + wheelValue);
				}
			}
		}

		public void resetContent()
		{
			myContent.resetContent();
			myContent.setWindowWidth(getWindowWidth());
			myContent.setWindowHeight(getWindowHeight());

			myContent.applyModifications();

			myContent.setWindowX(0.0f); 
			myContent.setWindowY(0.0f);
			myContent.setGridItemTemplate(GRID_ITEM);
            myContent.setBounds(getWindowWidth(), getWindowHeight());
			// The scroll percentage is reset only when a scroll control has bound.
			var scrollControl = myScrollBinder != null ? myScrollBinder.getControl() as IScroll : null;
			if (scrollControl != null) {
				scrollControl.setPercentage(1);
			}
		}
		
		//Methods

		public IGridLayoutNew getContentContainer()
		{
			return myContent;
		}

		// Serialization methods ----------------------------------------------------------------------------------------------------------------------------------

		public override void serialize(JsonSerializer serializer)
		{
			base.serialize(serializer);

			serializer.add("myColliderWidth", myColliderWidth);
			serializer.add("myColliderHeight", myColliderHeight);
			serializer.add("SCROLL_CONTROL_NAME", SCROLL_CONTROL_NAME);
			serializer.add("GRID_ITEM", GRID_ITEM);
		}

		protected override void _unSerializeImpl(JsonSerializer serializer)
		{
			base._unSerializeImpl(serializer);
            
			// Missing keys default to 1 for both collider sizes and to an empty string for both
			// names.
			myColliderWidth = serializer.getFloat("myColliderWidth", 1.0f);
			myColliderHeight = serializer.getFloat("myColliderHeight", 1.0f);
			SCROLL_CONTROL_NAME = serializer.getString("SCROLL_CONTROL_NAME", string.Empty);
			GRID_ITEM = serializer.getString("GRID_ITEM", string.Empty);
		}

		protected override void onUpdateEvent()
		{
			if (myScrollBinder is not null)
			{
				myScrollBinder.bindControls();
			}
			base.onUpdateEvent();
		}
	}
}
