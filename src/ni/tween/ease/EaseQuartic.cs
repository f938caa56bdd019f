/*
 * Fourth-power eases with the same start and end values as the other families. Out-in joins an
 * ease-out and an ease-in, each covering half the delta.
 */
namespace ni.tween.ease
{
	public static class EaseQuartic
	{
		public static float easeIn(float curTime, float duration, float startValue, float deltaValue)
		{
			return deltaValue*(curTime/=duration)*curTime*curTime*curTime + startValue;
		}
		
		public static float easeOut(float curTime, float duration, float startValue, float deltaValue)
		{	
			// Example: curTime 1, duration 2 and delta 10 make t -0.5 and t^4 0.0625, so -10 *
			// (0.0625 - 1) = 9.375.
			return -deltaValue * ((curTime=curTime/(duration)-1)*curTime*curTime*curTime - 1) + startValue;
		}
		
		public static float easeInOut(float curTime, float duration, float startValue, float deltaValue)
		{	
			if ((curTime/=duration/2) < 1) return deltaValue/2*curTime*curTime*curTime*curTime + startValue;
			// Subtracting 2 puts t in [-1, 0], so the second half mirrors the first and ends at
			// startValue + deltaValue.
			return -deltaValue/2 * ((curTime-=2)*curTime*curTime*curTime - 2) + startValue;
		}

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
