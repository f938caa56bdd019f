/*
 * Bounce easing built from one bounce-out shape. Normalized time is split at 1/2.75, 2/2.75 and
 * 2.5/2.75 into four parabolic arcs that touch 1 at each boundary and sink to 0.75, 0.9375 and
 * 0.984375 in between. easeIn plays that shape on reversed time and subtracts it from the change.
 * The two-sided variants play a half-height copy over each half of the duration.
 */
namespace ni.tween.ease
{
	using UnityEngine;
	public static class EaseBounce
	{
		public static float easeOut(float curTime, float duration, float startValue, float deltaValue)
		{
			// 7.5625 is 2.75 squared, so this first arc climbs from 0 to exactly 1 at t = 1/2.75.
			if ((curTime = curTime / duration) < (1 / 2.75f))
			{
				return deltaValue * (7.5625f * curTime * curTime) + startValue;
			}
			else if (curTime < (2 / 2.75f))
			{
				// Example: t = 0.5 gives 7.5625 × (0.5 − 0.5455)² + 0.75 ≈ 0.766, so the value is
				// start plus about 77% of the change.
				return deltaValue * (7.5625f * (curTime -= (1.5f / 2.75f)) * curTime + .75f) + startValue;
			}
			else if (curTime < (2.5f / 2.75f))
			{
				return deltaValue * (7.5625f * (curTime -= (2.25f / 2.75f)) * curTime + .9375f) + startValue;
			}
			else
			{
				// At t = 1 the offset is 0.375/2.75, whose square times 7.5625 is 0.015625, so the
				// result lands exactly on start plus the change.
				return deltaValue * (7.5625f * (curTime -= (2.625f / 2.75f)) * curTime + .984375f) + startValue;
			}
		}
		public static float easeIn(float curTime, float duration, float startValue, float deltaValue)
		{
			// Time is reversed here. curTime 0 maps to 1, where the bounce is 1 and the result is
			// start; curTime equal to duration maps to 0 and gives start plus the change.
			if ((curTime = (duration - curTime) / duration) < (1f / 2.75f))
			{
				return deltaValue - deltaValue * (7.5625f * curTime * curTime) + startValue;
			}
			else if (curTime < (2f / 2.75f))
			{
				return deltaValue - deltaValue * (7.5625f * (curTime -= (1.5f / 2.75f)) * curTime + .75f) + startValue;
			}
			else if (curTime < (2.5f / 2.75f))
			{
				return deltaValue - deltaValue * (7.5625f * (curTime -= (2.25f / 2.75f)) * curTime + .9375f) + startValue;
			}
			else
			{
				return deltaValue - deltaValue * (7.5625f * (curTime -= (2.625f / 2.75f)) * curTime + .984375f) + startValue;
			}
		}
		public static float easeInOut(float curTime, float duration, float startValue, float deltaValue)
		{
			if (curTime < duration / 2)
			{
				// The first half runs the bounce on reversed, doubled time and halves it, reaching
				// start plus half the change at the midpoint.
				if ((curTime = (duration - curTime * 2) / duration) < (1f / 2.75f))
				{
					return (deltaValue - deltaValue * (7.5625f * curTime * curTime)) * 0.5f + startValue;
				}
				else if (curTime < (2f / 2.75f))
				{
					return (deltaValue - deltaValue * (7.5625f * (curTime -= 1.5f / 2.75f) * curTime + .75f)) * 0.5f + startValue;
				}
				else if (curTime < (2.5f / 2.75f))
				{
					return (deltaValue - deltaValue * (7.5625f * (curTime -= 2.25f / 2.75f) * curTime + .9375f)) * 0.5f + startValue;
				}
				else
				{
					return (deltaValue - deltaValue * (7.5625f * (curTime -= 2.625f / 2.75f) * curTime + .984375f)) * 0.5f + startValue;
				}
			}
			else
			{
				// The second half plays the plain bounce-out over the remaining time, offset by
				// half the change.
				if ((curTime = (curTime * 2 - duration) / duration) < (1f / 2.75f))
				{
					return deltaValue * (7.5625f * curTime * curTime) * 0.5f + deltaValue * 0.5f + startValue;
				}
				else if (curTime < (2f / 2.75f))
				{
					return deltaValue * (7.5625f * (curTime -= 1.5f / 2.75f) * curTime + .75f) * 0.5f + deltaValue * 0.5f + startValue;
				}
				else if (curTime < (2.5f / 2.75f))
				{
					return deltaValue * (7.5625f * (curTime -= 2.25f / 2.75f) * curTime + .9375f) * 0.5f + deltaValue * 0.5f + startValue;
				}
				else
				{
					return deltaValue * (7.5625f * (curTime -= 2.625f / 2.75f) * curTime + .984375f) * 0.5f + deltaValue * 0.5f + startValue;
				}
			}
		}
		public static float easeOutIn(float curTime, float duration, float startValue, float deltaValue)
		{
			if (curTime < duration / 2)
			{
				if ((curTime = curTime * 2 / duration) < (1f / 2.75f))
				{
					return deltaValue / 2 * (7.5625f * curTime * curTime) + startValue;
				}
				else if (curTime < (2f / 2.75f))
				{
					return deltaValue / 2 * (7.5625f * (curTime -= (1.5f / 2.75f)) * curTime + .75f) + startValue;
				}
				else if (curTime < (2.5f / 2.75f))
				{
					return deltaValue / 2 * (7.5625f * (curTime -= (2.25f / 2.75f)) * curTime + .9375f) + startValue;
				}
				else
				{
					return deltaValue / 2 * (7.5625f * (curTime -= (2.625f / 2.75f)) * curTime + .984375f) + startValue;
				}
			}
			else
			{
				// The second half reverses time from the midpoint. curTime duration/2 maps to 1
				// and gives start plus half the change; curTime duration maps to 0 and gives start
				// plus the full change.
				if ((curTime = (duration - (curTime * 2 - duration)) / duration) < (1f / 2.75f))
				{
					return deltaValue / 2 - deltaValue / 2 * (7.5625f * curTime * curTime) + (startValue + deltaValue / 2);
				}
				else if (curTime < (2f / 2.75f))
				{
					return deltaValue / 2 - deltaValue / 2 * (7.5625f * (curTime -= 1.5f / 2.75f) * curTime + .75f) + (startValue + deltaValue / 2);
				}
				else if (curTime < (2.5f / 2.75f))
				{
					return deltaValue / 2 - deltaValue / 2 * (7.5625f * (curTime -= 2.25f / 2.75f) * curTime + .9375f) + (startValue + deltaValue / 2);
				}
				else
				{
					return deltaValue / 2 - deltaValue / 2 * (7.5625f * (curTime -= 2.625f / 2.75f) * curTime + .984375f) + (startValue + deltaValue / 2);
				}
			}
		}
	}
}
