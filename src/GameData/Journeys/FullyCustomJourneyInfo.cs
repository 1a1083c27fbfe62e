/*
 * Builds a journey straight from caller-supplied map points between two cities and wraps them in a
 * single InterCityRoute. CreateFullyCustomJourney constructs the journey and then adds it to the
 * shared custom-journey registry, which may raise nameIndex until name is unique. Geometry queries
 * such as distance, coordinates, heading and points are forwarded to that one route. Timetable,
 * story, unlock and pricing members return fixed neutral values: null, false, zero or
 * Time.maxValue.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using GameResources.MapData;
using UnityEngine;
using Utils;
using Time = Utils.Time;

namespace GameData.Journeys
{
	public class FullyCustomJourneyInfo : JourneyInfoBase, ICustomJourneyInfo
	{
		static IJourneyData journeyData => Static.journeyData;
		static ICustomJourneyInfosMutable customJourneys => journeyData?.customJourneysMutable;
		private InterCityRoute _interCityRoute;

		/// <summary>
		/// Registration has to come after construction, because the registry keys journeys by name
		/// and name needs both cities from the completed route.
		/// </summary>
		public static IJourneyInfo CreateFullyCustomJourney(ICityInfo startCity, ICityInfo endCity, IList<Vector2> routePoints)
		{
			var fullyCustomJourney = new FullyCustomJourneyInfo(startCity, endCity, routePoints);
			customJourneys.AddCustomJourney(fullyCustomJourney);
			
			return fullyCustomJourney;
		}
		
		/// <summary>
		/// The points are added in the given order between the start city and CompleteRoute. This
		/// route passes addImplicitJoin false, whereas the diverted journey's join route passes
		/// true.
		/// </summary>
		public FullyCustomJourneyInfo(ICityInfo startCity, ICityInfo endCity, IList<Vector2> routePoints)
		{
			_interCityRoute = new InterCityRoute(startCity);
			foreach(var routePoint in routePoints)
			{
				_interCityRoute.AddRoutePoint(routePoint);
			}
			_interCityRoute.CompleteRoute(endCity, addImplicitJoin: false);
		}

		/// <summary>
		/// With nameIndex 0 this gives "FullyCustom_Custom route from A to B". The first collision
		/// in the registry raises nameIndex to 1, which gives "...B(1)".
		/// </summary>
		public string name => "FullyCustom_" + routeName + (nameIndex > 0 ? "(" + nameIndex.ToString() + ")" : "");
		public uint nameIndex { get; set; }
		public string routeName => "Custom route from " + startCity.name + " to " + destinationCity.name;
		public string displayName => routeName;
		public override ICityInfo startCity => _interCityRoute.startCity;
		public override ICityInfo destinationCity => _interCityRoute.endCity;
		/// <summary>
		/// A new collection is built on every access; the city list always holds exactly the start
		/// and destination cities.
		/// </summary>
		public ReadOnlyCollection<IViaCityInfo> viaCities => new List<IViaCityInfo>().AsReadOnly();
		public ReadOnlyCollection<ICityInfo> citiesOnJourney => new List<ICityInfo>{startCity, destinationCity}.AsReadOnly();
		public string timetableVariable => null;
		public IJourneyExtraInfo info => null;
		public float surfaceDistance => _interCityRoute.surfaceDistance;
		public Vector2 GetCoordinatesAtDistance(float distance) => _interCityRoute.GetCoordinatesAtDistance(distance);

		/// <summary>
		/// Only the two end cities are known here, and they are matched by reference. Any other
		/// city returns float.MaxValue, so it compares as farther than any real distance.
		/// </summary>
		public float DistanceRequiredToHit(ICityInfo city)
		{
			if(city == startCity)
			{
				return 0;
			}
			if(city == destinationCity)
			{
				return surfaceDistance;
			}
			return float.MaxValue;
		}
		
		public float HeadingDirectionAtDistance(float distanceCovered) => _interCityRoute.HeadingDirectionAtDistance(distanceCovered);
		
		public ReadOnlyCollection<InterCityRoute> interCityRoutes => new List<InterCityRoute>{_interCityRoute}.AsReadOnly();
		public IEnumerable<RouteSectionData> routeSectionDatas => null;
		/// <summary>
		/// These defaults stand in for timetable and story data, which a fully custom journey does
		/// not have.
		/// </summary>
		public Time TimeOfContentOnDay(int dayNumber) => Time.maxValue;
		public ICityInfo CityToHitOnDay(int dayNumber) => null;
		public Time TimeToHitCityFromJourneyStart(ICityInfo city) => null;
		public bool unspecificallyNamed          => false;
		public bool notClued                     => false;
		public int  numCompletionsNeededToUnlock => 0;
		public bool existsInPlaythrough          => false;
		public string unlockVariable              => null;
		public string lockVariable                => null;
		public string listedInTimetableVariable   => null;
		public string bribeFreeVariable           => null;
		public string makeFreeVariable            => null;
		public string storyKnot                   => null;
		public string departKnot                  => null;
		public bool providesNewspaper => false;
		public int  speed                      => 0;
		public bool isFast                     => false;
		public bool isSlow                     => false;
		public bool hasLimitedLuggage          => false;
		public bool isRoughGoing               => false;
		public bool isCustom                   => true;
		public MoneyValue pricePerDay          => MoneyValue.zero;
		public bool       isCheap              => false;
		public bool       isExpensive          => false;
		public string     SubstituteWord(string substitutedWord) => substitutedWord;
		public IList<Vector2> journeyPoints => _interCityRoute.routePoints;
	}
}
