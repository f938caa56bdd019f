/*
 * Produces pseudo random numbers from a four-word xorshift state in which only x depends on the
 * seed. Float and ranged draws both go through getNextInt, so every call advances the same state.
 */
using System;

namespace ni.utils.math {
	/// <summary>
	/// Generator using XorShift procedure.
	/// </summary>
	public class FastRandom {
		private const float REAL_UNIT_INT = 1.0f / (int.MaxValue + 1.0f);

		private uint x;
		private uint y;
		private uint z;
		private uint w;

		public FastRandom() {
			setSeed(Environment.TickCount);
		}

		public int getNextInt() {
			var t = x ^ (x << 11);
			x = y;
			y = z;
			z = w;
			w = w ^ (w >> 19) ^ (t ^ (t >> 8));

			return (int) (int.MaxValue & w);
		}

		public float getNextFloat() {
			// Clearing the low seven bits leaves an int that converts to float exactly, so
			// multiplying by 2^-31 keeps the result below 1.
			return REAL_UNIT_INT * (getNextInt() & ~127);
		}

		public int randomNormal(int min, int max_notIncluded) {
			var delta = max_notIncluded - min;
			if (delta == 0) return min;

			// With min 3 and max 7, delta is 4 and the remainder of the non-negative int is 0..3,
			// giving 3..6.
			return min + getNextInt() % delta;
		}

		public void setSeed(int seed) {
			x = (uint) (seed * 1431655781 + seed * 1183186591 + seed * 622729787 + seed * 338294347);
			y = 842502087;
			z = 3579807591;
			w = 273326509;
		}
	}
}
