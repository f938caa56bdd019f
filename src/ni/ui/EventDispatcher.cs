/*
 * Routes UI input events through a list of objects in two passes: a capture walk from the last
 * entry down to the first, then a bubble walk back up, with each object also passing the event to
 * the children it reports for pumping. Each event kind exists as one shared instance. The factory
 * methods write the payload into that instance and return it, so a payload is valid only until the
 * next factory call of the same kind. The public IEventType fields expose those same instances as
 * keys, for example when registering listeners. All object-specific reactions live in the
 * subclasses' capture and bubble overrides, which call the matching handler on the object.
 */
using App;
using Collections;
using ni.game;
using ni.game.based;
using ni.game.based.text;
using ni.utils.str;
using UnityEngine;

namespace ni.ui
{
	public static class EventDispatcher
	{
		private static readonly WheelEvent _sys_wheelEvent = new WheelEvent();
		private static readonly MousePressEvent _sys_mousePressEvent = new MousePressEvent();
		private static readonly LeftClickEvent _sys_leftClickEvent = new LeftClickEvent();
		private static readonly RightClickEvent _sys_rightClickEvent = new RightClickEvent();
		private static readonly HoverEnterEvent _sys_hoverEnterEvent = new HoverEnterEvent();
		private static readonly HoverLeaveEvent _sys_hoverLeaveEvent = new HoverLeaveEvent();
		private static readonly DDStartEvent _sys_DDStartEvent = new DDStartEvent();
		private static readonly DDDragEvent _sys_DDDragEvent = new DDDragEvent();
		private static readonly DDStopEvent _sys_DDStopEvent = new DDStopEvent();
		
		private static readonly ShortcutEvent _sys_shortcutEvent = new ShortcutEvent();

		public static readonly IEventType _wheelEvent = _sys_wheelEvent;
		public static readonly IEventType _mousePressEvent = _sys_mousePressEvent;
		public static readonly IEventType _leftClickEvent = _sys_leftClickEvent;
		public static readonly IEventType _rightClickEvent = _sys_rightClickEvent;
		public static readonly IEventType _hoverEnterEvent = _sys_hoverEnterEvent;
		public static readonly IEventType _hoverLeaveEvent = _sys_hoverLeaveEvent;
		public static readonly IEventType _DDStartEvent = _sys_DDStartEvent;
		public static readonly IEventType _DDDragEvent = _sys_DDDragEvent;
		public static readonly IEventType _DDStopEvent = _sys_DDStopEvent;
		
		public static readonly IEventType _shortcutEvent = _sys_shortcutEvent;

		public static EventBase wheelEvent(float wheel)
		{
			// This overwrites the shared instance, so any caller still holding an earlier wheel
			// event now sees this value too.
			_sys_wheelEvent.myWheelValue = wheel;

			return _sys_wheelEvent;
		}

		public static EventBase mousePressEvent(bool leftButton, bool pressed)
		{
			_sys_mousePressEvent.myIsLeftMouse = leftButton;
			_sys_mousePressEvent.myIsPressed = pressed;

			return _sys_mousePressEvent;
		}

		public static EventBase leftClickEvent()
		{
			return _sys_leftClickEvent;
		}

		public static EventBase rightClickEvent()
		{
			return _sys_rightClickEvent;
		}

		public static EventBase hoverEnterEvent()
		{
			return _sys_hoverEnterEvent;
		}

		public static EventBase hoverLeaveEvent()
		{
			return _sys_hoverLeaveEvent;
		}

		public static EventBase shortcutEvent(Str shortcut)
		{
			_sys_shortcutEvent.shortcut = shortcut;

			return _sys_shortcutEvent;
		}
		
		public static EventBase ddStartEvent()
		{
			return _sys_DDStartEvent;
		}

		public static EventBase ddDragEvent(Vector2 offset)
		{
			_sys_DDDragEvent.myOffsetValue = offset;

			return _sys_DDDragEvent;
		}
		
		public static EventBase ddStopEvent()
		{
			return _sys_DDStopEvent;
		}

		/// <summary>
		/// Base class for every event kind. Here capture and bubble do nothing, so a subclass that
		/// does not override them never reaches the object's own handlers.
		/// </summary>
		public class EventBase: IEvent, IEventType
		{
			protected BaseObject myTarget;
			/// <summary>
			/// When true, dispatch skips the window accessibility guard. HoverLeaveEvent sets it in
			/// its constructor.
			/// </summary>
			public bool myIsThrough;

			/// <summary>
			/// Reset to false at the start of every dispatch. It is tested before each object in
			/// both walks.
			/// </summary>
			private bool myStopPropagate;

			public void setTarget(BaseObject target)
			{
				myTarget = target;
			}

			public virtual void capture(BaseObject baseObject)
			{
			}

			public virtual void bubble(BaseObject baseObject)
			{
			}

			public void setStopPropagation(bool stopPropagation)
			{
				myStopPropagate = stopPropagation;
			}

			public bool isStopped()
			{
				return myStopPropagate;
			}

			public BaseObject getTarget()
			{
				return myTarget;
			}
		}

		private class WheelEvent : EventBase
		{
			public float myWheelValue;

			public override void capture(BaseObject baseObject)
			{
				baseObject.captureWheelEvent(myWheelValue, this);
			}

			public override void bubble(BaseObject baseObject)
			{
				baseObject._sys_bubbleWheelEvent(myWheelValue, this);
			}
		}
		
		public class ShortcutEvent : EventBase
		{
			public Str shortcut;

			public override void capture(BaseObject baseObject)
			{
				baseObject.captureShortcutEvent(this);
			}

			public override void bubble(BaseObject baseObject)
			{
				baseObject.bubbleShortcutEvent(this);
			}
		}

		private class MousePressEvent : EventBase
		{
			public bool myIsLeftMouse;
			public bool myIsPressed;

			public override void capture(BaseObject baseObject)
			{
				baseObject.captureMousePressEvent(myIsLeftMouse, myIsPressed, this);
			}

			public override void bubble(BaseObject baseObject)
			{
				baseObject.bubbleMousePressEvent(myIsLeftMouse, myIsPressed, this);
			}
		}

		private class LeftClickEvent : EventBase
		{
			public override void capture(BaseObject baseObject)
			{
				baseObject.captureLeftClickEvent(this);
			}

			public override void bubble(BaseObject baseObject)
			{
				baseObject._sys_bubbleLeftClickEvent(this);
			}
		}

		private class RightClickEvent: EventBase
		{
			public override void capture(BaseObject baseObject)
			{
				baseObject.captureRightClickEvent(this);
			}

			public override void bubble(BaseObject baseObject)
			{
				baseObject._sys_bubbleRightClickEvent(this);
			}
		}

		private class HoverEnterEvent: EventBase
		{
			public override void capture(BaseObject baseObject)
			{
				baseObject.captureHoverEnterEvent(this);
			}

			public override void bubble(BaseObject baseObject)
			{
				baseObject._sys_bubbleHoverEnterEvent(this);
			}
		}

		private class HoverLeaveEvent : EventBase
		{
			public HoverLeaveEvent()
			{
				// Hover-leave must reach objects even when their window is not accessible for
				// events, so it bypasses the guard in dispatch.
				myIsThrough = true;
			}

			public override void capture(BaseObject baseObject)
			{
				baseObject.captureHoverLeaveEvent(this);
			}

			public override void bubble(BaseObject baseObject)
			{
				baseObject._sys_bubbleHoverLeaveEvent(this);
			}
		}

		private class DDStartEvent: EventBase
		{
			public override void capture(BaseObject baseObject)
			{
				baseObject.captureDDStartEvent(this);
			}

			public override void bubble(BaseObject baseObject)
			{
				baseObject.bubbleDDStartEvent(this);
			}
		}

		private class DDDragEvent : EventBase
		{
			public Vector2 myOffsetValue;

			public override void capture(BaseObject baseObject)
			{
				baseObject.captureDDDragEvent(myOffsetValue, this);
			}

			public override void bubble(BaseObject baseObject)
			{
				// Bubble divides the stored offset by the parent's scale and keeps the result, so
				// the division compounds as the walk moves up. An offset of (10, 4) under a parent
				// scaled (2, 2) becomes (5, 2), and a next parent scaled (0.5, 0.5) turns it back
				// into (10, 4). Capture does not rescale.
				if (baseObject.Parent != null)
				{
					Vector2 scales = (Vector2)baseObject.Parent.TransformDataComponent.GetScale();

					myOffsetValue /= scales;
				}

				baseObject.bubbleDDDragEvent(myOffsetValue, this);
			}
		}

		private class DDStopEvent: EventBase
		{
			public override void capture(BaseObject baseObject)
			{
				baseObject.captureDDStopEvent(this);
			}

			public override void bubble(BaseObject baseObject)
			{
				baseObject.bubbleDDStopEvent(this);
			}
		}

		/// <summary>
		/// Delivers the event to the extra objects that baseObject returns for pumping, going from
		/// last to first and skipping any the window manager reports as not under the raycast. Only
		/// the type-specific capture or bubble handler runs for them, not _sys_captureEvent or
		/// _sys_bubbleEvent. The stop flag is not checked between children, so every eligible child
		/// gets the event even if one of them stops it.
		/// </summary>
		private static void dispatcherPump(BaseObject baseObject, EventBase eventObject, bool isCapture)
		{
			var children = baseObject.getObjectsForDispatchPump();

			// A null list means there is nothing to pump.
			if (children != null)
			{
				if (isCapture)
				{
					for (var i = children.Count - 1; i >= 0; --i)
					{
						var child = children[i];

						if (GameContext.windowManager.isObjectInRaycast(child))
						{
							eventObject.capture(child);
						}
					}
				}
				else
				{
					for (var i = children.Count - 1; i >= 0; --i)
					{
						var child = children[i];

						if (GameContext.windowManager.isObjectInRaycast(child))
						{
							eventObject.bubble(child);
						}
					}
				}
			}
		}

		/// <summary>
		/// Index 0 is recorded as the target, and the last index is where capture begins and whose
		/// window the guard checks. Returns whether any handler stopped propagation. An exception
		/// while handling one object is reported to the error manager, and the walk continues with
		/// the next object.
		/// </summary>
		public static bool dispatch(ItemList<BaseObject> objects, EventBase eventObject, bool checkGuard = true)
		{
			var count = objects.GetCount();
			var baseObjectId = count - 1;
			
			// The event instance is shared across dispatches, so a stop left over from an earlier
			// dispatch must be cleared first.
			eventObject.setStopPropagation(false);

			if (checkGuard)
			{
				// An empty list returns false straight after the reset.
				if (count == 0)
				{
					return eventObject.isStopped();
				}

				// Events that are not through are dropped when the last object's window is not
				// accessible, and false is returned.
				if (!eventObject.myIsThrough && !GameContext.windowManager.isWindowAccessibleForEvents(objects.get(baseObjectId)))
				{
					return eventObject.isStopped();
				}
			}

			eventObject.setTarget(objects.get(0));

			int i = 0;
			for (var ix = baseObjectId; ix >= 0 && !eventObject.isStopped(); ix--)
			{
				try
				{
					var baseObject = objects.get(ix);

					// A null at the starting index ends dispatch with no capture or bubble at all.
					if (baseObject == null)
					{
						if (ix == baseObjectId)
						{
							return eventObject.isStopped();
						}

						i = ix - 1;

						break;
					}

					// Per object, the order is: type handler, then the object's generic capture
					// hook, then pumped children. A stop raised by any of them takes effect only
					// when the loop condition is tested for the next object.
					eventObject.capture(baseObject);
					baseObject._sys_captureEvent(eventObject);
					dispatcherPump(baseObject, eventObject, true);
				}
				catch (System.Exception exception)
				{
					GameContext.errorManager.registerException(exception);
				}
			}

			// If capture ran with no null entry, i is still 0. Bubbling therefore starts at the
			// target and climbs to the last index.
			for (var ix = i; ix < count && !eventObject.isStopped(); ix++)
			{
				try
				{
					var baseObject = objects.get(ix);

					if (baseObject == null)
					{
						return eventObject.isStopped();
					}

					eventObject.bubble(baseObject);
					baseObject._sys_bubbleEvent(eventObject);
					dispatcherPump(baseObject, eventObject, false);
				}
				catch (System.Exception exception)
				{
					GameContext.errorManager.registerException(exception);
				}
			}
			
			return eventObject.isStopped();
		}
	}
}
