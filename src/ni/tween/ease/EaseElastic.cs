/*
 * Elastic easing that oscillates around the target with growing or decaying amplitude. Instance
 * methods read the amplitude and period fields and write defaults back into them during a call, so
 * later calls through the same instance reuse those values; each static factory wraps one fresh
 * instance. The static easeIn, easeOut and easeInOut ignore the fields: they use a period of 0.3
 * times duration (0.45 for in-out) and an amplitude equal to the change. punch returns an offset
 * around zero.
 */
namespace ni.tween.ease
{
	using ni.utils.math;
	using UnityEngine;
	public class EaseElastic
	{
		/// <summary>
		/// Replaced by the change on any call where it is zero or below the change's magnitude,
		/// then reused by later calls.
		/// </summary>
		private float myAmplitude;
		/// <summary>
		/// Zero means unset. The first call stores 0.3 times that call's duration (0.45 for
		/// in-out), and later calls with other durations keep that value.
		/// </summary>
		private float myPeriod;
		public EaseElastic(float amplitude, float period)
		{
			this.myAmplitude = amplitude;
			this.myPeriod = period;
		}
		public float easeInParams(float curTime, float duration, float startValue, float deltaValue)
		{
			float s;
			if (curTime == 0)
			{
				return startValue;
			}
			// curTime is normalized inside the test; reaching 1 returns the exact end value
			// instead of the oscillation.
			if (NIMathUtils.equal((curTime /= duration), 1))
			{
				return startValue + deltaValue;
			}
			if (this.myPeriod == 0)
			{
				this.myPeriod = duration * 0.3f;
			}
			// The phase offset s makes the sine start at the right value: when the amplitude
			// equals the change, s is a quarter period.
			if ((this.myAmplitude == 0) || (this.myAmplitude < Mathf.Abs(deltaValue)))
			{
				this.myAmplitude = deltaValue;
				s = this.myPeriod / 4;
			}
			else
			{
				s = this.myPeriod / (2 * Mathf.PI) * Mathf.Asin(deltaValue / this.myAmplitude);
			}
			return -(this.myAmplitude * Mathf.Pow(2, 10 * (curTime -= 1)) * Mathf.Sin((curTime * duration - s) * (2 * Mathf.PI) / this.myPeriod)) + startValue;
		}
		public float easeOutParams(float curTime, float duration, float startValue, float deltaValue)
		{
			float s;
			if (curTime == 0)
			{
				return startValue;
			}
			if (NIMathUtils.equal((curTime /= duration), 1))
			{
				return startValue + deltaValue;
			}
			if (this.myPeriod == 0)
			{
				this.myPeriod = duration * 0.3f;
			}
			if ((this.myAmplitude == 0) || (this.myAmplitude < Mathf.Abs(deltaValue)))
			{
				this.myAmplitude = deltaValue;
				s = this.myPeriod / 4;
			}
			else
			{
				s = this.myPeriod / (2 * Mathf.PI) * Mathf.Asin(deltaValue / this.myAmplitude);
			}
			// Near t = 0 the sine approaches sin(−π/2) = −1 when s is a quarter period, so
			// amplitude × −1 + change + start leaves start smoothly; 2^(−10t) then shrinks the
			// wobble toward the end.
			return this.myAmplitude * Mathf.Pow(2, -10 * curTime) * Mathf.Sin((curTime * duration - s) * (2 * Mathf.PI) / this.myPeriod) + deltaValue + startValue;
		}
		public float easeInOutParams(float curTime, float duration, float startValue, float deltaValue)
		{
			float s;
			if (curTime == 0)
			{
				return startValue;
			}
			// Dividing by half the duration maps time to 0..2, so 2 is the end and values below 1
			// fall in the first half.
			if (NIMathUtils.equal((curTime /= duration / 2), 2))
			{
				return startValue + deltaValue;
			}
			if (this.myPeriod == 0)
			{
				this.myPeriod = duration * (0.3f * 1.5f);
			}
			if ((this.myAmplitude == 0) || (this.myAmplitude < Mathf.Abs(deltaValue)))
			{
				this.myAmplitude = deltaValue;
				s = this.myPeriod / 4;
			}
			else
			{
				s = this.myPeriod / (2 * Mathf.PI) * Mathf.Asin(deltaValue / this.myAmplitude);
			}
			if (curTime < 1)
			{
				return -0.5f * (this.myAmplitude * Mathf.Pow(2, 10 * (curTime -= 1)) * Mathf.Sin((curTime * duration - s) * (2 * Mathf.PI) / this.myPeriod)) + startValue;
			}
			return this.myAmplitude * Mathf.Pow(2, -10 * (curTime -= 1)) * Mathf.Sin((curTime * duration - s) * (2 * Mathf.PI) / this.myPeriod) * 0.5f + deltaValue + startValue;
		}
		public float easeOutInParams(float curTime, float duration, float startValue, float deltaValue)
		{
			float s;
			// The change is halved first, so the out phase ends at start plus half the change and
			// the in phase continues from there to start plus the full change.
			deltaValue /= 2;
			if (curTime < duration / 2f)
			{
				if (((curTime = curTime * 2)) == 0)
				{
					return startValue;
				}
				if (NIMathUtils.equal((curTime /= duration), 1))
				{
					return startValue + deltaValue;
				}
				if (this.myPeriod == 0)
				{
					this.myPeriod = duration * 0.3f;
				}
				if ((this.myAmplitude == 0) || (this.myAmplitude < Mathf.Abs(deltaValue)))
				{
					this.myAmplitude = deltaValue;
					s = this.myPeriod / 4;
				}
				else
				{
					s = this.myPeriod / (2 * Mathf.PI) * Mathf.Asin(deltaValue / this.myAmplitude);
				}
				return this.myAmplitude * Mathf.Pow(2, -10 * curTime) * Mathf.Sin((curTime * duration - s) * (2 * Mathf.PI) / this.myPeriod) + deltaValue + startValue;
			}
			else
			{
				if (((curTime = curTime * 2 - duration)) == 0)
				{
					return startValue + deltaValue;
				}
				if (NIMathUtils.equal((curTime /= duration), 1))
				{
					return startValue + deltaValue + deltaValue;
				}
				if (this.myPeriod == 0)
				{
					this.myPeriod = duration * 0.3f;
				}
				if ((this.myAmplitude == 0) || (this.myAmplitude < Mathf.Abs(deltaValue)))
				{
					this.myAmplitude = deltaValue;
					s = this.myPeriod / 4;
				}
				else
				{
					s = this.myPeriod / (2 * Mathf.PI) * Mathf.Asin(deltaValue / this.myAmplitude);
				}
				return -(this.myAmplitude * Mathf.Pow(2, 10 * (curTime -= 1)) * Mathf.Sin((curTime * duration - s) * (2 * Mathf.PI) / this.myPeriod)) + (startValue + deltaValue);
			}
		}
		/// <summary>
		/// Each factory call makes its own instance, so field writes made through one delegate do
		/// not affect another.
		/// </summary>
		public static TweenEaseFunc easeIn(float amplitude, float period)
		{
			return new TweenEaseFunc(new EaseElastic(amplitude, period).easeInParams);
		}
		public static TweenEaseFunc easeOut(float amplitude, float period)
		{
			return new TweenEaseFunc(new EaseElastic(amplitude, period).easeOutParams);
		}
		public static TweenEaseFunc easeInOut(float amplitude, float period)
		{
			return new TweenEaseFunc(new EaseElastic(amplitude, period).easeInOutParams);
		}
		public static TweenEaseFunc easeOutIn(float amplitude, float period)
		{
			return new TweenEaseFunc(new EaseElastic(amplitude, period).easeOutInParams);
		}
		public static float easeIn(float curTime, float duration, float startValue, float deltaValue)
		{
			float s;
			if (curTime == 0)
			{
				return startValue;
			}
			if (NIMathUtils.equal((curTime /= duration), 1))
			{
				return startValue + deltaValue;
			}
			// a holds 0.3 times duration and serves as the sine's period, with the amplitude fixed
			// to the change.
			float a = duration * 0.3f;
			s = a / 4;
			return -(deltaValue * Mathf.Pow(2, 10 * (curTime -= 1)) * Mathf.Sin((curTime * duration - s) * (2 * Mathf.PI) / a)) + startValue;
		}
		public static float easeOut(float curTime, float duration, float startValue, float deltaValue)
		{
			float s;
			if (curTime == 0)
			{
				return startValue;
			}
			if (NIMathUtils.equal((curTime /= duration), 1))
			{
				return startValue + deltaValue;
			}
			float a = duration * 0.3f;
			s = a / 4;
			return deltaValue * Mathf.Pow(2, -10 * curTime) * Mathf.Sin((curTime * duration - s) * (2 * Mathf.PI) / a) + deltaValue + startValue;
		}
		public static float easeInOut(float curTime, float duration, float startValue, float deltaValue)
		{
			float s;
			if (curTime == 0)
			{
				return startValue;
			}
			if (NIMathUtils.equal((curTime /= duration / 2), 2))
			{
				return startValue + deltaValue;
			}
			float a = duration * (0.3f * 1.5f);
			float amplitude = deltaValue;
			s = a / 4;
			if (curTime < 1)
			{
				return -0.5f * (amplitude * Mathf.Pow(2, 10 * (curTime -= 1)) * Mathf.Sin((curTime * duration - s) * (2 * Mathf.PI) / a)) + startValue;
			}
			return amplitude * Mathf.Pow(2, -10 * (curTime -= 1)) * Mathf.Sin((curTime * duration - s) * (2 * Mathf.PI) / a) * 0.5f + deltaValue + startValue;
		}
		/// <summary>
		/// Returns an offset from zero rather than a value from start, and both ends give 0.
		/// Example: at normalized 0.075 the sine is 1 and 2^(−0.75) ≈ 0.595, giving about 0.59 of
		/// the change.
		/// </summary>
		public static float punch(float curTime, float duration, float startValue, float deltaValue)
		{
			if (curTime == 0)
			{
				return 0;
			}
			if (NIMathUtils.equal((curTime /= duration), 1))
			{
				return 0;
			}
			return deltaValue * Mathf.Pow(2, -10 * curTime) * Mathf.Sin(curTime * (2 * Mathf.PI) / 0.3f);
		}
	}
}
