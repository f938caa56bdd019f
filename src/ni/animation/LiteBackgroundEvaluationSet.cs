using System.Collections.Generic;
using Components;
using Core;

namespace ni.animation
{
    /// <summary>
    /// Applies pending transform changes: every entity whose EntityTransform has marked it with
    /// ComponentMarker gets ApplyChanges, which pushes the changed position, angle and scale onto
    /// its object and takes the marker off once nothing is left to apply. It runs first in the
    /// frame, so the changes made since the last frame are in place before the objects animate.
    /// </summary>
    public class LiteBackgroundEvaluationSet : EntitySystem
    {
        private readonly List<Entity> myMarked = new List<Entity>();
        private EntityFamily myFamily;

        public override void addedToEngine(EntityEngine engine)
        {
            base.addedToEngine(engine);
            myFamily = myEngine.allOf(typeof(EntityTransform), typeof(ComponentMarker)).build();
        }

        /// <summary>
        /// The family is copied first, because ApplyChanges takes markers off; a transform with no
        /// object to apply to (an entity made without one) is left marked.
        /// </summary>
        public override void update(float deltaTime)
        {
            myMarked.Clear();
            for (int i = 0; i < myFamily.GetCount(); i++)
            {
                myMarked.Add(myFamily.GetItem(i));
            }
            for (int i = 0; i < myMarked.Count; i++)
            {
                Entity entity = myMarked[i];
                EntityTransform transform = entity.getComponent<EntityTransform>(EntityTransform.index);
                if (entity.isAlive() && EntityTransform.HasBaseObject(transform))
                {
                    transform.ApplyChanges();
                }
            }
        }
    }
}
