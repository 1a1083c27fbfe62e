namespace GameResources.MapData {
	/// <summary>
	/// The tag lists of the map data.
	/// </summary>
	public interface ITags {
	}
}
