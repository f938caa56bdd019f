// Stand-in for Unity's UnityEngine.Profiling.Profiler (Unity can't be had here): there is no graphics driver, so it holds no memory.
namespace UnityEngine.Profiling
{
    public static class Profiler
    {
        public static long GetAllocatedMemoryForGraphicsDriver()
        {
            return 0;
        }
    }
}
