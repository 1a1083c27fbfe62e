namespace GameResources.MapData {
	/// <summary>
	/// The price and size of extra luggage space on a journey.
	/// </summary>
	public interface IJourneyExtraLuggageInfo {
		GameData.MoneyValue cost { get; }
		int extraCapacity { get; }
	}
}
