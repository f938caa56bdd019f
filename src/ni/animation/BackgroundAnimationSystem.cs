using System;
using Components;
using Core;

namespace ni.animation
{
    /// <summary>
    /// Ticks the level's mesh animators: entities with a MeshAnimatorComponent and a
    /// GameplayTimeComponent. An animator whose component has AutoUpdate off (a part that the
    /// editor shows as its own entity) is left to the composite that drives it.
    /// </summary>
    public class BackgroundAnimationSystem : AnimationTickSystem
    {
        public BackgroundAnimationSystem()
            : base(new Type[] { typeof(MeshAnimatorComponent), typeof(GameplayTimeComponent) }, new Type[0])
        {
        }

        protected override bool isTicked(Entity entity)
        {
            return entity.getComponent<MeshAnimatorComponent>(MeshAnimatorComponent.index).AutoUpdate;
        }
    }
}
