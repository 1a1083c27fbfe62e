namespace GameResources.MapData {
	/// <summary>
	/// A journey condition (a tag of journeys) with its wording and health effect.
	/// </summary>
	public interface IJourneyTypeInfo {
		string condition { get; }
		string journeyAdjective { get; }
		string descriptiveAdjective { get; }
		string descriptiveNoun { get; }
		int healthMod { get; }
	}
}
