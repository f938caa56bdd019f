/*
 * Back easing curves that briefly go past the start or end value before settling, with the
 * overshoot set by 1.70158. Each takes elapsed time, duration, start value and total change.
 */
namespace ni.tween.ease
{
	using UnityEngine;
	public static class EaseBack
	{
		public static float easeIn(float curTime, float duration, float startValue, float deltaValue)
		{
			curTime = curTime / duration;
			// 2.70158 is the overshoot 1.70158 plus 1, so t²(2.70158t − 1.70158) is negative early
			// on and the curve dips below start.
			return deltaValue * curTime * curTime * ((2.70158f) * curTime - 1.70158f) + startValue;
		}
		public static float easeOut(float curTime, float duration, float startValue, float deltaValue)
		{
			float value = 1.70158f;
			curTime = curTime / duration - 1;
			return deltaValue * (curTime * curTime * ((value + 1) * curTime + value) + 1) + startValue;
		}
		public static float easeInOut(float curTime, float duration, float startValue, float deltaValue)
		{
			float value = 1.70158f;
			if ((curTime = curTime / (duration / 2)) < 1)
			{
				// For the two-sided curve the overshoot is scaled by 1.525; each branch scales it
				// once because it returns immediately.
				return deltaValue / 2 * (curTime * curTime * (((value *= (1.525f)) + 1) * curTime - value)) + startValue;
			}
			return deltaValue / 2 * ((curTime -= 2) * curTime * (((value *= (1.525f)) + 1) * curTime + value) + 2) + startValue;
		}
		public static float easeOutIn(float curTime, float duration, float startValue, float deltaValue)
		{
			float s = 1.70158f;
			if (curTime < duration / 2f)
			{
				return deltaValue / 2 * (((curTime = curTime * 2 / duration - 1) * curTime) * ((s + 1) * curTime + s) + 1) + startValue;
			}
			else
			{
				return deltaValue / 2 * ((curTime = (curTime * 2 - duration) / duration) * curTime * ((s + 1) * curTime - s)) + (startValue + deltaValue / 2);
			}
		}
	}
}
