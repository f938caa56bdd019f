// Stand-in for Unity's UnityEngine.Random (Unity can't be had here): the members the game calls, real math.
using System;

namespace UnityEngine
{
    /// <summary>
    /// Unity's global random numbers: a xorshift128 generator, as Unity's, seeded from the clock at
    /// start.
    /// </summary>
    public static class Random
    {
        private static uint ourS0;
        private static uint ourS1;
        private static uint ourS2;
        private static uint ourS3;

        static Random()
        {
            seed(Environment.TickCount ^ (int)DateTime.UtcNow.Ticks);
        }

        // Unity's InitState: the same seed gives the same numbers.
        private static void seed(int seed)
        {
            ourS0 = (uint)seed;
            ourS1 = ourS0 * 1812433253u + 1u;
            ourS2 = ourS1 * 1812433253u + 1u;
            ourS3 = ourS2 * 1812433253u + 1u;
        }

        private static uint next()
        {
            uint t = ourS0 ^ (ourS0 << 11);
            ourS0 = ourS1;
            ourS1 = ourS2;
            ourS2 = ourS3;
            ourS3 = ourS3 ^ (ourS3 >> 19) ^ t ^ (t >> 8);
            return ourS3;
        }

        /// <summary>A random number in [0, 1], both ends included.</summary>
        public static float value
        {
            get { return (next() & 0x7FFFFFu) / 8388607f; }
        }
    }
}
