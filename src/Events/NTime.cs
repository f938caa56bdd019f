/*
 * Keeps two clocks driven by a time value fed in each frame: a real clock, and a gameplay clock
 * that advances by the real delta times a multiplier. The gameplay clock stands still while any of
 * seven independent pause flags is set. Each flag setter logs, and only when its flag actually
 * changes does it fire the shared GameplayPauseEvent, whose FireEvent logs every flag before
 * routing the event. SetRealtimeSinceStartup should be called before the first UpdateDeltaTime,
 * otherwise the first delta is the whole value measured from zero.
 */
namespace Events
{
	using App;
	using ni.events;

	////////////////////////////////////////////////////////////////////////////////////////////////////

	public class GameplayPauseEvent : AbstractEvent
	{
		/// <summary>
		/// One instance is reused for every firing, so listeners receive the same object each time
		/// and nothing is allocated per event.
		/// </summary>
		private static readonly GameplayPauseEvent	myGameplayPauseEvent = new GameplayPauseEvent();

		////////////////////////////////////////////////////////////////////////////////////////////////////

		public static void FireEvent()
		{
			// The null-conditional skips the message when no logger is returned for this level,
			// and the event is still fired.
			GameContext.GetLogger(LogLevel.event_)?.Log("black",
				"Fire GameplayPauseEvent, pauseByApplicationPause: " + TimeManager.PauseByApplicationPause +
				", pauseByApplicationFocus: "   + TimeManager.PauseByApplicationFocus +
				", pauseByTutorial: "           + TimeManager.PauseByTutorial +
				", pauseBySystemTopWindow: "    + TimeManager.PauseBySystemTopWindow +
				", pauseByLevelLogic: "         + TimeManager.PauseByLevelLogic +
				", pauseByPauseWindow: "        + TimeManager.PauseByPauseWindow +
				", pauseByCheatManager: "       + TimeManager.PauseByCheatManager);

			GameContext.eventRouter.fireEvent(myGameplayPauseEvent);
		}
	}
}

namespace App
{
	using Events;
	using UnityEngine;

	public static class TimeManager
	{
		private static float	myDeltaTime;
		private static float	myGameplayDeltaTime;
		private static float	myRealtimeSinceStartup;
		private static float	myRealtimeSinceStartupForGameplay;

		/// <summary>
		/// Scales each real delta before it reaches gameplay: 1 runs gameplay at real speed, 0.5 at
		/// half speed.
		/// </summary>
		private static float	myMultForGameplay = 1f;

		private static bool	myPauseByApplicationPause;
		private static bool	myPauseByApplicationFocus;
		private static bool	myPauseByTutorial;
		private static bool	myPauseBySystemTopWindow;
		private static bool	myPauseByLevelLogic;
		private static bool	myPauseByPauseWindow;
		private static bool	myPauseByCheatManager;
		//******************************************************************************************

		public static void SetRealtimeSinceStartup(float value)
		{
			myRealtimeSinceStartup = value;
			myRealtimeSinceStartupForGameplay = value;
		}

		public static void UpdateDeltaTime(float value)
		{
			// Example: a previous time of 10.000 and a value of 10.016 give a delta of 0.016. With
			// multiplier 0.5, the gameplay delta is 0.008 and the gameplay clock gains 0.008. A
			// paused frame still advances the real clock but stores a gameplay delta of 0 and
			// leaves the gameplay clock unchanged.
			myDeltaTime = value - myRealtimeSinceStartup;
			myRealtimeSinceStartup += myDeltaTime;

			if (IsPaused)
			{
				myGameplayDeltaTime = 0;
				return;
			}

			myGameplayDeltaTime = myDeltaTime * myMultForGameplay;
			myRealtimeSinceStartupForGameplay += myGameplayDeltaTime;
		}

		public static float GetGameplayMultiplier()
		{
			return myMultForGameplay;
		}

		public static void SetGameplayMultiplier(float value)
		{
			myMultForGameplay = value;
		}

		public static float DeltaTime
		{
			get { return myDeltaTime; }
		}

		public static float GameplayDeltaTime
		{
			get
			{
				// Checked again because a flag can be set after this frame's UpdateDeltaTime,
				// which zeroes the delta at once. Clearing a flag mid-frame still returns the
				// stored 0 until the next update.
				if (IsPaused) return 0;
				return myGameplayDeltaTime;
			}
		}

		public static float RealtimeSinceStartup
		{
			get { return myRealtimeSinceStartup; }
		}

		public static float RealtimeSinceStartupForGameplay
		{
			get { return myRealtimeSinceStartupForGameplay; }
		}

		/// <summary>
		/// This epoch is 08:00 UTC, so both Unix getters return 28800 seconds (28,800,000 ms) less
		/// than a count from midnight UTC.
		/// </summary>
		private static readonly System.DateTime epochStart = new System.DateTime(1970, 1, 1, 8, 0, 0, System.DateTimeKind.Utc);

		public static double GetUnixSeconds()
		{
			return (System.DateTime.UtcNow - epochStart).TotalSeconds;
		}

		public static double GetUnixMilliseconds()
		{
			return (System.DateTime.UtcNow - epochStart).TotalMilliseconds;
		}

		public static bool PauseByApplicationPause
		{
			get { return myPauseByApplicationPause; }
		}

		public static bool PauseByApplicationFocus
		{
			get { return myPauseByApplicationFocus; }
		}

		public static bool PauseByTutorial
		{
			get { return myPauseByTutorial; }
		}

		public static bool PauseBySystemTopWindow
		{
			get { return myPauseBySystemTopWindow; }
		}

		public static bool PauseByLevelLogic
		{
			get { return myPauseByLevelLogic; }
		}

		public static bool PauseByPauseWindow
		{
			get { return myPauseByPauseWindow; }
		}

		public static bool PauseByCheatManager
		{
			get { return myPauseByCheatManager; }
		}

		public static void SetPauseByApplicationPause(bool value)
		{
			GameContext.GetLogger(LogLevel.player)?.Log("blue",
				"setPauseByApplicationPause, " +
				"old value = " + myPauseByApplicationPause + ", " +
				"new value = " + value);

			// Setting the same value again logs but fires nothing. Clearing this flag resumes
			// gameplay only if every other flag is also clear.
			if (myPauseByApplicationPause != value)
			{
				myPauseByApplicationPause = value;
				GameplayPauseEvent.FireEvent();
			}
		}

		public static void SetPauseByApplicationFocus(bool value)
		{
			GameContext.GetLogger(LogLevel.player)?.Log("blue",
				"setPauseByApplicationFocus, " +
				"old value = " + myPauseByApplicationFocus + ", " +
				"new value = " + value);

			if (myPauseByApplicationFocus != value)
			{
				myPauseByApplicationFocus = value;
				GameplayPauseEvent.FireEvent();
			}
		}

		public static void SetPauseByTutorial(bool value)
		{
			GameContext.GetLogger(LogLevel.player)?.Log("blue",
				"setPauseByTutorial, " +
				"old value = " + myPauseByTutorial + ", " +
				"new value = " + value);

			if (myPauseByTutorial != value)
			{
				myPauseByTutorial = value;
				GameplayPauseEvent.FireEvent();
			}
		}

		public static void SetPauseBySystemTopWindow(bool value)
		{
			GameContext.GetLogger(LogLevel.player)?.Log("blue",
				"setPauseBySystemTopWindow, " +
				"old value = " + myPauseBySystemTopWindow + ", " +
				"new value = " + value);

			if (myPauseBySystemTopWindow != value)
			{
				myPauseBySystemTopWindow = value;
				GameplayPauseEvent.FireEvent();
			}
		}

		public static void SetPauseByLevelLogic(bool value)
		{
			GameContext.GetLogger(LogLevel.player)?.Log("blue",
				"setPauseByLevelLogic, " +
				"old value = " + myPauseByLevelLogic + ", " +
				"new value = " + value);

			if (myPauseByLevelLogic != value)
			{
				myPauseByLevelLogic = value;
				GameplayPauseEvent.FireEvent();
			}
		}

		public static void SetPauseByPauseWindow(bool value)
		{
			GameContext.GetLogger(LogLevel.player)?.Log("blue",
				"setPauseByPauseWindow, " +
				"old value = " + myPauseByPauseWindow + ", " +
				"new value = " + value);

			if (myPauseByPauseWindow != value)
			{
				myPauseByPauseWindow = value;
				GameplayPauseEvent.FireEvent();
			}
		}

		public static void SetPauseByCheatManager(bool value)
		{
			GameContext.GetLogger(LogLevel.player)?.Log("blue",
				"setPauseByCheatManager, " +
				"old value = " + myPauseByCheatManager + ", " +
				"new value = " + value);

			if (myPauseByCheatManager != value)
			{
				myPauseByCheatManager = value;
				GameplayPauseEvent.FireEvent();
			}
		}

		public static bool IsPaused
		{
			get
			{
				// A single set flag is enough to pause. Each flag is a plain boolean with no
				// count, so two callers sharing one flag share its state, and the first to clear
				// it clears it for both.
				return myPauseByApplicationPause ||
					   myPauseByApplicationFocus ||
					   myPauseByTutorial ||
					   myPauseBySystemTopWindow ||
					   myPauseByLevelLogic ||
					   myPauseByPauseWindow ||
					   myPauseByCheatManager;
			}
		}

		/// <summary>
		/// Logs at error level only the flags that are set, so nothing is printed when gameplay is
		/// not paused.
		/// </summary>
		public static void LogPauseFlags()
		{
			if (myPauseByApplicationPause) Debug.LogError("myPauseByApplicationPause = " + myPauseByApplicationPause);
			if (myPauseByApplicationFocus) Debug.LogError("myPauseByApplicationFocus = " + myPauseByApplicationFocus);
			if (myPauseByTutorial) Debug.LogError("myPauseByTutorial = " + myPauseByTutorial);
			if (myPauseBySystemTopWindow) Debug.LogError("myPauseBySystemTopWindow = " + myPauseBySystemTopWindow);
			if (myPauseByLevelLogic) Debug.LogError("myPauseByLevelLogic = " + myPauseByLevelLogic);
			if (myPauseByPauseWindow) Debug.LogError("myPauseByPauseWindow = " + myPauseByPauseWindow);
			if (myPauseByCheatManager) Debug.LogError("myPauseByCheatManager = " + myPauseByCheatManager);
		}

		/// <summary>
		/// True selects the gameplay delta, which is 0 while paused, and false selects the real
		/// delta.
		/// </summary>
		public static float GetDeltaTime(bool gameplayFlag)
		{
			if (gameplayFlag)
				return GameplayDeltaTime;
			else
				return DeltaTime;
		}

		/// <summary>
		/// True selects the gameplay clock, which is scaled and stops while paused, and false
		/// selects the real clock.
		/// </summary>
		public static float GetRealtimeSinceStartup(bool gameplayFlag)
		{
			if (gameplayFlag)
				return RealtimeSinceStartupForGameplay;
			else
				return RealtimeSinceStartup;
		}
	}
}
