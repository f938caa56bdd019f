using System;
using Components;
using Core;

namespace ni.animation
{
    /// <summary>
    /// Ticks the mesh animators outside the level (windows, UI, editors): entities with a
    /// MeshAnimatorComponent and no GameplayTimeComponent. An animator whose component has
    /// AutoUpdate off is left to the composite that drives it.
    /// </summary>
    public class AnimationSystem : AnimationTickSystem
    {
        public AnimationSystem()
            : base(new Type[] { typeof(MeshAnimatorComponent) }, new Type[] { typeof(GameplayTimeComponent) })
        {
        }

        protected override bool isTicked(Entity entity)
        {
            return entity.getComponent<MeshAnimatorComponent>(MeshAnimatorComponent.index).AutoUpdate;
        }
    }
}
