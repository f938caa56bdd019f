// Stand-in for Unity's UnityEngine.Time (Unity can't be had here): clocks that the frame loop
// (EngineLoop) advances by one fixed frame each RunFrame, so runs are repeatable.
namespace UnityEngine
{
    public static class Time
    {
        public static float deltaTime { get; private set; }
        public static float time { get; private set; }
        public static float realtimeSinceStartup { get; private set; }
        public static float timeSinceLevelLoad { get; private set; }

        internal static void advance(float seconds)
        {
            deltaTime = seconds;
            time += seconds;
            realtimeSinceStartup += seconds;
            timeSinceLevelLoad += seconds;
        }
    }
}
