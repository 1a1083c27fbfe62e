/*
 * Test helper that, at Start, starts the shared clock passing time at timeSpeed on the default
 * clock layer, doing nothing when no clock exists.
 */
using UnityEngine;
using GameData;

namespace GameViews.Globe.Test
{
	public class GlobeTestStartClock : MonoBehaviour {
		[Tooltip( "The speed at which the clock should be set to progress time (measured in real seconds per game hour)")]
		public	float		timeSpeed = 5.0f;		// seconds per hour

		void Start () {
			if ( clock != null ) {
				clock.PassTimeAtSpeed( timeSpeed, ClockLayer.Default );
			}
		}

		// Private
		static IMutableClock clock { get { return GameData.Static.clock; } }
	}
}
