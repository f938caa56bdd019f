/*
 * Component wrapping one SpineAnimator reference; serialize writes the animator's name and the
 * fixed type tag before the base data, and Reset drops the reference.
 */
using Core;
using ni.animation.mesh;
using ni.serialization;
using ni.utils.str;

namespace Components
{
    public class SpineAnimatorComponent : ComponentKey
    {
        public static readonly int index = Animation2.TypeRegistry.getInfo(typeof(SpineAnimatorComponent)).getIndex();

        public SpineAnimator spineAnimator;

        public static readonly Str str_spineAnimator = Str.create("spineAnimator");

        public override void Reset()
        {
            spineAnimator = null;
        }

        /// <summary>
        /// spineAnimator must be set before this call, since its name is read first.
        /// </summary>
        public override void serialize(JsonSerializer serializer)
        {
            serializer.add("name", spineAnimator.getName());
            serializer.add("type", str_spineAnimator);
            base.serialize(serializer);
        }
    }
}
