namespace GameResources.MapData {
	/// <summary>
	/// Size class of a transport type ("huge" and "small" in the map data; anything else is Normal).
	/// </summary>
	public enum TransportSize {
		Normal,
		Huge,
		Small,
	}
}
