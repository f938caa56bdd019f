/*
 * Event carrying the label and entity that AddLabelAction has just added to the blackboard.
 */
using ni.events;
using Core;
using ni.utils.str;

namespace ni.game.logic.actions {

    public class AddLabelActionEvent : AbstractEvent {
        public readonly Entity entity;
        public readonly Str label;

        public AddLabelActionEvent(Str label, Entity entity) {
            this.label = label;
            this.entity = entity;
        }
    }
}
