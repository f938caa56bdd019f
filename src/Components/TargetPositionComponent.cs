/*
 * Component holding one target point as a Vector3 under its registry index; Reset returns it to
 * zero.
 */
using Core;
using UnityEngine;

namespace Components
{
    public class TargetPositionComponent : ComponentKey
    {
        public static int index = Animation2.TypeRegistry.getInfo(typeof(TargetPositionComponent)).getIndex();

        public Vector3 myTarget;

        public override void Reset()
        {
            myTarget = Vector3.zero;
        }
    }
}
