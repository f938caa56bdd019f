/*
 * Describes one condition notification: the trigger's action, the sub-condition passed to the
 * listener callback and the full condition, all fixed at construction.
 */
using ni.events;
using ni.utils.calc;
using ni.utils.str;

namespace ni.game.logic
{
    public class TriggerEvent : AbstractEvent
    {
        public readonly Str TRIGGER_ACTION;

        public readonly ICalcCondition TRIGGER_SUB_CONDITION;

        public readonly ICalcCondition TRIGGER_CONDITION;

        public TriggerEvent(Str triggerAction, ICalcCondition subCondition, ICalcCondition condition)
        {
            TRIGGER_ACTION = triggerAction;
            TRIGGER_SUB_CONDITION = subCondition;
            TRIGGER_CONDITION = condition;
        }
    }
}
