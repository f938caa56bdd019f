/*
 * Base class for setters that push a tween's float into a bound target and record their concrete
 * type, so that the loader can recreate them.
 */
using ni.serialization;
using UnityEngine;

namespace Events
{
	public abstract class TweenSetterBase : ISerializable
	{
		protected object myTarget;

		public abstract void SetValue(float value);

		public virtual void unSerialize(JsonSerializer serializer)
		{
		}

		public virtual void serialize(JsonSerializer serializer)
		{
			// Writes the full type name, such as "Lifecycle.PositionXSetter", which the loader
			// passes to Type.GetType.
			serializer.add("tweenSetterType", ((object)((object)this).GetType()).ToString());
		}

		public virtual TweenSetterBase BindTarget(object target)
		{
			myTarget = target;
			return this;
		}
	}
}
