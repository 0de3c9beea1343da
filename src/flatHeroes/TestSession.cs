/*
 * Calls GameStats.SaveStats whenever saveTimePeriod seconds of unscaled real time have passed
 * since Start or since the last save.
 */
using UnityEngine;

namespace flatHeroes
{
	public class TestSession : MonoBehaviour 
	{
		float lastTimeSaved;
		public float saveTimePeriod = 1800; // Save every 30 minutes

		// Use this for initialization
		void Start () 
		{
			lastTimeSaved = Time.realtimeSinceStartup;
		}
		

		void Update () 
		{
			if(Time.realtimeSinceStartup > saveTimePeriod + lastTimeSaved)
			{
				GameStats.SaveStats();
				lastTimeSaved = Time.realtimeSinceStartup;
			}
		}
	}
}
