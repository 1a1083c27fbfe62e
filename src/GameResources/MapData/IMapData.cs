/*
 * Cities, journeys and journey types are kept in read-only dictionaries keyed by string, and
 * allJourneys and journeysForJourneySets give further views of the same journeys.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using UnityEngine;

namespace GameResources.MapData {
	/// <summary>
	/// The map: cities, journeys, journey types and transport groupings, loaded on a worker task.
	/// </summary>
	public interface IMapData {
		Task asyncLoadTask { get; }
		Utils.ReadOnlyDictionary<string, ReadOnlyCollection<string>> transportCategories { get; }
		Utils.ReadOnlyDictionary<string, IJourneyTypeInfo> journeyTypes { get; }
		Utils.ReadOnlyDictionary<string, ICityInfo> cities { get; }
		Utils.ReadOnlyDictionary<string, IJourneyInfo> journeys { get; }
		ReadOnlyCollection<IJourneyInfo> allJourneys { get; }
		Utils.ReadOnlyDictionary<string, ReadOnlyCollection<IJourneyInfo>> journeysForJourneySets { get; }
		IJourneyTypeInfo JourneyTypeForCondition(string condition);
		string TransportCategoryFromTransportType(string transportType);
		string TransportMediumFromTransportType(string transportType);
		/// <summary>
		/// Maps a transport type string to one of the three TransportSize values.
		/// </summary>
		TransportSize TransportSizeFromTransportType(string transportType);
		IJourneyInfo FindJourneyWhichFollowsRouteSections(IEnumerable<string> routeSectionNames);
		ICityInfo FindCityAtLocation(Vector2 location);
	}
}
