using Core;

namespace Components
{
    /// <summary>
    /// Holds no state; Reset has nothing to clear.
    /// </summary>
    public class PlaceholderComponent : ComponentKey
    {
        public static int index = Animation2.TypeRegistry.A(typeof(PlaceholderComponent)).A();

        public override void Reset()
        {
        }
    }
}
