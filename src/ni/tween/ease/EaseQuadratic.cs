/*
 * Quadratic eases that return startValue at curTime 0 and startValue + deltaValue at curTime =
 * duration. They reuse curTime as the normalized time, and a zero duration yields NaN or infinity.
 */
namespace ni.tween.ease
{
	public static class EaseQuadratic
	{
		public static float easeIn(float curTime, float duration, float startValue, float deltaValue)
		{
			// Example: curTime 1, duration 2 and delta 10 give t 0.5 and 10 * 0.25 = 2.5.
			return deltaValue*(curTime/=duration)*curTime + startValue;
		}
		
		public static float easeOut(float curTime, float duration, float startValue, float deltaValue)
		{	
			return -deltaValue*(curTime/=duration)*(curTime-2) + startValue;
		}
		
		public static float easeInOut(float curTime, float duration, float startValue, float deltaValue)
		{	
			if ((curTime/=duration/2) < 1) return deltaValue/2*curTime*curTime + startValue;
			return -deltaValue/2 * ((--curTime)*(curTime-2) - 1) + startValue;
		}

		/// <summary>
		/// The first half runs easeOut at doubled speed over half the delta. The second half starts
		/// at startValue + deltaValue/2, where the first half ends.
		/// </summary>
		public static float easeOutIn(float curTime, float duration, float startValue, float deltaValue) 
		{
			if (curTime < duration/2) 
			{
				return easeOut (curTime*2, duration, startValue, deltaValue/2);
			} 
			return easeIn ((curTime*2)-duration, duration, startValue+deltaValue/2, deltaValue/2);
		}
	}
}
