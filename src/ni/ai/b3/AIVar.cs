/*
 * Gives tree nodes one way to read and write a value for whichever entity runs them. A constant
 * keeps the object it was given and returns it unchanged. Any other AIVar asks its
 * VariableProvider for a target entity on every call, and myDataType then chooses what to read
 * from that target's components or blackboard. getValue and setValue switch on the same DataType,
 * but only some types can be written; the rest throw NotSupportedException. myParameter is read as
 * a Str key by some types and as a Vector3 offset by others, so its type must match the data type
 * chosen.
 */
using System;
using Components;
using Events;
using ni.animation.mesh;
using ni.game.spots;
using ni.utils;
using ni.utils.math;
using ni.utils.str;
using Spots;
using UnityEngine;

namespace ni.ai.b3
{
    /// <summary>
    /// A value a tree node reads or writes, resolved anew for the entity each time: a constant
    /// (asValue, or a plain int, float, bool or string where an AIVar is expected), or a value of
    /// the entity a VariableProvider finds (its blackboard value under a key, its position ...).
    /// </summary>
    public class AIVar
    {
        /// <summary>
        /// These presets use DataType.Provider, so getValue returns the provider's entity itself.
        /// They differ only in the ProviderType that picks that entity, and every caller shares
        /// them.
        /// </summary>
        public static readonly AIVar THIS = new AIVar(new VariableProvider(), DataType.Provider);
        public static readonly AIVar Creator = new AIVar(new VariableProvider(ProviderType.Creator), DataType.Provider);
        public static readonly AIVar NewEntity = new AIVar(new VariableProvider(ProviderType.NewEntity), DataType.Provider);
        public static readonly AIVar CurrentBase = new AIVar(new VariableProvider(ProviderType.CurrentBase), DataType.Provider);
        public static readonly AIVar WorkOrderTarget = new AIVar(new VariableProvider(ProviderType.WorkOrderTarget), DataType.Provider);

        /// <summary>
        /// Dot names looked up on a target by the Porch, NearPorch and CurrentBaseParkingPoint
        /// cases, built once rather than on every read.
        /// </summary>
        private static readonly Str str_porch = Str.create("porch");
        private static readonly Str str_parkingPoint = Str.create("parking.point");

        /// <summary>
        /// How far from the porch a NearPorch point lies.
        /// </summary>
        private const float NEAR_PORCH_DISTANCE = 1f;

        /// <summary>
        /// myProvider, myDataType, myParameter and myAngle serve provider-based values, while
        /// myIsConstant and myValue serve constants. Each constructor sets only its own group, so
        /// the other group stays at its default: a constant has a null provider.
        /// </summary>
        private readonly VariableProvider myProvider;
        private readonly DataType myDataType;
        private readonly object myParameter;
        private readonly float myAngle;
        private readonly bool myIsConstant;
        private readonly object myValue;

        /// <summary>
        /// parameter is the blackboard key or dot or slot name (Str), or the offset (Vector3) added
        /// to a position; angle (degrees) is the direction of a NearPorch point.
        /// </summary>
        public AIVar(VariableProvider provider, DataType dataType, object parameter = null, float angle = 0)
        {
            myProvider = provider;
            myDataType = dataType;
            myParameter = parameter;
            myAngle = angle;
        }

        /// <summary>
        /// Reached only through asValue and the implicit conversions, which all pass their argument
        /// straight here.
        /// </summary>
        private AIVar(object value)
        {
            myIsConstant = true;
            // Texts are kept as Str, which is what the nodes cast names and roles to.
            string text = value as string;
            myValue = text != null ? Str.create(text) : value;
        }

        public static AIVar asValue(object value)
        {
            return new AIVar(value);
        }

        public static AIVar fromBB(Str key)
        {
            // The key is stored as the parameter and read back by getKey on every blackboard read
            // or write.
            return new AIVar(new VariableProvider(), DataType.BlackBoard, key);
        }

        public static AIVar fromBB(string key)
        {
            return fromBB(Str.create(key));
        }

        /// <summary>
        /// As above, but the blackboard belongs to the entity that providerType selects rather than
        /// to the default provider's entity.
        /// </summary>
        public static AIVar fromBB(ProviderType providerType, Str key)
        {
            return new AIVar(new VariableProvider(providerType), DataType.BlackBoard, key);
        }

        public static AIVar fromBB(ProviderType providerType, string key)
        {
            return fromBB(providerType, Str.create(key));
        }

        /// <summary>
        /// Lets a node field typed AIVar take a literal such as 3, true or "idle", which becomes a
        /// constant; the constant constructor turns a string into a Str.
        /// </summary>
        public static implicit operator AIVar(int value)
        {
            return asValue(value);
        }

        public static implicit operator AIVar(bool value)
        {
            return asValue(value);
        }

        public static implicit operator AIVar(string value)
        {
            return asValue(value);
        }

        /// <summary>
        /// A Str is not a string, so the constructor keeps it as given.
        /// </summary>
        public static implicit operator AIVar(Str value)
        {
            return asValue(value);
        }

        public object getParameter()
        {
            return myParameter;
        }

        /// <summary>
        /// The value as an entity (an entity-valued variable such as THIS or a blackboard entry
        /// holding an entity), or null.
        /// </summary>
        public Core.Entity getEntity(Core.Entity entity)
        {
            // The as cast yields null rather than throwing when the value is a number, a position
            // or any other non-entity.
            return getValue(entity) as Core.Entity;
        }

        public virtual object getValue(Core.Entity entity)
        {
            // A constant returns the same stored object on every call, whatever entity is passed.
            if (myIsConstant)
            {
                return myValue;
            }

            // The target is looked up afresh on each call, so a provider that later picks a
            // different entity is followed without rebuilding the AIVar.
            Core.Entity target = myProvider.getEntity(entity);
            switch (myDataType)
            {
                case DataType.Provider:
                    return target;
                case DataType.BlackBoard:
                    // getKey casts the parameter to Str, so a BlackBoard AIVar built with a
                    // Vector3 parameter throws InvalidCastException here.
                    return getBlackboard(target).GetObject(getKey());
                case DataType.Pivot:
                    // getOffset is zero unless the parameter is a Vector3. A target at (2, 3, 0)
                    // with parameter (0, 1, 0) gives (2, 4, 0); with a Str or null parameter it
                    // gives (2, 3, 0).
                    return EntityUtils.getPosition(target) + getOffset();
                case DataType.LocalPosition:
                    return getTransform(target).GetPosition();
                case DataType.Altitude:
                    return getTransform(target).GetAltitude();
                case DataType.Layer:
                    return getTransform(target).GetLayer();
                case DataType.SequenceName:
                    MeshAnimator animator = getMeshAnimator(target);
                    return animator.getSequenceName(animator.getCurrentSequenceIndex());
                case DataType.CameraIndex:
                    return getMeshAnimator(target).getCameraIndex();
                case DataType.OrientationAsCamera:
                    // The orientation as an index among the animator's camera count, the same
                    // count setValue passes when writing this type.
                    return target.GetComponent<OrientationComponent>(OrientationComponent.index).GetOrientationIndex(getMeshAnimator(target).getCamerasCount());
                case DataType.OrientationAngle:
                    // Finds the dot whose data matches the key and treats its angle as degrees,
                    // returning it in radians: 90 becomes about 1.5708.
                    Dot dot = target.GetComponent<DotsComponent>(DotsComponent.index).FindDotByData(getKey());
                    return dot.myAngle * Mathf.Deg2Rad;
                case DataType.MeshAnimatorName:
                    return EntityUtils.getMeshAnimatorName(target);
                case DataType.CharacterSpeed:
                    return target.GetComponent<SpeedComponent>(SpeedComponent.index).GetSpeed();
                case DataType.SlotPoint:
                    // The world position of the named slot's Unity transform, not a position
                    // relative to the entity.
                    return getMeshAnimator(target).getSlotByName(getKey()).transform.position;
                case DataType.LastCheckPoint:
                    PathFollowerComponent pathFollower = target.GetComponent<PathFollowerComponent>(PathFollowerComponent.index);
                    // The last checkpoint of the path follower, at index count - 1, plus the
                    // offset.
                    SpotNode lastCheckPoint = pathFollower.GetCheckpoints().GetItem(pathFollower.GetCheckpointCount() - 1);
                    return lastCheckPoint.getPositionAsVector3() + getOffset();
                case DataType.CurrentBaseParkingPoint:
                    // Reads the parking dot of the target's current base rather than a dot of the
                    // target itself.
                    Core.Entity currentBase = target.GetComponent<UnitWorkComponent>(UnitWorkComponent.index).CurrentBase;
                    return DotsComponent.GetDotPosition(currentBase, str_parkingPoint) + getOffset();
                case DataType.Porch:
                    // Unlike NearPorch and the other position types, no offset is added here, so a
                    // Vector3 parameter has no effect.
                    return DotsComponent.GetDotPosition(target, str_porch);
                case DataType.NearPorch:
                    // The direction lies in the x-y plane at myAngle degrees from the x axis. With
                    // the porch at (5, 5, 0) and angle 90, the direction is about (0, 1, 0) and
                    // the point is (5, 6, 0) before the offset.
                    float angle = myAngle * Mathf.Deg2Rad;
                    Vector3 direction = new Vector3(Mathf.Cos(angle), Mathf.Sin(angle), 0);
                    return DotsComponent.GetDotPosition(target, str_porch) + direction * NEAR_PORCH_DISTANCE + getOffset();
                case DataType.VariantArray_GetCount:
                    // The element count of the blackboard value under the key.
                    return getBlackboard(target).GetValue(getKey()).Count();
                case DataType.VariantArray_GetRandomIndex:
                    return NIMathUtils.randomNormal(0, getBlackboard(target).GetValue(getKey()).Count());
                default:
                    throw new NotSupportedException("AIVar cannot read " + myDataType);
            }
        }

        /// <summary>
        /// Writes to the same target getValue would read. Provider, MeshAnimatorName,
        /// OrientationAngle, SlotPoint, the checkpoint, parking and porch types and the
        /// VariantArray types cannot be written and reach the default case.
        /// </summary>
        public virtual void setValue(Core.Entity entity, object value)
        {
            Core.Entity target = myProvider.getEntity(entity);
            switch (myDataType)
            {
                case DataType.BlackBoard:
                    BlackboardComponent blackboard = getBlackboard(target);
                    // An entity is kept as a reference that survives saving, as SetEntity does.
                    Core.Entity entityValue = value as Core.Entity;
                    if (entityValue != null)
                    {
                        blackboard.SetEntity(getKey(), entityValue);
                    }
                    else
                    {
                        blackboard.SetValue(getKey(), value);
                    }
                    break;
                case DataType.Pivot:
                // Both types write through EntityUtils.setPosition, and the value must be a boxed
                // Vector3 or the cast throws. No offset is removed, so if EntityUtils stores the
                // position given, writing (1, 1, 0) to a Pivot with offset (0, 1, 0) reads back as
                // (1, 2, 0).
                case DataType.LocalPosition:
                    EntityUtils.setPosition(target, (Vector3)value, true);
                    break;
                case DataType.Altitude:
                    getTransform(target).SetAltitude(TypeConvert.asFloat(value));
                    break;
                case DataType.Layer:
                    getTransform(target).SetLayer(TypeConvert.asInt(value));
                    break;
                case DataType.SequenceName:
                    // Accepts a Str or a plain string; any other value makes the string cast throw
                    // InvalidCastException.
                    Str sequenceName = value as Str;
                    if (sequenceName == null)
                    {
                        sequenceName = Str.create((string)value);
                    }
                    getMeshAnimator(target).setSequence(sequenceName, SequenceSwitchType.Normal);
                    break;
                case DataType.CameraIndex:
                    getMeshAnimator(target).setCameraIndex(TypeConvert.asInt(value));
                    break;
                case DataType.OrientationAsCamera:
                    // Uses the animator's camera count as the read does, so a value read here can
                    // be written back.
                    target.GetComponent<OrientationComponent>(OrientationComponent.index).SetOrientationByIndex(TypeConvert.asInt(value), getMeshAnimator(target).getCamerasCount());
                    break;
                case DataType.CharacterSpeed:
                    target.GetComponent<SpeedComponent>(SpeedComponent.index).SetExactSpeed(TypeConvert.asFloat(value));
                    break;
                default:
                    throw new NotSupportedException("AIVar cannot write " + myDataType);
            }
        }

        private Str getKey()
        {
            // A null parameter stays null; a Vector3 parameter makes the cast throw.
            return (Str)myParameter;
        }

        private Vector3 getOffset()
        {
            // A Str or null parameter gives a zero offset, so a key-based AIVar never has an
            // offset.
            return myParameter is Vector3 ? (Vector3)myParameter : Vector3.zero;
        }

        private static BlackboardComponent getBlackboard(Core.Entity entity)
        {
            return entity.GetComponent<BlackboardComponent>(BlackboardComponent.index);
        }

        private static EntityTransform getTransform(Core.Entity entity)
        {
            return entity.GetComponent<EntityTransform>(EntityTransform.index);
        }

        private static MeshAnimator getMeshAnimator(Core.Entity entity)
        {
            return entity.GetComponent<MeshAnimatorComponent>(MeshAnimatorComponent.index).GetMeshAnimator();
        }
    }
}
