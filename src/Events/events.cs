/*
 * Event types routed through the event router; the types with no fields carry their meaning by
 * type alone.
 */
using ni.events;
using ni.utils.str;

namespace Events
{
    public class DifficultyChangedEvent : AbstractEvent
    {
        public Str newCurrentDifficulty;

        public DifficultyChangedEvent(Str difficulty)
        {
            newCurrentDifficulty = difficulty;
        }
    }

    /// <summary>
    /// GameContext.SetEditorMode fires it when editor mode changes.
    /// </summary>
    public class WindowStateEvent : AbstractEvent
    {
        public WindowStateEvent()
        {
        }
    }

    /// <summary>
    /// GameContext.SetDebugMode fires it when the value changes.
    /// </summary>
    public class DebugModeChangedEvent : AbstractEvent
    {
        public DebugModeChangedEvent()
        {
        }
    }

    public class SimpleEvent : AbstractEvent
    {
        public SimpleEvent()
        {
        }
    }
}
