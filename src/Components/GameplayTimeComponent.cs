/*
 * Component holding a single gameplayTime flag under its registry index; Reset returns the flag to
 * false.
 */
using Core;

namespace Components
{
    public class GameplayTimeComponent : ComponentKey
    {
        public static readonly int index = Animation2.TypeRegistry.getInfo(typeof(GameplayTimeComponent)).getIndex();

        public bool gameplayTime;

        public override void Reset()
        {
            gameplayTime = false;
        }
    }
}
