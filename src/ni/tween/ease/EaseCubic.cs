/*
 * Cubic easing curves in which the value follows the cube of normalized time, shifted or split for
 * the out, in-out and out-in shapes.
 */
namespace ni.tween.ease
{
	public static class EaseCubic
	{
		public static float easeIn(float curTime, float duration, float startValue, float deltaValue)
		{
			return deltaValue * (curTime /= duration) * curTime * curTime + startValue;
		}
		public static float easeOut(float curTime, float duration, float startValue, float deltaValue)
		{
			// Example: halfway, curTime becomes −0.5, giving −0.125 + 1 = 0.875 of the change.
			return deltaValue * ((curTime = curTime / duration - 1) * curTime * curTime + 1) + startValue;
		}
		public static float easeInOut(float curTime, float duration, float startValue, float deltaValue)
		{
			if ((curTime = curTime / (duration / 2)) < 1)
			{
				return deltaValue / 2 * curTime * curTime * curTime + startValue;
			}
			return deltaValue / 2 * ((curTime -= 2) * curTime * curTime + 2) + startValue;
		}
		public static float easeOutIn(float curTime, float duration, float startValue, float deltaValue)
		{
			if (curTime < duration / 2f)
			{
				return deltaValue / 2 * (((curTime = curTime * 2 / duration - 1) * curTime) * curTime + 1) + startValue;
			}
			else
			{
				// The second half cubes time measured from the midpoint and adds half the change,
				// so it starts at the midpoint value.
				return deltaValue / 2 * (curTime = (curTime * 2 - duration) / duration) * curTime * curTime + startValue + deltaValue / 2;
			}
		}
	}
}
