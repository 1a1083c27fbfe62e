using GameResources.MapData;

namespace GameViews.Globe {
	/// <summary>
	/// A journey line on the globe, read only.
	/// </summary>
	public interface IJourney {
	}

	/// <summary>
	/// A journey line whose state flags and distances the globe controller and the route reveal
	/// set. Implemented by Journey.
	/// </summary>
	public interface IJourneyMutable : IJourney {
		IJourneyInfo journeyInfo { get; set; }
		bool isGhost { get; set; }
		bool isSelectedGhost { get; set; }
		bool isSelectedGhostGroup { get; set; }
		bool isAvailable { get; set; }
		bool isAvailableNow { get; set; }
		bool isSelectedJourney { get; set; }
		bool isPartOfProjectedJourney { get; set; }
		float discoveredDistance { get; set; }
		float travelledDistance { get; set; }
	}
}
