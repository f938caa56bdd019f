/*
 * Defines the empty base type events derive from, a generic base carrying one readonly payload
 * fixed at construction, and three data-only events: a placed-building flag, an entity with its
 * new name, and an entity bind or unbind with an optional target signature.
 */
using ni.game.based;
using ni.utils.str;

namespace ni.events
{
    public abstract class AbstractEvent { }

    public abstract class AbstractEventWithData<T> : AbstractEvent
    {
        public readonly T Data;

        protected AbstractEventWithData(T data)
        {
            Data = data;
        }
    }

    public class BuildingPlacedEvent : AbstractEvent
    {
        public bool myIsDecorBuilding;
    }

    public class ChangeObjNameEvent : AbstractEvent
    {
        public readonly global::Core.Entity myEntity;
        public readonly Str myObjName;

        public ChangeObjNameEvent(global::Core.Entity entity, Str objName)
        {
            myEntity = entity;
            myObjName = objName;
        }
    }

    public class EntityBindEvent : AbstractEvent
    {
        public readonly global::Core.Entity myEntity;
        public readonly bool myIsBind;
        public readonly Str myTargetSignature;

        /// <summary>
        /// targetSignature stays null when the caller omits it.
        /// </summary>
        public EntityBindEvent(global::Core.Entity entity, bool isBind, Str targetSignature = null)
        {
	        myEntity = entity;
            myIsBind = isBind;
	        myTargetSignature = targetSignature;
        }
    }
}
