/*
 * Component wrapping one SplineAnimator reference; serialize writes the animator's name and the
 * fixed type tag before the base data, and Reset drops the reference.
 */
using Core;
using ni.animation.mesh;
using ni.serialization;
using ni.utils.str;

namespace Components
{
    public class SplineAnimatorComponent : ComponentKey
    {
        public static readonly int index = Animation2.TypeRegistry.getInfo(typeof(SplineAnimatorComponent)).getIndex();

        public static readonly Str str_splineAnimator = Str.create("splineAnimator");

        public SplineAnimator splineAnimator;

        public override void Reset()
        {
            splineAnimator = null;
        }

        /// <summary>
        /// splineAnimator must be set before this call, since its name is read first.
        /// </summary>
        public override void serialize(JsonSerializer serializer)
        {
            serializer.add("name", splineAnimator.getName());
            serializer.add("type", str_splineAnimator);
            base.serialize(serializer);
        }
    }
}
