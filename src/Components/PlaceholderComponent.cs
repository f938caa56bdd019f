/*
 * Registry-indexed component with no data; its Reset leaves nothing to clear.
 */
using Core;

namespace Components
{
    public class PlaceholderComponent : ComponentKey
    {
        public static int index = Animation2.TypeRegistry.getInfo(typeof(PlaceholderComponent)).getIndex();

        public override void Reset()
        {
        }
    }
}
