using System.Collections.Generic;
using Core;
using Spots;

namespace ni.ai.b3
{
    /// <summary>
    /// Runs the entities' behaviour trees: each frame, one think step of every entity that has a
    /// ThoughtComponent. A thought stands still while it or the game is paused (Thought.think).
    /// </summary>
    public class ThoughtSystem : EntitySystem
    {
        private readonly List<Entity> myThinkers = new List<Entity>();
        private EntityFamily myFamily;

        public override void addedToEngine(EntityEngine engine)
        {
            base.addedToEngine(engine);
            myFamily = myEngine.allOf(typeof(ThoughtComponent)).build();
        }

        /// <summary>
        /// The family is copied first, because a think step may create or remove entities.
        /// </summary>
        public override void update(float deltaTime)
        {
            myThinkers.Clear();
            for (int i = 0; i < myFamily.GetCount(); i++)
            {
                myThinkers.Add(myFamily.GetItem(i));
            }
            for (int i = 0; i < myThinkers.Count; i++)
            {
                Entity entity = myThinkers[i];
                ThoughtComponent thoughts = entity.getComponent<ThoughtComponent>(ThoughtComponent.index);
                if (entity.isAlive() && thoughts != null)
                {
                    thoughts.Think();
                }
            }
        }
    }
}
