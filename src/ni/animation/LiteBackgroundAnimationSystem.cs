using System;
using Components;

namespace ni.animation
{
    /// <summary>
    /// Ticks the level's objects that have no mesh animator of their own (containers, text, spine
    /// and spline animators...): those with a GameplayTimeComponent, which EntityUtils gives the
    /// level's entities, and without a MeshAnimatorComponent.
    /// </summary>
    public class LiteBackgroundAnimationSystem : AnimationTickSystem
    {
        public LiteBackgroundAnimationSystem()
            : base(new Type[] { typeof(GameplayTimeComponent) }, new Type[] { typeof(MeshAnimatorComponent) })
        {
        }
    }
}
