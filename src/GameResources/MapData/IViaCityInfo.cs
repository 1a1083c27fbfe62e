namespace GameResources.MapData {
	/// <summary>
	/// A stop on a journey: the city, the day and hour it is reached, and the distance to it from
	/// the journey's start.
	/// </summary>
	public interface IViaCityInfo {
		ICityInfo viaCity { get; }
		int onDay { get; }
		int hourOfDay { get; }
		float surfaceDistance { get; }
	}
}
