/*
 * Measures real time between Start and Stop with Unity's realtimeSinceStartup. GetElapsed returns
 * the last measured span, or zero before any Stop.
 */
namespace App
{
	using UnityEngine;

	public class PerfTimer
	{
		private readonly string	myName;
		private float			myTimeStart;
		private float			myTimeStop;
		private float			myTimeDiff;

		public PerfTimer(string name)
		{
			myName = name;
		}
		public void Start()
		{
			myTimeStart = Time.realtimeSinceStartup;
		}

		public float GetElapsed()
		{
			return myTimeDiff;
		}

		public float Stop()
		{
			myTimeStop = Time.realtimeSinceStartup;
			myTimeDiff = myTimeStop - myTimeStart;
			return myTimeDiff;
		}

		public float StopAndLog(string log)
		{
			myTimeStop = Time.realtimeSinceStartup;
			myTimeDiff = myTimeStop - myTimeStart;
			Debug.Log(myName + " : " + log + " : " + myTimeDiff);
			// Restarts from the stop time, so repeated calls log consecutive laps.
			myTimeStart = myTimeStop;
			return myTimeDiff;
		}
	}
}
