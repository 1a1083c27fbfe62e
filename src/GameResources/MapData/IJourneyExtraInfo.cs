/*
 * A journey's details are plain values: money as GameData.MoneyValue, times of day and lengths as
 * Utils.Time, and tags and luggage as read-only or interface types.
 */
using System.Collections.ObjectModel;

namespace GameResources.MapData {
	/// <summary>
	/// A journey's details: transport, cost, length, departures and timing, tags and luggage.
	/// </summary>
	public interface IJourneyExtraInfo {
		string journeySet { get; }
		string name { get; }
		string transportType { get; }
		string initialTransportType { get; }
		string finalTransportType { get; }
		/// <summary>
		/// This distance is an int, while IJourneyInfo.surfaceDistance is a float.
		/// </summary>
		int distance { get; }
		int numberOfDays { get; }
		GameData.MoneyValue cost { get; }
		int departuresPerWeek { get; }
		Utils.Time arrivalTime { get; }
		Utils.Time departureTime { get; }
		bool isFlexiblyTimed { get; }
		Utils.Time duration { get; }
		ReadOnlyCollection<string> tags { get; }
		IJourneyLuggageInfo luggage { get; }
		string routeNameForUseInClues { get; }
		string transportCategory { get; }
	}
}
