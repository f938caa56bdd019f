/*
 * Draws from several probability distributions, all built on a pair of 16-bit multiply-with-carry
 * generators in m_w and m_z. uniform turns each raw uint into a float range. normal uses two
 * uniforms and caches the second value of each pair. gamma, beta, chi_square, student_t and
 * inverse_gamma build on normal, uniform and each other, so every call advances the same state and
 * the draw order decides the sequence. Invalid parameters throw GameDataException.
 */
using Animation2;
using UnityEngine;

namespace ni.utils.math {
	public class NIRandom {
		private const float F_32_BIT = 4294967296;

		uint m_w;
		uint m_z;

		public NIRandom(bool twoSeeds = true, uint seed0 = 521288629, uint seed1 = 362436069) {
			if (twoSeeds) {
				m_w = seed0;
				m_z = seed1;
			} else {
				// Single-seed path: m_w takes the upper 16 bits of the uint product and m_z takes
				// the whole product.
				var mj = seed0 * 1000000u;

				m_w = mj >> 16;
				m_z = (uint) (mj % 4294967296L);
			}
		}

		public float triangular(float lower, float mode, float upper) {
			if (lower >= upper)
				throw new GameDataException("Upper bound must be greater than lower bound.");

			if (mode > upper || mode < lower)
				throw new GameDataException("Mode must lie between the upper and lower limits.");

			var diff = (upper - lower);
			var u = uniform(0, 1);

			if (u < ((mode - lower) / diff)) {
				return lower + Mathf.Sqrt(u * diff * (mode - lower));
			}

			return upper - Mathf.Sqrt((1 - u) * diff * (upper - mode));
		}

		public float uniform(float lower = 0, float upper = 1) {
			if (lower >= upper)
				throw new GameDataException("Upper bound must be greater than lower bound.");

			// Adding 1 before scaling shifts the raw range up by one, so a raw 0 maps just above
			// lower. This keeps the logarithms in normal and weibull away from log(0).
			return (get_unsigned_int() + 1u) * (upper - lower) / F_32_BIT + lower;
		}

		public uint get_unsigned_int() {
			// Each half keeps its state in the low 16 bits and its carry in the high 16 bits. The
			// output puts m_z in the high half and the low half of m_w below it.
			m_z = 36969 * (m_z & 65535) + (m_z >> 16);
			m_w = 18000 * (m_w & 65535) + (m_w >> 16);

			return (uint) (((m_z << 16) + (m_w & 65535)) % 4294967296L);
		}

		public float gamma(float shape, float scale) {
			if (shape <= 0)
				throw new GameDataException("Shape must be strictly positive.");

			if (shape < 1) {
				// For shape below 1, samples with shape + 1 and scales by U^(1/shape) to stay in
				// the shape ≥ 1 branch.
				return scale * gamma(shape + 1, 1) * Mathf.Pow(uniform(), 1f / shape);
			}

			// Rejection sampler with d = shape - 1/3 and c = 1/sqrt(9d). A normal x is rejected
			// outright when 1 + c*x is not positive; otherwise v = (1 + c*x)^3 is accepted by the
			// logarithm test, and the result is scale * d * v.
			var d = shape - (1f / 3);
			var c = Mathf.Pow((9 * d), -0.5f);

			float v = 0f;
			bool done;

			do {
				var x = normal();
				bool cne = x > -1 / c;

				done = false;
				if (cne) {
					var u = uniform();
					v = Mathf.Pow(1 + c * x, 3);

					done = (Mathf.Log(u) < 0.5 * Mathf.Pow(x, 2) + d * (1d - v + Mathf.Log(v)));
				}
			} while (!done);

			return scale * d * v;
		}

		private float myNormalCache;
		private bool myHasNormalCache;

		public float normal(float mean = 0, float standard_deviation = 1) {
			if (standard_deviation <= 0f)
				throw new GameDataException("Standard deviation must be strictly positive.");

			// The cached value is stored in standard form and scaled by this call's mean and
			// deviation, so the two values of a pair may be used with different parameters.
			if (myHasNormalCache) {
				myHasNormalCache = false;
				return myNormalCache * standard_deviation + mean;
			}

			var u1 = uniform(0, 1);
			var u2 = uniform(0, 1);

			var radius = Mathf.Sqrt(-2f * Mathf.Log(u1));
			var theta = NIMathUtils.TWO_PI_F * u2;

			// Both values are independent standard normal samples.
			var first = radius * Mathf.Cos(theta);
			myNormalCache = radius * Mathf.Sin(theta);
			myHasNormalCache = true;
			return first * standard_deviation + mean;
		}

		public float beta(float a, float b) {
			if (a <= 0f || b <= 0)
				throw new GameDataException("Parameters must be strictly positive.");

			var rv1 = gamma(a, 1);
			var rv2 = gamma(b, 1);
			// The ratio of two gamma draws with scale 1 and shapes a and b gives a beta(a, b)
			// sample.
			return rv1 / (rv1 + rv2);
		}

		public float chi_square(float degrees_of_freedom) {
			// A chi-square with k degrees of freedom is drawn as gamma(k/2, 2).
			return gamma(0.5f * degrees_of_freedom, 2);
		}

		public float inverse_gamma(float shape, float scale) {
			return 1 / gamma(shape, 1f / scale);
		}

		public float weibull(float shape, float scale) {
			if (shape <= 0f || scale <= 0f)
				throw new GameDataException("Shape and scale must be positive.");

			return scale * Mathf.Pow(-Mathf.Log(uniform()), 1f / shape);
		}

		public float cauchy(float median, float scale) {
			if (scale <= 0)
				throw new GameDataException("Scale must be positive.");

			return median + scale * Mathf.Tan(Mathf.PI * (uniform() - 0.5f));
		}

		public float student_t(float degrees_of_freedom) {
			if (degrees_of_freedom <= 0)
				throw new GameDataException("Degrees of freedom must be positive.");

			return normal() / Mathf.Pow(chi_square(degrees_of_freedom) / degrees_of_freedom, 0.5f);
		}

		public float laplace(float mean, float scale) {
			var u = uniform(-0.5f, 0.5f);
			var w = uniform();

			// The sign comes from whether u is above or below zero, and the magnitude comes from
			// the log of the independent uniform w.
			var x = u >= 0 ? 1f : -1f;

			return mean + x * scale * Mathf.Log(1 - w);
		}

		public float log_normal(float mu, float sigma) {
			return Mathf.Exp(normal(mu, sigma));
		}
	}
}
