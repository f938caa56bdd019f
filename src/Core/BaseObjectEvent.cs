/*
 * An event that carries one BaseObject, stored in a field named meshAnimator.
 */
using ni.events;
using ni.game.based;

namespace Core
{
    public class BaseObjectEvent : AbstractEvent
    {
        public BaseObject meshAnimator;

        public BaseObjectEvent(BaseObject meshAnimator)
        {
            this.meshAnimator = meshAnimator;
        }
    }
}
