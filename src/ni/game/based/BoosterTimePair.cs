using ni.utils.str;

namespace ni.game.based
{
    /// <summary>
    /// A booster of the level and the level time at which it becomes available, read from the
    /// level's "booster.*" start variables.
    /// </summary>
    public struct BoosterTimePair
    {
        public Str boosterName;
        public float timeToEnable;
    }
}
