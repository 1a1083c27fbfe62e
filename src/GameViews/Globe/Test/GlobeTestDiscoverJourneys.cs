/*
 * Test helper that, on its first Update, sets every journey's discovered distance to its full
 * surface distance and then disables itself, so it runs once.
 */
using UnityEngine;

namespace GameViews.Globe.Test
{
	public class GlobeTestDiscoverJourneys : MonoBehaviour {

		void Start () {
		}

		void Update () {
			DiscoverAllJourneys();
			enabled = false;
		}

		void DiscoverAllJourneys () {
			foreach ( var journey in globeView.journeyManager.mutableJourneys.Values ) {
				journey.discoveredDistance = journey.journeyInfo.surfaceDistance;
			}
		}

		static IGlobeView globeView { get { return Static.globeView; } }
	}
}
