using System;
using Components;

namespace ni.animation
{
    /// <summary>
    /// Ticks the objects outside the level that have no mesh animator of their own (containers,
    /// text, controls that update each frame): entities with neither a GameplayTimeComponent nor a
    /// MeshAnimatorComponent.
    /// </summary>
    public class ForegroundAnimationSystem : AnimationTickSystem
    {
        public ForegroundAnimationSystem()
            : base(new Type[0], new Type[] { typeof(GameplayTimeComponent), typeof(MeshAnimatorComponent) })
        {
        }
    }
}
