/*
 * Circular easing curves built on sqrt(1 − t²), a quarter circle over normalized time.
 */
namespace ni.tween.ease
{
	using UnityEngine;
	public static class EaseCircular
	{
		public static float easeIn(float curTime, float duration, float startValue, float deltaValue)
		{
			// At normalized 0 the root is 1 and the result is start; at 1 the root is 0 and the
			// result is start plus the change.
			return -deltaValue * (Mathf.Sqrt(1 - (curTime /= duration) * curTime) - 1) + startValue;
		}
		public static float easeOut(float curTime, float duration, float startValue, float deltaValue)
		{
			return deltaValue * Mathf.Sqrt(1 - (curTime = curTime / duration - 1) * curTime) + startValue;
		}
		public static float easeInOut(float curTime, float duration, float startValue, float deltaValue)
		{
			if ((curTime = curTime / (duration / 2)) < 1)
			{
				return -deltaValue / 2 * (Mathf.Sqrt(1 - curTime * curTime) - 1) + startValue;
			}
			else
			{
				return deltaValue / 2 * (Mathf.Sqrt(1 - (curTime -= 2) * curTime) + 1) + startValue;
			}
		}
		public static float easeOutIn(float curTime, float duration, float startValue, float deltaValue)
		{
			if (curTime < duration / 2f)
			{
				return deltaValue / 2 * Mathf.Sqrt(1 - (curTime = curTime * 2 / duration - 1) * curTime) + startValue;
			}
			// The second half restarts time at the midpoint and eases in from start plus half the
			// change.
			return -(deltaValue / 2) * (Mathf.Sqrt(1 - (curTime = (curTime * 2 - duration) / duration) * curTime) - 1) + (startValue + deltaValue / 2);
		}
	}
}
