/*
 * Registry-indexed component with no data of its own; Reset does nothing.
 */
using Core;

namespace Components
{
    public class NoOpComponent : ComponentKey
    {
        public static readonly int index = Animation2.TypeRegistry.getInfo(typeof(NoOpComponent)).getIndex();

        public override void Reset()
        {
        }
    }
}
