using ni.utils.str;

namespace ni.ai.b3
{
    /// <summary>
    /// The blackboard keys shared by the trees and the game code that feeds them: the path-finding
    /// request (start, finish, last result, lock) and the patrol route and idle animations.
    /// </summary>
    public static class AILibrary
    {
        public static readonly Str str_pathFindingStart = Str.create("pathFinding.start");
        public static readonly Str str_pathFindingFinish = Str.create("pathFinding.finish");
        public static readonly Str str_pathFindingLResult = Str.create("pathFinding.lastResult");
        public static readonly Str str_pathFindingLock = Str.create("pathFinding.lock");
        public static readonly Str str_patrolDots = Str.create("patrol.dots");
        public static readonly Str str_patrolDotsIndex = Str.create("patrol.dotsIndex");
        public static readonly Str str_patrolRunSequence = Str.create("patrol.runSequence");
        public static readonly Str str_arrayIdleSequences = Str.create("idle.sequences");
        public static readonly Str str_arrayIdleCameras = Str.create("idle.cameras");

        /// <summary>
        /// Called before the trees are built: the first use of the class creates its keys, so they
        /// exist before any tree or feature reads them.
        /// </summary>
        public static void init()
        {
        }
    }
}
