/*
 * An event that carries an entity and a mesh animator. The constructor sets both public fields.
 */
using ni.animation.mesh;
using ni.events;
using Animation2;
using ni.game.based;

namespace Core
{
    public class EntityEvent : AbstractEvent
    {
        public Entity entity;
        public MeshAnimator meshAnimator;

        public EntityEvent(Entity entity, MeshAnimator meshAnimator)
        {
            this.entity = entity;
            this.meshAnimator = meshAnimator;
        }
    }
}
