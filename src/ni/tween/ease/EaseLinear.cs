/*
 * Linear ease: startValue plus deltaValue times curTime/duration, for example 10 * 1/2 + 0 = 5.
 */
namespace ni.tween.ease
{
	public static class EaseLinear
	{
		public static float easeNone(float curTime, float duration, float startValue, float deltaValue)
		{
	        return deltaValue * curTime / duration + startValue;
		}
	}
}
