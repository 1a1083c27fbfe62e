// Stand-in for Strobotnik's Google Universal Analytics: the instance records the screen names it is
// given, in the log. Nothing is sent anywhere.
using UnityEngine;

namespace Strobotnik.GUA
{
	public class Analytics : MonoBehaviour
	{
		public static Analytics Instance { get; private set; }

		void Awake()
		{
			Instance = this;
		}

		void OnDestroy()
		{
			if (Instance == this)
				Instance = null;
		}

		public static void changeScreen(string screenName)
		{
			if (GoogleAnalyticsHelper.analyticsEnabled)
				Debug.Log("Analytics: screen " + screenName);
		}
	}
}
