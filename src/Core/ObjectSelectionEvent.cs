/*
 * An event that carries an object type name and an objects-mode flag. The constructor sets both,
 * and they stay writable.
 */
using ni.animation.mesh;
using ni.events;
using ni.game.based;
using Animation2;
using ni.utils.str;

namespace Core
{
    public class ObjectSelectionEvent : AbstractEvent
    {
        public Str objectType;
        public bool isObjectsMode;

        public ObjectSelectionEvent(Str objectType, bool isObjectsMode)
        {
            this.objectType = objectType;
            this.isObjectsMode = isObjectsMode;
        }
    }
}
