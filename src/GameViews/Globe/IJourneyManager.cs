using System.Collections.Generic;
using GameData.Journeys;
using GameResources.MapData;

namespace GameViews.Globe {
	/// <summary>
	/// The journey lines on the globe, one per journey of the map, plus the custom journeys.
	/// Implemented by JourneyManager.
	/// </summary>
	public interface IJourneyManager {
		IDictionary<IJourneyInfo, IJourneyMutable> mutableJourneys { get; }
		ICustomJourneyManagerMutable customJourneyManagerMutable { get; set; }
	}
}
