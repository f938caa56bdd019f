/*
 * Exponential easing curves based on powers of 2 with an exponent of 10 times normalized time.
 */
namespace ni.tween.ease
{
	using UnityEngine;
	public static class EaseExponential
	{

		public static float easeIn(float curTime, float duration, float startValue, float deltaValue)
		{
			// 2^(−10) ≈ 0.001 would leave the curve slightly above start at time 0, so that case
			// returns start exactly.
			return (curTime == 0) ? startValue : deltaValue * Mathf.Pow(2, 10 * (curTime / duration - 1)) + startValue;
		}
		public static float easeOut(float curTime, float duration, float startValue, float deltaValue)
		{
			// Likewise the end value is returned exactly, since 1 − 2^(−10) falls just short of
			// the full change.
			return (curTime == duration) ? startValue + deltaValue : deltaValue * (-Mathf.Pow(2, -10 * curTime / duration) + 1) + startValue;
		}
		public static float easeInOut(float curTime, float duration, float startValue, float deltaValue)
		{
			if (curTime == 0)
				return startValue;

			if (curTime == duration)
				return startValue + deltaValue;

			if ((curTime = curTime / (duration / 2)) < 1)
				return deltaValue / 2 * Mathf.Pow(2, 10 * (curTime - 1)) + startValue;

			// --curTime shifts the second half from 1..2 to 0..1 before it decays.
			return deltaValue / 2 * (-Mathf.Pow(2, -10 * --curTime) + 2) + startValue;
		}
		public static float easeOutIn(float curTime, float duration, float startValue, float deltaValue)
		{
			if (curTime < duration / 2f)
			{
				return curTime * 2 == duration ? startValue + deltaValue / 2 : deltaValue / 2 * (1 - Mathf.Pow(2, -10 * curTime * 2 / duration)) + startValue;
			}
			return (curTime * 2 - duration) == 0 ? startValue + deltaValue / 2 : deltaValue / 2 * Mathf.Pow(2, 10 * ((curTime * 2 - duration) / duration - 1)) + startValue + deltaValue / 2;
		}
	}
}
