namespace GameViews.Globe.Impl {
	/// <summary>
	/// What a city marker shows about the city, in falling priority: the player's current
	/// location, a destination the player can travel to, a city with a clue, or none of these.
	/// </summary>
	public enum CityState {
		Normal,
		AvailableDestination,
		CurrentLocation,
		HasClue,
	}
}
