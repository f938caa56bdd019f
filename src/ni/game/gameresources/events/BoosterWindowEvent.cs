/*
 * Three booster events: one carrying a booster name with started and used flags that default to
 * true, one with no data, and one carrying a name and group number. BoosterEvent.check compares
 * the name using Str equality.
 */
using ni.events;
using ni.utils.str;

namespace ni.game.gameresources.events
{
    public class BoosterEvent : AbstractEvent
    {
        public readonly Str boosterName = Str.Empty;
        public bool isStarted;
        public bool isBoosterUsed;

        public BoosterEvent(Str boosterName, bool isStarted = true, bool isBoosterUsed = true)
        {
            this.boosterName = boosterName;
            this.isStarted = isStarted;
            this.isBoosterUsed = isBoosterUsed;
        }

        public bool check(Str action) => boosterName == action;
    }

    public class BoosterAvailableEvent : AbstractEvent
    {
    }

    public class BoosterAddEvent : AbstractEvent
    {
        public Str boosterName = Str.Empty;
        public int group;

        public BoosterAddEvent(Str boosterName, int group)
        {
            this.boosterName = boosterName;
            this.group = group;
        }
    }
}
