/*
 * Keeps a scroll position as a fraction from 0 to 1 and moves a button control along a track to
 * match it, along X when horizontal or along Y otherwise. A ControlBinder finds the button, and
 * optionally a background mesh, lazily. It searches from up to two levels above this object and is
 * asked to bind again on each update. Drag events on the bound button turn the mouse's world
 * position into a fraction, and wheel events add to the fraction. Every setPercentage call fires
 * the change delegate, and releasing the button fires the completed delegate.
 */
namespace ni.ui.controls.scroll
{
	using ni.game.logic;
	using ni.serialization;
	using ni.utils.log;
	using ni.utils.str;
	using ni.animation;
	using ni.animation.mesh;
	using ni.utils.material;
	using ni.ui.alignment;
	using UnityEngine;
	using ActionHandler = App.Processing.ActionHandler;
	using BaseObject = ni.game.based.BaseObject;
	using EntityTransform = Components.EntityTransform;
	using GameContext = App.GameContext;

	public class NIScrollMesh : ni.game.based.BaseObject, IScroll
	{
		//Fields
		private string BUTTON_NAME         = "ScrollButton";
		private string SCROLL_BACK_NAME    = "ScrollBack";
		private bool SCROLL_HORIZONTAL     = true;
		/// <summary>
		/// Distance from this object's position to the left end (horizontal) or the top end
		/// (vertical) of the track.
		/// </summary>
		private float TOP_OR_LEFT          = 1.0f;
		/// <summary>
		/// Distance from this object's position to the right end (horizontal) or the bottom end
		/// (vertical) of the track.
		/// </summary>
		private float BOTTOM_OR_RIGHT      = 1.0f;
		/// <summary>
		/// Set while a drag that started on the bound button is in progress; read through
		/// isDragged.
		/// </summary>
		private bool myIsDragged           = false;
		private bool myIsWheelEnabled      = true;
		/// <summary>
		/// Only drag handling checks this flag; wheel input and direct setPercentage calls still
		/// work when it is false.
		/// </summary>
		private bool myIsEnabled           = true;

		private ControlBinder myBinder     = null;

		/// <summary>
		/// Optional background found by SCROLL_BACK_NAME during binding; in vertical mode the
		/// button is aligned to it before its Y is set.
		/// </summary>
		private MeshAnimator myScrollBack  = null;

		private ActionHandler myChangeScrollDelegate = null;
		private ActionHandler myChangeCompletedScrollDelegate = null;

		/// <summary>
		/// When selected in the editor, draws two red, half-transparent, one-unit lines across the
		/// track at its two ends: vertical lines for a horizontal scroll, horizontal lines
		/// otherwise.
		/// </summary>
		private void OnDrawGizmosSelected()
		{
			Gizmos.color = new Color(1.0f, 0.0f, 0.0f, 0.5f);
			if (SCROLL_HORIZONTAL)
			{
				Gizmos.DrawLine(new Vector3(transform.position.x - TOP_OR_LEFT, transform.position.y + 0.5f), new Vector3(transform.position.x - TOP_OR_LEFT, transform.position.y - 0.5f));
				Gizmos.DrawLine(new Vector3(transform.position.x + BOTTOM_OR_RIGHT, transform.position.y + 0.5f), new Vector3(transform.position.x + BOTTOM_OR_RIGHT, transform.position.y - 0.5f));
			}
			else
			{
				Gizmos.DrawLine(new Vector3(transform.position.x - 0.5f, transform.position.y + TOP_OR_LEFT), new Vector3(transform.position.x + 0.5f, transform.position.y + TOP_OR_LEFT));
				Gizmos.DrawLine(new Vector3(transform.position.x - 0.5f, transform.position.y - BOTTOM_OR_RIGHT), new Vector3(transform.position.x + 0.5f, transform.position.y - BOTTOM_OR_RIGHT));
			}
		}

		public bool ScrollHorizontal 
		{
			get { return SCROLL_HORIZONTAL; }
			set { SCROLL_HORIZONTAL = value; }
		}

		public float TopOrLeft
		{
			get { return TOP_OR_LEFT; }
			set { TOP_OR_LEFT = value; }
		}

		public float BottomOrRight
		{
			get { return BOTTOM_OR_RIGHT; }
			set { BOTTOM_OR_RIGHT = value; }
		}

		public override void onObjectCreated()
		{
			base.onObjectCreated();
			// Registering for updates makes onUpdateEvent run, and it calls bindControls again, so
			// a button that appears later can still be bound.
			registerForUpdates();
			// The first delegate climbs at most two parents, stopping early at the root, and
			// searches that subtree for the button. The second delegate routes the bound button's
			// window events to this object so that they are handled here.
			myBinder = new ControlBinder(this, delegate (BaseObject parent)
			{
				if (parent.Parent != null)
				{
					parent = parent.Parent;
				}
				if (parent.Parent != null)
				{
					parent = parent.Parent;
				}
				// The background lookup sits inside the finder, so it runs each time the finder
				// runs; with an empty name it is skipped and myScrollBack keeps its previous
				// value.
				if (!string.IsNullOrEmpty(SCROLL_BACK_NAME))
				{
					myScrollBack = parent.findChildByNameAndTypeDeep<MeshAnimator>(SCROLL_BACK_NAME);
					if (myScrollBack != null)
					{
						myScrollBack.setWindowEventsHandler(this);
					}
				}
				return parent.findChildByNameAndTypeDeep<ButtonControl>(BUTTON_NAME);
			}, delegate (BaseObject ctrl)
			{
				ctrl.setWindowEventsHandler(this);
			});
		}

		//Methods
		public void showControlButton(bool isEnabled)
		{
			// Binds on demand, so the button can be shown or hidden before any update has bound
			// it.
			myBinder.bindControls();
			ButtonControl buttonControl = myBinder.getControl() as ButtonControl;
			if (buttonControl != null) buttonControl.setActive(isEnabled);
		}

        //implementation for IScroll interface
        public void setWheelEnabled(bool isEnabled) 
		{
			myIsWheelEnabled = isEnabled;
		}
        public bool getWheelEnabled() 
		{
			return myIsWheelEnabled;
		}
	    public bool isHorizontal() 
		{
			return SCROLL_HORIZONTAL;
		}

		//Methods
		private float myPercent = 0.0f;
		public float getPercentage()
		{
			return myPercent;
		}


		/// <summary>
		/// Clamps the input to [0, 1], stores it, then places the button. For example, 1.3 becomes
		/// 1 and -0.2 becomes 0.
		/// </summary>
		public void setPercentage(float percentage)
		{
			if (percentage < 0.0f)
			{
				percentage = 0.0f;
			}
			else if (percentage > 1.0f)
			{
				percentage = 1.0f;
			}
			myPercent = percentage;
			var sv = myPercent;

			myBinder.bindControls();
			ButtonControl buttonControl = myBinder.getControl() as ButtonControl;
			// Without a bound button the value is still stored and the change delegate still
			// fires, so listeners work even with no visible button.
			if (buttonControl == null)
			{
				if (myChangeScrollDelegate is not null)
				{
					myChangeScrollDelegate();
				}
				return;
			}
			if (SCROLL_HORIZONTAL)
			{
				float left  = -TOP_OR_LEFT;
				float right = BOTTOM_OR_RIGHT;
				// Interpolates from -TOP_OR_LEFT at 0 to BOTTOM_OR_RIGHT at 1. With both extents 1
				// and a value of 0.25, px = -1 + 2 * 0.25 = -0.5.
				float px    = left + (right - left) * sv;
				EntityTransform td  = buttonControl.TransformDataComponent;
				td.SetX(px);
				if (myChangeScrollDelegate is not null)
				{
					myChangeScrollDelegate();
				}
			}
			else
			{
				float left  = TOP_OR_LEFT;
				float right = -BOTTOM_OR_RIGHT;
				// Interpolates from -BOTTOM_OR_RIGHT at 0 up to TOP_OR_LEFT at 1, so 1 is the top
				// end. With both extents 1 and a value of 0.25, py = -1 + 2 * 0.25 = -0.5.
				float py    = right + (left - right) * sv;

				if (myScrollBack != null)
				{
					// The alignment runs before localPosition is read, so whatever X and Z it
					// leaves are kept and only Y is replaced by py.
					Anchor.AlignLeftTop(buttonControl.getAlignmentHolder(), myScrollBack.getAlignmentHolder(), 0.0f, 0.0f, Anchor.LEFT_TOP);
				}

				Vector3 localPosition = buttonControl.transform.localPosition;
				buttonControl.transform.localPosition = new Vector3(localPosition.x, py, localPosition.z);
				if (myChangeScrollDelegate is not null)
				{
					myChangeScrollDelegate();
				}
			}
		}

		public void setChangeScrollDelegate(ActionHandler changeScrollDelegate)
		{
			myChangeScrollDelegate = changeScrollDelegate;
		}

		public void setChangeCompletedScrollDelegate(ActionHandler changeCompletedScrollDelegate)
		{
			myChangeCompletedScrollDelegate = changeCompletedScrollDelegate;
		}

		/// <summary>
		/// Only a drag that starts on the bound button marks the scroll as dragged; drags that
		/// start on the background are ignored here.
		/// </summary>
		public override void bubbleDDStartEvent(IEvent ddStartEvent)
		{
			if (ddStartEvent.getTarget() == myBinder.getControl())
			{
				myIsDragged = true;
			}
		}

		public override void bubbleDDStopEvent(IEvent ddStopEvent)
		{
			if (ddStopEvent.getTarget() == myBinder.getControl())
			{
				myIsDragged = false;
				// The completed delegate fires once per release of the button, while the change
				// delegate fires on every step of the drag.
				if (myChangeCompletedScrollDelegate is not null)
				{
					myChangeCompletedScrollDelegate();
				}
			}
		}

		public override void bubbleDDDragEvent(Vector2 offsetValue, IEvent ddDragEvent)
		{
			if (!myIsEnabled)
			{
				return;
			}
			ButtonControl buttonControl = myBinder.getControl() as ButtonControl;
			if (ddDragEvent.getTarget() == buttonControl)
			{
				// The mouse is mapped through the main camera. The track ends are computed from
				// this object's world position, not from the button's.
				Vector3 mouseWorld = GameContext.MainCamera.ScreenToWorldPoint(WindowManager.getMousePoint());
				if (!SCROLL_HORIZONTAL)
				{
					float py = transform.position.y;
					float top = py + TOP_OR_LEFT;
					float bottom = py - BOTTOM_OR_RIGHT;
					float y = mouseWorld.y;
					if (top < y)
					{
						y = top;
					}
					else if (y < bottom)
					{
						y = bottom;
					}
					// The vertical fraction grows toward the top. With the object at y = 0, both
					// extents 1 and the mouse at y = 0.5, the fraction is (0.5 + 1) / 2 = 0.75.
					myPercent = (y - bottom) / (top - bottom);
					setPercentage(myPercent);
				}
				else
				{
					float px = transform.position.x;
					float left = px - TOP_OR_LEFT;
					float right = px + BOTTOM_OR_RIGHT;
					float x = Mathf.Clamp(mouseWorld.x, left, right);
					// The horizontal fraction grows to the right. With the object at x = 0, both
					// extents 1 and the mouse at x = -0.5, the fraction is (-0.5 + 1) / 2 = 0.25.
					myPercent = (x - left) / (right - left);
					setPercentage(myPercent);
				}
			}
		}

		public bool isDragged()
		{
			return myIsDragged;
		}

		public override void bubbleWheelEvent(float wheelValue, IEvent evt)
		{
		    if (myIsWheelEnabled && wheelValue != 0.0f)
			{
				// The wheel value is added as a raw fraction of the track, so 0.1 moves a tenth of
				// the range; setPercentage clamps the sum.
				setPercentage(getPercentage() + wheelValue);
			}
		}

		protected override void onUpdateEvent()
		{
			myBinder.bindControls();
			base.onUpdateEvent();
		}

		// Serialization methods ----------------------------------------------------------------------------------------------------------------------------------
		
		public override void serialize(JsonSerializer serializer)
		{
			base.serialize(serializer);
			serializeTransformData(serializer);

			// These keys match the ones _unSerializeImpl reads back.
			serializer.add("scrollButton", BUTTON_NAME);
			serializer.add("scrollBack", SCROLL_BACK_NAME);
			serializer.add("scrollHorizontal", SCROLL_HORIZONTAL);
			serializer.add("scrollTopLeft", TOP_OR_LEFT);
			serializer.add("scrollBottomRight", BOTTOM_OR_RIGHT);
			serializer.add("wheelEnabled", myIsWheelEnabled);
		}

		protected override void _unSerializeImpl(JsonSerializer serializer)
		{
			base._unSerializeImpl(serializer);
			unSerializeTransformData(serializer);

			// Missing keys fall back to these defaults, which differ from the field initializers
			// for the two names (null) and for the wheel flag (false).
			BUTTON_NAME = serializer.getString("scrollButton", null);
			SCROLL_BACK_NAME = serializer.getString("scrollBack", null);
			SCROLL_HORIZONTAL = serializer.getBool("scrollHorizontal", true);
			TOP_OR_LEFT = serializer.getFloat("scrollTopLeft", 1.0f);
			BOTTOM_OR_RIGHT = serializer.getFloat("scrollBottomRight", 1.0f);
			myIsWheelEnabled = serializer.getBool("wheelEnabled", false);
			apply();
		}

		public override void setEnabled(bool isEnabled)
		{
			myIsEnabled = isEnabled;
		}

		public void apply()
		{ }
		
	}
}
