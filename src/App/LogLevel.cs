/*
 * Fixed channel names for GameContext's channel loggers. Each Str is created once and the same
 * instance is passed every time, so a channel maps to one LoggerSet in GameContext's dictionary.
 */
using ni.utils.str;

namespace App
{
    public static class LogLevel
    {
        /// <summary>
        /// Used by GameContext's static constructor to report a missing logger config.
        /// </summary>
        public static readonly Str core = Str.create("core");
        public static readonly Str debug = Str.create("debug");
        public static readonly Str window = Str.create("window");
        public static readonly Str error = Str.create("error");
        public static readonly Str player = Str.create("player");
        public static readonly Str event_ = Str.create("event");
        public static readonly Str manuscript = Str.create("manuscript");
        public static readonly Str tutorial = Str.create("tutorial");
        public static readonly Str gameLogic = Str.create("gameLogic");
        public static readonly Str audio = Str.create("audio");
        public static readonly Str db = Str.create("db");
        public static readonly Str net = Str.create("net");
        public static readonly Str LogicManager = Str.create("LogicManager");
    }
}
