/*
 * Gathers static math helpers: angle differences and sign conversion, circular index ranges,
 * evenly spaced arrays, culture-bound number parsing, rounding, tolerance comparisons and random
 * draws. rndInt, rndFloat and randomNormal share one FastRandom seeded when the type loads, while
 * randomBinomial uses UnityEngine.Random. The tolerance checks read the static epsilon and
 * depsilon fields. The static constructor fills them, and updateEpsilon or updateDEpsilon
 * overwrite them for every caller, including SegmentsMath and the vector classes.
 */
using System;
using ni.tween.ease;
using ni.utils.str;
using UnityEngine;

namespace ni.utils.math {
	public static class NIMathUtils {
		public const double TWO_PI = Math.PI * 2;
		public const float TWO_PI_F = (float) (Math.PI * 2);

		public const double HALF_PI = Math.PI / 2;
		public const float HALF_PI_F = (float) (Math.PI / 2);

		public static readonly float TAN_60 = Mathf.Tan(Mathf.Deg2Rad * 60);
		public static readonly float SQRT2 = Mathf.Sqrt(2f);

		/// <summary>
		/// Shared absolute tolerances, compared with a strict less-than by equal and zero and with
		/// greater-or-equal by notEqual and notZero.
		/// </summary>
		private static float epsilon;
		private static double depsilon;

		private static readonly FastRandom myRnd = new FastRandom();

		/// <summary>
		/// Each input is shifted by at most one turn, so it should lie in [-360, 360). With current
		/// 350 and desired 10, dif is -340, which wraps to +20, the short way round.
		/// </summary>
		public static float calculateAngleForRotationDeg(float current, float desired) {
			if (current < 0f) current += 360f;
			if (desired < 0f) desired += 360f;

			var dif = desired - current;

			if (dif > 180f)
				dif -= 360f;
			else if (dif < -180f)
				dif += 360f;

			return dif;
		}

		/// <summary>
		/// Same wrapping as the degree version, with one turn being TWO_PI_F and the half-turn
		/// limit Mathf.PI.
		/// </summary>
		public static float calculateAngleForRotationRad(float current, float desired) {
			if (current < 0f) current += TWO_PI_F;
			if (desired < 0f) desired += TWO_PI_F;

			var dif = desired - current;

			if (dif > Mathf.PI)
				dif -= TWO_PI_F;
			else if (dif < -Mathf.PI)
				dif += TWO_PI_F;

			return dif;
		}

		/// <summary>
		/// Converts [-Pi, Pi] angle to [0, 2Pi] angle.
		/// </summary>
		public static float convertSigned2PositiveAngle(float radians) {
			if (radians < 0f) radians += TWO_PI_F;

			return radians;
		}

		/// <summary>
		/// Converts [0, 2Pi] angle to [-Pi, Pi] angle.
		/// </summary>
		public static float convertPositive2SignedAngle(float radians) {
			if (radians > Mathf.PI) radians -= TWO_PI_F;

			return radians;
		}

		/// <summary>
		/// Доходим до конца и в начало
		/// start -> max -> min -> finish
		/// </summary>
		public static bool insideCircularSegment(int start, int finish, int point) {
			// When start is greater than finish the range wraps past the maximum. With start 10
			// and finish 2, point 11 and point 1 are inside and point 5 is not.
			if (start <= finish) return point >= start && point <= finish;

			return point >= start || point <= finish;
		}

		public static float[] linearSpaced(int count, float start, float stop) {
			if (count <= 0) throw new ArgumentOutOfRangeException("count");

			// A count of zero or less throws above, so this overload never builds an empty array
			// itself.
			return linearSpaced(new float[count], start, stop);
		}

		/// <summary>
		/// Fills and returns the same array that was passed in. A single element gets stop, and
		/// longer arrays use positions 0 to Length - 1 over a span of Length - 1.
		/// </summary>
		public static float[] linearSpaced(float[] array, float start, float stop) {
			if (array.Length == 0) return array;
			if (array.Length == 1) {
				array[0] = stop;
				return array;
			}

			for (var i = 0; i < array.Length; ++i)
				array[i] = EaseLinear.easeNone(i, array.Length - 1, start, stop - start);

			return array;
		}

		public static long ParseToLong(string value) {
			return long.Parse(value, StringUtils._cultureInfo);
		}

		public static double ParseToDouble(string value) {
			return double.Parse(value, StringUtils._cultureInfo);
		}

		public static float ParseToFloat(string value) {
			// Parses as double and then narrows to float.
			return (float) double.Parse(value, StringUtils._cultureInfo);
		}

		public static int ParseToInt(string value) {
			// Parses as double and then truncates, so "12.7" gives 12.
			return (int) double.Parse(value, StringUtils._cultureInfo);
		}

		/// <summary>
		/// Null or empty input skips parsing. Any exception from double.Parse is swallowed, and
		/// both cases report false with result 0.
		/// </summary>
		public static bool TryParse(string value, out double result) {
			if (!string.IsNullOrEmpty(value))
				try {
					result = double.Parse(value, StringUtils._cultureInfo);
					return true;
				} catch (Exception e) { }

			result = 0d;
			return false;
		}

		public static bool TryParse(string value, out float result) {
			if (!string.IsNullOrEmpty(value))
				try {
					result = float.Parse(value, StringUtils._cultureInfo);
					return true;
				} catch (Exception e) { }

			result = 0f;
			return false;
		}

		/// <summary>
		/// There is no empty check here, so null and empty strings reach long.Parse and end in the
		/// catch, giving false and 0.
		/// </summary>
		public static bool TryParse(string value, out long result) {
			try {
				result = long.Parse(value, StringUtils._cultureInfo);
				return true;
			} catch (Exception e) {
				result = 0L;
				return false;
			}
		}

		public static bool TryParse(string value, out int result) {
			if (!string.IsNullOrEmpty(value))
				try {
					result = int.Parse(value, StringUtils._cultureInfo);
					return true;
				} catch (Exception e) { }

			result = 0;
			return false;
		}

		public static bool TryParse(string value, out bool result) {
			if (!string.IsNullOrEmpty(value)) {
				// The comparison is on the lowercased text, so "TRUE" and "False" are accepted.
				// Surrounding spaces are not trimmed and make the parse fail.
				if (value.ToLower() == "true") {
					result = true;
					return true;
				}

				if (value.ToLower() == "false") {
					result = false;
					return true;
				}
			}

			result = false;
			return false;
		}

		/// <summary>
		/// Returns a positive value pseudo random number in int type range
		/// </summary>
		/// <returns>A positive value pseudo random number in int type range</returns>
		public static int rndInt() {
			return myRnd.getNextInt();
		}

		/// <summary>
		/// Returns a float type pseudo random number on interval [0, 1).
		/// </summary>
		/// <returns>A float type pseudo random number on interval [0, 1).</returns>
		public static float rndFloat() {
			return myRnd.getNextFloat();
		}

		public static float randomBinomial() {
			// The difference of two values in [0, 1] lies in [-1, 1] and clusters around 0.
			return UnityEngine.Random.value - UnityEngine.Random.value;
		}

		public static int randomNormal(int min, int max_notIncluded) {
			return myRnd.randomNormal(min, max_notIncluded);
		}

		public static float truncate2digits(float value) {
			// The int cast truncates toward zero: 1.239 becomes 1.23 and -1.239 becomes -1.23.
			return (int) (value * 100) / 100f; 
		}

		public static float roundXdigits(this float value, int digits) {
			// A small offset is added before scaling. For example, value 1.23456 with digits 2
			// uses scale 100, rounds about 123.456 to 123 and returns 1.23.
			value += 0.0000001f;
			float scale;
			switch (digits) {
				case 0:
					return Mathf.Round(value);
				case 1:
					scale = 10f;
					break;
				case 2:
					scale = 100f;
					break;
				case 3:
					scale = 1000f;
					break;
				case 4:
					scale = 10000f;
					break;
				case 5:
					scale = 100000f;
					break;
				case 6:
					scale = 1000000f;
					break;
				case 7:
					scale = 10000000f;
					break;
				case 8:
					scale = 100000000f;
					break;
				case 9:
					scale = 1000000000f;
					break;
				case 10:
					scale = 10000000000f;
					break;
				default:
					// For more than 10 digits the power of ten is built by repeated
					// multiplication. Negative digits leave scale at 1, which rounds to a whole
					// number.
					scale = 1.0f;
					for (var i = 0; i < digits; i++) {
						scale *= 10f;
					}

					break;
			}

			return Mathf.Round(value * scale) / scale;
		}

		#region Mathf

		/// <summary>
		/// The check is absolute rather than relative. With the default epsilon from centre 1, only
		/// differences below 2^-24 count as equal, whatever the size of a and b.
		/// </summary>
		public static bool equal(this float a, float b) {
			var x = a - b;
			if (x < 0) x = -x;
			return x < epsilon;
		}
		
		public static bool equal(float a, float b, float customEpsilon) {
			var x = a - b;
			if (x < 0) x = -x;
			return x < customEpsilon;
		}

		public static bool equal(double a, double b) {
			var x = a - b;
			if (x < 0d) x = -x;
			return x < depsilon;
		}

		public static bool notEqual(float a, float b) {
			var x = a - b;
			if (x < 0) x = -x;
			return x >= epsilon;
		}

		public static bool notEqual(double a, double b) {
			var x = a - b;
			if (x < 0.0d) x = -x;
			return x >= depsilon;
		}

		public static bool zero(this float a) {
			if (a < 0) a = -a;
			return a < epsilon;
		}

		public static bool zero(double a) {
			if (a < 0.0d) a = -a;
			return a < depsilon;
		}

		public static bool notZero(this float a) {
			if (a < 0) a = -a;
			return a >= epsilon;
		}

		public static bool notZero(double a) {
			if (a < 0d) a = -a;
			return a >= depsilon;
		}

		private static void estimateEpsilon(float centre) {
			epsilon = 1f;
			// Halves from 1 until adding epsilon no longer changes centre. For centre 1 this stops
			// at 2^-24, the first power of two that vanishes when added to 1.
			while (epsilon + centre > centre)
				epsilon *= 0.5f;
		}

		/// <summary>
		/// Overwrites the shared epsilon, which changes the result of every float comparison in
		/// this class and its callers.
		/// </summary>
		public static void updateEpsilon(float centre = 1f) {
			estimateEpsilon(centre);
		}

		private static void estimateDEpsilon(double centre) {
			depsilon = 1d;
			// For centre 1 this stops at 2^-53.
			while (depsilon + centre > centre)
				depsilon *= 0.5d;
		}

		public static void updateDEpsilon(double centre = 1d) {
			estimateDEpsilon(centre);
		}

		public static float Epsilon => epsilon;

		public static double DEpsilon => depsilon;

		static NIMathUtils() {
			// Both tolerances must be set before any comparison runs; until then the fields stay 0
			// and the zero checks could never succeed.
			updateEpsilon();
			updateDEpsilon();
		}

		#endregion

		public static int clampListIndex(int index, int listSize) {
			// The double modulo maps negative indices forward: -1 with size 5 gives (-1 + 5) % 5 =
			// 4. A listSize of 0 throws DivideByZeroException.
			index = ((index % listSize) + listSize) % listSize;
			return index;
		}

		public static UnityEngine.Vector2 rotateVector2(UnityEngine.Vector2 v, float angle) {
			// Angles in degrees that are whole turns, such as 720 or -360, leave v unchanged; any
			// other angle rotates v about the z axis.
			if (zero(angle % 360f))
				return v;

			return UnityEngine.Quaternion.Euler(0, 0, angle) * v;
		}
	}
}
