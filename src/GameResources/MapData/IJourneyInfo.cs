/*
 * A journey joins startCity to destinationCity and exposes its path as points and route sections,
 * so a position can be looked up by distance travelled or by day; details such as cost and
 * transport are in the IJourneyExtraInfo returned by info.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine;

namespace GameResources.MapData {
	/// <summary>
	/// One journey between two cities (possibly through via cities): its route on the globe,
	/// schedule, story knots, unlock rules and derived speed and price flags.
	/// </summary>
	public interface IJourneyInfo {
		string name { get; }
		string routeName { get; }
		string displayName { get; }
		ICityInfo startCity { get; }
		ICityInfo destinationCity { get; }
		bool crossesDateLine { get; }
		ReadOnlyCollection<IViaCityInfo> viaCities { get; }
		/// <summary>
		/// Holds ICityInfo objects, while viaCities holds IViaCityInfo entries that pair each stop
		/// with its day, hour and distance.
		/// </summary>
		ReadOnlyCollection<ICityInfo> citiesOnJourney { get; }
		string timetableVariable { get; }
		IJourneyExtraInfo info { get; }
		float surfaceDistance { get; }
		/// <summary>
		/// Takes a float distance, as HeadingDirectionAtDistance does; surfaceDistance is the
		/// journey's total, and DistanceRequiredToHit returns a float for a given city.
		/// </summary>
		Vector2 GetCoordinatesAtDistance(float distance);
		float DistanceRequiredToHit(ICityInfo city);
		float HeadingDirectionAtDistance(float distance);
		ReadOnlyCollection<InterCityRoute> interCityRoutes { get; }
		IEnumerable<RouteSectionData> routeSectionDatas { get; }
		Utils.Time TimeOfContentOnDay(int dayNumber);
		ICityInfo CityToHitOnDay(int dayNumber);
		Utils.Time TimeToHitCityFromJourneyStart(ICityInfo city);
		bool unspecificallyNamed { get; }
		bool notClued { get; }
		int numCompletionsNeededToUnlock { get; }
		bool existsInPlaythrough { get; }
		string unlockVariable { get; }
		string lockVariable { get; }
		string listedInTimetableVariable { get; }
		string bribeFreeVariable { get; }
		string makeFreeVariable { get; }
		string storyKnot { get; }
		string departKnot { get; }
		bool providesNewspaper { get; }
		int speed { get; }
		bool isFast { get; }
		bool isSlow { get; }
		bool hasLimitedLuggage { get; }
		bool isRoughGoing { get; }
		bool isCustom { get; }
		GameData.MoneyValue pricePerDay { get; }
		bool isCheap { get; }
		bool isExpensive { get; }
		string SubstituteWord(string substitutedWord);
		IList<Vector2> journeyPoints { get; }
	}
}
