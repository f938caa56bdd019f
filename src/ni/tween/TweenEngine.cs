/*
 * Keeps one global collection of running tweens and steps them from update within a time budget. A
 * list gives the iteration order and a hash set mirrors it for fast lookups, so each add and
 * remove changes both. update walks the list backward, drops null or completed tweens, updates the
 * rest, and stops once the timer reaches 0.01, saving its position in myIndex.
 */
namespace ni.tween
{
	using System.Collections.Generic;
	public static class TweenEngine
	{
		private static readonly List<ITween> myTweens = new List<ITween>();
		private static readonly HashSet<ITween> myTweensSet = new HashSet<ITween>();
		private static readonly App.PerfTimer myWatcher = new App.PerfTimer("TweenEngineWatcher");
		private static int myIndex = 0;
		public static ITween addTween(ITween tween)
		{
			if (tween == null)
			{
				throw new Animation2.GameDataException("tween mustn't be null");
			}
			if (!myTweensSet.Contains(tween))
			{
				myTweens.Add(tween);
				_ = myTweensSet.Add(tween);
			}
			return tween;
		}
		public static void removeTween(ITween tween)
		{
			_ = myTweens.Remove(tween);
			_ = myTweensSet.Remove(tween);
		}
		public static bool contains(ITween tween)
		{
			return myTweensSet.Contains(tween);
		}
		public static int getCount()
		{
			return myTweens.Count;
		}
		public static void destroyGameplayTweens()
		{
			for (int i = myTweens.Count - 1; i >= 0; --i)
			{
				ITween tween = myTweens[i];
				if (tween.isUseGameplayTime())
				{
					myTweens.RemoveAt(i);
					_ = myTweensSet.Remove(tween);
				}
			}
		}
		public static void update()
		{
			myWatcher.Start();
			// A saved index of 0 or less, or one past the end after removals, starts a new pass
			// from the last tween; any other saved index continues the interrupted pass.
			if (myIndex <= 0 || myIndex >= myTweens.Count)
			{
				myIndex = myTweens.Count - 1;
			}
			while (myIndex >= 0)
			{
				if (myTweens.Count > myIndex)
				{
					ITween tween = myTweens[myIndex];
					if (tween == null || tween.isCompleted())
					{
						myTweens.RemoveAt(myIndex);
						_ = myTweensSet.Remove(tween);
					}
					else
					{
						tween.update(false);
					}
					if (myWatcher.Stop() >= 0.01f)
					{
						return;
					}
				}
				--myIndex;
			}
			myIndex = -1;
		}
	}
}
