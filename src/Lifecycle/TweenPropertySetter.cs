/*
 * Nine TweenSetterBase subclasses each write a tween value into one axis of a Transform's
 * position, local rotation or local scale, keeping the other two axes. Each has a parameterless
 * constructor for the loader's Activator call, after which BindTarget supplies the target, and a
 * target constructor that the editor uses. The target is stored as object and cast to Transform
 * when used.
 */
using App;
using Events;
using ni.tween;
using UnityEngine;

namespace Lifecycle
{
	public class PositionXSetter : TweenSetterBase
	{
		/// <summary>
		/// Used by Activator.CreateInstance in TweenSerializer, and the target arrives later
		/// through BindTarget.
		/// </summary>
		public PositionXSetter()
		{
			myTarget = null;
		}

		/// <summary>
		/// Accepts any object; a target that is not a Transform fails with InvalidCastException
		/// only when SetValue runs.
		/// </summary>
		public PositionXSetter(object target)
		{
			myTarget = target;
		}

		public override void SetValue(float value)
		{
			PositionUtils.SetPositionX((Transform)myTarget, value);
		}
	}

	public class PositionYSetter : TweenSetterBase
	{
		public PositionYSetter()
		{
			myTarget = null;
		}

		public PositionYSetter(Transform target)
		{
			myTarget = target;
		}

		public override void SetValue(float value)
		{
			PositionUtils.SetPositionY((Transform)myTarget, value);
		}
	}

	public class PositionZSetter : TweenSetterBase
	{
		public PositionZSetter()
		{
			myTarget = null;
		}

		public PositionZSetter(Transform target)
		{
			myTarget = target;
		}

		public override void SetValue(float value)
		{
			PositionUtils.SetPositionZ((Transform)myTarget, value);
		}
	}

	public class RotationXSetter : TweenSetterBase
	{
		public RotationXSetter()
		{
			myTarget = null;
		}

		public RotationXSetter(Transform target)
		{
			myTarget = target;
		}

		public override void SetValue(float value)
		{
			// The other two angles come from eulerAngles, which Unity returns in the 0–360 range
			// and may re-express: after X is written as 100, it reads back as X 80 with Y and Z
			// 180, and later writes build on those values.
			Vector3 localEulerAngles = ((Transform)myTarget).localRotation.eulerAngles;
			((Transform)myTarget).localRotation = Quaternion.Euler(value, localEulerAngles.y, localEulerAngles.z);
		}
	}

	public class RotationYSetter : TweenSetterBase
	{
		public RotationYSetter()
		{
			myTarget = null;
		}

		public RotationYSetter(Transform target)
		{
			myTarget = target;
		}

		public override void SetValue(float value)
		{
			// Uses the same read-modify-write as RotationXSetter but replaces only Y.
			Vector3 localEulerAngles = ((Transform)myTarget).localRotation.eulerAngles;
			((Transform)myTarget).localRotation = Quaternion.Euler(localEulerAngles.x, value, localEulerAngles.z);
		}
	}

	public class RotationZSetter : TweenSetterBase
	{
		public RotationZSetter()
		{
			myTarget = null;
		}

		public RotationZSetter(Transform target)
		{
			myTarget = target;
		}

		public override void SetValue(float value)
		{
			Vector3 localEulerAngles = ((Transform)myTarget).localRotation.eulerAngles;
			((Transform)myTarget).localRotation = Quaternion.Euler(localEulerAngles.x, localEulerAngles.y, value);
		}
	}

	public class ScaleXSetter : TweenSetterBase
	{
		public ScaleXSetter()
		{
			myTarget = null;
		}

		public ScaleXSetter(Transform target)
		{
			myTarget = target;
		}

		/// <summary>
		/// Keeps the current Y and Z scale, so (1, 2, 1) with a value of 3 becomes (3, 2, 1).
		/// </summary>
		public override void SetValue(float value)
		{
			((Transform)myTarget).localScale = new Vector3(value, ((Transform)myTarget).localScale.y, ((Transform)myTarget).localScale.z);
		}

		/// <summary>
		/// This static method shares its name with the inherited BindTarget, but it returns a
		/// TweenSetter for a new setter instead of binding this one, and it casts to Transform
		/// immediately.
		/// </summary>
		public static TweenSetter BindTarget(object target)
		{
			ScaleXSetter setter = new ScaleXSetter((Transform)target);
			return new TweenSetter(setter.SetValue);
		}
	}

	public class ScaleYSetter : TweenSetterBase
	{
		public ScaleYSetter()
		{
			myTarget = null;
		}

		public ScaleYSetter(Transform target)
		{
			myTarget = target;
		}

		public override void SetValue(float value)
		{
			((Transform)myTarget).localScale = new Vector3(((Transform)myTarget).localScale.x, value, ((Transform)myTarget).localScale.z);
		}

		/// <summary>
		/// Y-axis counterpart of ScaleXSetter.BindTarget; a target that is not a Transform throws
		/// here.
		/// </summary>
		public static TweenSetter BindTarget(object target)
		{
			ScaleYSetter setter = new ScaleYSetter((Transform)target);
			return new TweenSetter(setter.SetValue);
		}
	}

	public class ScaleZSetter : TweenSetterBase
	{
		public ScaleZSetter()
		{
			myTarget = null;
		}

		public ScaleZSetter(Transform target)
		{
			myTarget = target;
		}

		public override void SetValue(float value)
		{
			((Transform)myTarget).localScale = new Vector3(((Transform)myTarget).localScale.x, ((Transform)myTarget).localScale.y, value);
		}

		/// <summary>
		/// Z-axis counterpart of ScaleXSetter.BindTarget; a target that is not a Transform throws
		/// here.
		/// </summary>
		public static TweenSetter BindTarget(object target)
		{
			ScaleZSetter setter = new ScaleZSetter((Transform)target);
			return new TweenSetter(setter.SetValue);
		}
	}
}
