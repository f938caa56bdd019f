/*
 * A scroll control that keeps a fraction from 0 to 1 and positions a named button in its parent
 * hierarchy to match it, by X when horizontal or vertically against an optional background. A
 * ControlBinder, created only when a button name is set, binds the button and the background
 * lazily. Before placement the fraction is inverted (p = 1 - fraction), except when a background
 * is used. Input reaches setPercentage in three ways: bubbleDDDragEvent for vertical drags, the
 * drag listener installed by initButton, and wheel events. The change delegate fires after each
 * call, except when a binder exists but no button is bound. The completed delegate fires on drag
 * release.
 */
namespace ni.ui.controls.scroll
{
	using ActionHandler = App.Processing.ActionHandler;
	using BaseObject = ni.game.based.BaseObject;
	using AlignmentHolder = ni.ui.alignment.AlignmentHolder;
	using EntityTransform = Components.EntityTransform;
	using JsonSerializer = ni.serialization.JsonSerializer;
	using Mathf    = UnityEngine.Mathf;
	using NotImplementedException = System.NotImplementedException;
	using NullReferenceException = System.NullReferenceException;
	using UnityEngine_Gizmos = UnityEngine.Gizmos;
	using Vector2  = UnityEngine.Vector2;
	using Vector3  = UnityEngine.Vector3;

///<summary>
///<para>Scroll control.</para>
///</summary>
/// <seealso cref="BaseObject"/>
/// <seealso cref="IScroll"/>
	public class ScrollMeshControl : BaseObject, IScroll
	{
		/// <summary>
		/// Must be called before onObjectCreated, which reads BUTTON_NAME once to decide whether to
		/// create the binder.
		/// </summary>
		public void setButtonName(string name)
		{
			BUTTON_NAME = name;
		}

		/// <summary>
		/// Marks the track ends in the editor with two red, half-transparent lines, each one unit
		/// long, crossing the track at the configured extents.
		/// </summary>
		private void OnDrawGizmosSelected()
		{
			Vector3 position = transform.position;
			float x = position.x;
			float y = position.y;
			
			UnityEngine_Gizmos.color = new UnityEngine.Color(1.0f, 0.0f, 0.0f, 0.5f);
			if (SCROLL_HORIZONTAL)
			{
				UnityEngine_Gizmos.DrawLine(new Vector3(x - TOP_OR_LEFT, y + 0.5f), new Vector3(x - TOP_OR_LEFT, y - 0.5f));
				UnityEngine_Gizmos.DrawLine(new Vector3(x + BOTTOM_OR_RIGHT, y + 0.5f), new Vector3(x + BOTTOM_OR_RIGHT, y - 0.5f));
			}
			else
			{
				UnityEngine_Gizmos.DrawLine(new Vector3(x - 0.5f, y + TOP_OR_LEFT), new Vector3(x + 0.5f, y + TOP_OR_LEFT));
				UnityEngine_Gizmos.DrawLine(new Vector3(x - 0.5f, y - BOTTOM_OR_RIGHT), new Vector3(x + 0.5f, y - BOTTOM_OR_RIGHT));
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

		//Fields
		private string BUTTON_NAME         = "ScrollButton";
		private string SCROLL_BACK_NAME    = "ScrollBack";
		private bool SCROLL_HORIZONTAL     = true;
		/// <summary>
		/// Track extents default to 0 here; in vertical background mode they also add to the travel
		/// distance computed in setPercentage and bubbleDDDragEvent.
		/// </summary>
		private float TOP_OR_LEFT          = 0.0f;
		private float BOTTOM_OR_RIGHT      = 0.0f;
		private bool myIsDragged           = false;
		private bool myIsWheelEnabled      = true;
		private bool myIsEnabled           = true;

		private ControlBinder myBinder     = null;

		/// <summary>
		/// Background found by SCROLL_BACK_NAME; its height sets the vertical travel in
		/// setPercentage, bubbleDDDragEvent and initButton.
		/// </summary>
		private BaseObject myScrollBack    = null;

		private ActionHandler myChangeScrollDelegate = null;
		private ActionHandler myChangeCompletedScrollDelegate = null;

		public override void onObjectCreated()
		{
			base.onObjectCreated();
			registerForUpdates();

			// With an empty button name no binder is created. setPercentage then only stores the
			// value, and initButton would dereference a null binder.
			if (!string.IsNullOrEmpty(BUTTON_NAME))
			{
				// The finder climbs at most two parents before searching. It also looks up the
				// background and routes the background's events here, and the setup delegate does
				// the same for the bound button.
				myBinder = new ControlBinder(this, delegate(BaseObject parent)
				{
					if (parent.Parent != null)
					{
						parent = parent.Parent;
					}
					if (parent.Parent != null)
					{
						parent = parent.Parent;
					}
					myScrollBack = parent.findChildByNameAndTypeDeep<BaseObject>(SCROLL_BACK_NAME);
					if (myScrollBack != null)
					{
						myScrollBack.setWindowEventsHandler(this);
						myScrollBack.setCalcVars(myScrollBack);
					}
					return parent.findChildByNameAndTypeDeep<ButtonControl>(BUTTON_NAME);
				}, delegate(BaseObject ctrl)
				{
					ctrl.setWindowEventsHandler(this);
				});
			}
		}

		//Methods
		public void showControlButton(bool isEnabled)
		{
			if (myBinder == null) return;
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
			// With no binder the fraction is only stored, and the change delegate below still
			// fires.
			if (myBinder != null)
			{
				myBinder.bindControls();
				ButtonControl buttonControl = myBinder.getControl() as ButtonControl;
				if (buttonControl == null)
				{
					// A binder with no button bound yet returns here and skips the change
					// delegate, although myPercent is already updated.
					return;
				}
				// The horizontal and the plain vertical layouts use the complement of the stored
				// value, so fraction 0 maps to the far end.
				float p = 1.0f - myPercent;
				if (SCROLL_HORIZONTAL)
				{
					float left = -TOP_OR_LEFT;
					float right = BOTTOM_OR_RIGHT;
					// Runs from -TOP_OR_LEFT at p = 0 to BOTTOM_OR_RIGHT at p = 1. Extents 1 and a
					// fraction of 0.25 give p = 0.75 and x = -1 + 2 * 0.75 = 0.5.
					float x = left + (right - left) * p;
					EntityTransform transformDataComponent = buttonControl.TransformDataComponent;
					transformDataComponent.SetX(x);
					transformDataComponent.ApplyChanges();
				}
				else if (myScrollBack != null)
				{
					AlignmentHolder backHolder = myScrollBack.getAlignmentHolder();
					AlignmentHolder buttonHolder = buttonControl.getAlignmentHolder();
					// Travel is the background height minus the button height plus both extents;
					// this path uses myPercent directly, not p. With heights 10 and 2 and zero
					// extents, p2 = 8. A fraction of 0.25 then aligns the button at a Y offset of
					// 0 - 8 * 0.25 = -2 from the background's left-top.
					float p2 = backHolder.getHeightCalcVar().getValue() - buttonHolder.getHeightCalcVar().getValue() + TOP_OR_LEFT + BOTTOM_OR_RIGHT;
					ni.ui.alignment.Anchor.AlignLeftTop(buttonHolder, backHolder, 0.0f, TOP_OR_LEFT - p2 * myPercent, ni.ui.alignment.Anchor.LEFT_TOP);
				}
				else
				{
					float top = TOP_OR_LEFT;
					float bottom = -BOTTOM_OR_RIGHT;
					// Extents 1 and a fraction of 0.25 give p = 0.75 and y = -1 + 2 * 0.75 = 0.5,
					// so fraction 0 is the top end.
					float y = bottom + (top - bottom) * p;
					Vector3 localPosition = buttonControl.transform.localPosition;
					buttonControl.transform.localPosition = new Vector3(localPosition.x, y, localPosition.z);
				}
			}
			if (myChangeScrollDelegate is not null)
			{
				myChangeScrollDelegate();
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

		public override void bubbleDDStartEvent(IEvent ddStartEvent)
		{
			if (myBinder != null && ddStartEvent.getTarget() == myBinder.getControl())
			{
				myIsDragged = true;
			}
		}

		public override void bubbleDDStopEvent(IEvent ddStopEvent)
		{
			if (myBinder != null && ddStopEvent.getTarget() == myBinder.getControl())
			{
				myIsDragged = false;
				if (myChangeCompletedScrollDelegate is not null)
				{
					myChangeCompletedScrollDelegate();
				}
			}
		}

		//Fields
		private float buttonStartPosition  = 0.0f;
		private float buttonFinishPosition = 0.0f;
		private float buttonDistance       = 0.0f;
		/// <summary>
		/// Supports only vertical scrolls and needs the background to be bound, because it reads
		/// the background's height. It throws if the button cannot be bound even after one retry.
		/// </summary>
		public void initButton()
		{
			ButtonControl button = myBinder.getControl() as ButtonControl;
			if (button == null)
			{
				myBinder.bindControls();
				button = myBinder.getControl() as ButtonControl;
				if (button == null)
				{
					throw new NullReferenceException();
				}
			}
			if (SCROLL_HORIZONTAL)
			{
				throw new NotImplementedException();
			}
			buttonStartPosition  = button.getControlY();
			// Finish lies below start by the background height minus the button height. With start
			// 0, a background 10 high and a button 2 high, finish is -8 and distance is 8.
			buttonFinishPosition = buttonStartPosition - myScrollBack.getWindowHeight() + button.getWindowHeight();
			buttonDistance       = buttonStartPosition - buttonFinishPosition;
			button.enableDD(true);
			button.setDDListeners(null, delegate(Vector3 delta, BaseObject baseObject) 
			{
				float py = button.getControlY();
				// Movement that would push the button further past either end is dropped before
				// any arithmetic.
				if ((py <= buttonFinishPosition) && (0 > delta.y)) return;
				if ((py >= buttonStartPosition ) && (0 < delta.y)) return;
				py += delta.y;
				py = Mathf.Clamp(py, buttonFinishPosition, buttonStartPosition);
				// The fraction is the distance travelled from the start, made positive: py = -2
				// with distance 8 gives 0.25. py is not written back; setPercentage places the
				// button.
				float p = (py - buttonStartPosition) / buttonDistance;
				if (p < 0) p = -p;
				setPercentage(p);
			}, null);
		}

		public override void bubbleDDDragEvent(Vector2 offsetValue, IEvent ddDragEvent)
		{
			if (!myIsEnabled || myBinder == null)
			{
				return;
			}
			ButtonControl buttonControl = myBinder.getControl() as ButtonControl;
			// Only vertical drags on the bound button are handled here, and only when a background
			// exists.
			if (ddDragEvent.getTarget() == buttonControl && !SCROLL_HORIZONTAL)
			{
				if (myScrollBack != null)
				{
					AlignmentHolder backHolder = myScrollBack.getAlignmentHolder();
					AlignmentHolder buttonHolder = buttonControl.getAlignmentHolder();
					float p = (backHolder.getHeightCalcVar().getValue() - buttonHolder.getHeightCalcVar().getValue()) + TOP_OR_LEFT + BOTTOM_OR_RIGHT;
					// The vertical offset is negated and divided by the same travel as in
					// setPercentage: an offset of -2 over a travel of 8 gives 0.25.
					setPercentage(-offsetValue.y / p);
				}
			}
		}

		public bool isDragged()
		{
			return myIsDragged;
		}

		public override void bubbleWheelEvent(float wheelValue, IEvent evt)
		{
		    // The wheel value is added as a raw fraction and setPercentage clamps it; myIsEnabled
		    // is not checked here.
		    if (myIsWheelEnabled && wheelValue != 0.0f)
			{
				setPercentage(getPercentage() + wheelValue);
			}
		}

		protected override void onUpdateEvent()
		{
			if (myBinder is not null)
			{
				myBinder.bindControls();
			}
			base.onUpdateEvent();
		}

		// Serialization methods ----------------------------------------------------------------------------------------------------------------------------------
		
		public override void serialize(JsonSerializer serializer)
		{
			base.serialize(serializer);
			serializeTransformData(serializer);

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

			// Missing keys fall back to the default names, zero extents and a disabled wheel.
			BUTTON_NAME = serializer.getString("scrollButton", "ScrollButton");
			SCROLL_BACK_NAME = serializer.getString("scrollBack", "ScrollBack");
			SCROLL_HORIZONTAL = serializer.getBool("scrollHorizontal", true);
			TOP_OR_LEFT = serializer.getFloat("scrollTopLeft", 0.0f);
			BOTTOM_OR_RIGHT = serializer.getFloat("scrollBottomRight", 0.0f);
			myIsWheelEnabled = serializer.getBool("wheelEnabled", false);
		}

		public override void setEnabled(bool isEnabled)
		{
			// Only bubbleDDDragEvent checks this flag.
			myIsEnabled = isEnabled;
		}

		public void apply()
		{ }
		
	}
}
