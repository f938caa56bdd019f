/*
 * Fifth-power eases. Because an odd power keeps the sign, the out and in-out forms add a constant
 * instead of negating the whole term as the quartic ones do.
 */
namespace ni.tween.ease
{
	
	public static class EaseQuintic {
		
		public static float easeIn(float curTime, float duration, float startValue, float deltaValue)
		{
			return deltaValue*(curTime/=duration)*curTime*curTime*curTime*curTime + startValue;
		}
		
		public static float easeOut(float curTime, float duration, float startValue, float deltaValue)
		{	
			// Example: curTime 1, duration 2 and delta 10 make t -0.5 and t^5 -0.03125, so 10 *
			// 0.96875 = 9.6875.
			return deltaValue*((curTime=curTime/(duration)-1)*curTime*curTime*curTime*curTime + 1) + startValue;
		}
		
		public static float easeInOut(float curTime, float duration, float startValue, float deltaValue) 
		{
			if ((curTime/=duration/2) < 1) return deltaValue/2*curTime*curTime*curTime*curTime*curTime + startValue;
			return deltaValue/2*((curTime-=2)*curTime*curTime*curTime*curTime + 2) + startValue;
		}

		public static float easeOutIn(float curTime, float duration, float startValue, float deltaValue) 
		{
			if (curTime < duration/2) 
			{
				return easeOut (curTime*2, duration, startValue, deltaValue/2);
			} 
			// The second half begins at startValue + deltaValue/2, where the doubled-speed easeOut
			// half ends.
			return easeIn ((curTime*2)-duration, duration, startValue+deltaValue/2, deltaValue/2);
		}
	}
}
