/*
 * Sends custom analytics events through a single static helper.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.Analytics;

public class UnityAnalyticsIntegration : MonoBehaviour 
{
	void Start () {	

	}

	/// <summary>
	/// Logs the event name to the console, then passes the name and data unchanged to Unity
	/// Analytics.
	/// </summary>
	public static void CustomEvent(string name, Dictionary<string, object> data) {
		Debug.Log("Custom event: " + name);
    	Analytics.CustomEvent(name, data);
	}
}
