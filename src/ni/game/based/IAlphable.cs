using Lifecycle;

namespace ni.game.based
{
    /// <summary>
    /// An object whose alpha can be tweened (see TweenEffects.alphaEffect); the tween stops
    /// setting it once the object is no longer alive.
    /// </summary>
    public interface IAlphable : IAliveObject
    {
        void setAlpha(float value);
    }
}
