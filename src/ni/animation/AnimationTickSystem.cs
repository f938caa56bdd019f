using System;
using System.Collections.Generic;
using App;
using Components;
using Core;
using Spots;
using Entity = Core.Entity;

namespace ni.animation
{
    /// <summary>
    /// Base of the systems that tick objects on their own each frame: the entities that have an
    /// AnimationComponent and a NoOpComponent (MeshAnimator takes NoOp off parts, which their
    /// composite drives, and off one-framed animators, which have nothing to play), narrowed by
    /// the component types each system requires and excludes. A ticked object runs
    /// AnimationComponent.update with the frame's real and gameplay delta times.
    /// </summary>
    public abstract class AnimationTickSystem : EntitySystem
    {
        private readonly Type[] myRequired;
        private readonly Type[] myExcluded;
        private readonly List<Entity> myTicked = new List<Entity>();
        private EntityFamily myFamily;

        protected AnimationTickSystem(Type[] required, Type[] excluded)
        {
            myRequired = required;
            myExcluded = excluded;
        }

        public override void addedToEngine(EntityEngine engine)
        {
            base.addedToEngine(engine);
            Type[] types = new Type[myRequired.Length + 2];
            types[0] = typeof(AnimationComponent);
            types[1] = typeof(NoOpComponent);
            Array.Copy(myRequired, 0, types, 2, myRequired.Length);
            myFamily = myEngine.allOf(types).build();
        }

        /// <summary>
        /// The family is copied first, because an update may create or destroy entities; an
        /// entity destroyed by an earlier one in the same frame is skipped.
        /// </summary>
        public override void update(float deltaTime)
        {
            myTicked.Clear();
            for (int i = 0; i < myFamily.GetCount(); i++)
            {
                myTicked.Add(myFamily.GetItem(i));
            }
            float gameplayDeltaTime = TimeManager.GameplayDeltaTime;
            for (int i = 0; i < myTicked.Count; i++)
            {
                Entity entity = myTicked[i];
                if (!entity.isAlive() || isExcluded(entity) || !isTicked(entity))
                {
                    continue;
                }
                entity.getComponent<AnimationComponent>(AnimationComponent.index).update(deltaTime, gameplayDeltaTime);
            }
        }

        private bool isExcluded(Entity entity)
        {
            for (int i = 0; i < myExcluded.Length; i++)
            {
                if (entity.hasComponent(Animation2.TypeRegistry.getInfo(myExcluded[i]).getIndex()))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>Whether the system ticks this entity of its family; all of them by default.</summary>
        protected virtual bool isTicked(Entity entity)
        {
            return true;
        }
    }
}
