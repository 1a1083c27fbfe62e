namespace GameResources.MapData {
	/// <summary>
	/// The luggage a journey allows.
	/// </summary>
	public interface IJourneyLuggageInfo {
		int luggageSlots { get; }
		IJourneyExtraLuggageInfo extraLuggage { get; }
		bool hasLimitedLuggage { get; }
	}
}
