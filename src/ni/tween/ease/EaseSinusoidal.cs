/*
 * Eases built on quarter and half cosine or sine waves. They reach startValue + deltaValue exactly
 * at curTime = duration, because cos(π/2) is 0 and cos(π) is -1.
 */
namespace ni.tween.ease
{
	using UnityEngine;

	public static class	EaseSinusoidal
	{
		public static float easeIn(float curTime, float duration, float startValue, float deltaValue)
		{
			// Example halfway: -10 * cos(π/4) + 10 ≈ 2.93.
			return -deltaValue * Mathf.Cos(curTime/duration * (Mathf.PI/2)) + deltaValue + startValue;
		}

		
		public static float easeOut(float curTime, float duration, float startValue, float deltaValue)
		{	
			return deltaValue * Mathf.Sin(curTime/duration * (Mathf.PI/2)) + startValue;
		}

		
		public static float easeInOut(float curTime, float duration, float startValue, float deltaValue) 
		{	
			// A half cosine cycle, so at curTime = duration/2 the result is startValue +
			// deltaValue/2.
			return -deltaValue/2 * (Mathf.Cos(Mathf.PI*curTime/duration) - 1) + startValue;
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
