/*
 * Models a diverted journey in three segments. The first is the leading whole inter-city routes of
 * an existing journey up to the divert distance. The second is a generated join route that runs
 * from the start of the next route, along its points to the divert point, and on to the diversion
 * route's start or the target city. The third, which is optional, is a whole diversion journey.
 * Distance queries pick a segment by comparing against distanceToJoinRoute and
 * distanceToDiversionRoute. The initial journey, diversion route and target city are persisted by
 * name and looked up again in map data or in the CustomJourneyInfos registry. CustomJourneyInfos
 * keeps names unique by raising nameIndex.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using GameResources.MapData;
using Newtonsoft.Json;
using UnityEngine;
using Utils;
using Time = Utils.Time;

namespace GameData.Journeys
{
	/// <summary>
	/// Opt-in mode means only [JsonProperty] members are saved. diversionRoute and divertToCity
	/// come back through their name properties' setters.
	/// </summary>
	[JsonObject(MemberSerialization.OptIn)]
	public class CustomJourneyInfo : JourneyInfoBase, ICustomJourneyInfo
	{
		static IMapData mapData => GameResources.Static.mapData;
		static IJourneyData journeyData => Static.journeyData;
		static ICustomJourneyInfosMutable customJourneys => journeyData?.customJourneysMutable;
		
		/// <summary>
		/// Json.Net fills in the fields after this runs; until then _nameIndex holds its
		/// initializer value of 1.
		/// </summary>
		public CustomJourneyInfo() {} // Empty constructor for Json.Net

		/// <summary>
		/// The fields must be set before the two calls below. CalculateInitialRouteProperties reads
		/// initialJourney and divertAtDistance, and CreateConnectionRoute needs the prefix values
		/// that the first call computes. Assigning initialJourney stores only its name, so later
		/// reads depend on that name resolving.
		/// </summary>
		private CustomJourneyInfo(IJourneyInfo initialJourney, float divertAtDistance, IJourneyInfo diversionRoute, ICityInfo divertToCity)
		{
			if(divertToCity == null)
			{
				divertToCity = diversionRoute.destinationCity;
			}
			
			this.initialJourney = initialJourney;
			this.divertAtDistance = divertAtDistance;
			this.diversionRoute = diversionRoute;
			this.divertToCity = divertToCity;
			
			CalculateInitialRouteProperties();
			CreateConnectionRoute();
		}

		/// <summary>
		/// city may be null when divertRoute is given; in that case the constructor uses
		/// divertRoute's destination.
		/// </summary>
		public static IJourneyInfo CreateDivertedJourney(IJourneyInfo originalJourney, ICityInfo city,
			float divertAtDistance, IJourneyInfo divertRoute)
		{
			var divertedJourney = new CustomJourneyInfo(originalJourney, divertAtDistance, divertRoute, city);
			customJourneys.AddCustomJourney(divertedJourney);
			
			return divertedJourney;
		}
		
		#region Json / IJourneyInfo
		[JsonProperty] private string initialJourneyName;
		[JsonProperty] private float divertAtDistance;
		[JsonProperty] private float distanceToJoinRoute;
		[JsonProperty] private int numInitialInterCityRoutesUsed;
		[JsonProperty] private InterCityRoute joinRoute;
		private IJourneyInfo diversionRoute;
		private ICityInfo divertToCity;
		[JsonProperty] private string diversionRouteName
		{
			get => diversionRoute?.name;
			set => diversionRoute = value != null ? mapData.journeys[value] : null;
		}
		[JsonProperty] private string divertToCityName
		{
			get => divertToCity.name;
			set => divertToCity = mapData.cities[value];
		}
		/// <summary>
		/// name adds a suffix only when this is above 1. A first duplicate therefore raises it from
		/// 1 to 2 and is shown as "(2)".
		/// </summary>
		[JsonProperty] private uint _nameIndex = 1;
		#endregion

		#region Creating custom route
		/// <summary>
		/// Counts the whole leading routes that fit within divertAtDistance. Example: routes of
		/// 100, 50 and 80 with a divert distance of 170 give cumulative totals of 100 and 150,
		/// which are kept, then 230, which stops the loop. That leaves distanceToJoinRoute at 150
		/// and two routes used. A route that ends exactly at the divert distance is still used
		/// because the test is strict.
		/// </summary>
		private void CalculateInitialRouteProperties()
		{
			var interCityRoutesOnInitialJourney = initialJourney.interCityRoutes;
			var numInterCityRoutesOnInitialJourney = interCityRoutesOnInitialJourney.Count;
			distanceToJoinRoute = 0;
			numInitialInterCityRoutesUsed = 0;
			for(var interCityRouteI = 0; interCityRouteI < numInterCityRoutesOnInitialJourney; interCityRouteI++)
			{
				var interCityRoute = interCityRoutesOnInitialJourney[interCityRouteI];
				var newDistance = distanceToJoinRoute + interCityRoute.surfaceDistance;
				if(newDistance > divertAtDistance)
				{
					break;
				}
				
				distanceToJoinRoute = newDistance;
				numInitialInterCityRoutesUsed = interCityRouteI + 1;
			}
		}
		
		/// <summary>
		/// Continuing the example, distanceToDivert is 170 - 150 = 20 into the third route. When
		/// every initial route has been used, the point list holds only the destination city's
		/// location, so the loop does not run.
		/// </summary>
		private void CreateConnectionRoute()
		{
			var distanceToDivert = divertAtDistance - distanceToJoinRoute;
			var interCityRoutesOnInitialJourney = initialJourney.interCityRoutes;
			var nextInitialInterCityRoute = numInitialInterCityRoutesUsed < interCityRoutesOnInitialJourney.Count
				? interCityRoutesOnInitialJourney[numInitialInterCityRoutesUsed]
				: null;
			var joinCity = nextInitialInterCityRoute != null 
				? nextInitialInterCityRoute.startCity 
				: initialJourney.destinationCity;
			joinRoute = new InterCityRoute(joinCity);
			var nextInitialInterCityRoutePoints = nextInitialInterCityRoute != null
				? (IList<Vector2>)nextInitialInterCityRoute.routePoints
				: new List<Vector2> { joinCity.location };
			
			// NOTE: Assuming each route has at least two route points
			var lastRoutePoint = nextInitialInterCityRoutePoints[0];
			joinRoute.AddRoutePoint(lastRoutePoint);
			var distanceSoFar = 0f;
			for(var routePointI = 1; routePointI < nextInitialInterCityRoutePoints.Count; routePointI++)
			{
				var currentRoutePoint = nextInitialInterCityRoutePoints[routePointI];
				var distanceBetweenRoutePoints = GlobeMaths.SurfaceDistanceBetweenCoordinates(lastRoutePoint, currentRoutePoint);
				var newDistanceSoFar = distanceSoFar + distanceBetweenRoutePoints;
				// This is the segment that reaches distanceToDivert. An interpolated point between
				// its ends is added and the walk stops, so the join route follows the initial
				// route only as far as the divert point.
				if(newDistanceSoFar >= distanceToDivert)
				{
					var lerp = Maths.ConvertBetweenRanges(distanceToDivert, distanceSoFar, newDistanceSoFar, 0, 1);
					var divertRoutePoint = GlobeMaths.LerpCoordinates(lastRoutePoint, currentRoutePoint, lerp);
					joinRoute.AddRoutePoint(divertRoutePoint);
					break;
				}
				joinRoute.AddRoutePoint(currentRoutePoint);
				
				distanceSoFar = newDistanceSoFar;
				lastRoutePoint = currentRoutePoint;
			}
			
			// The join route ends where the diversion journey starts, or at the target city when
			// there is no diversion route.
			var joinRouteEndCity = diversionRoute != null ? diversionRoute.startCity : divertToCity;
			joinRoute.CompleteRoute(joinRouteEndCity, addImplicitJoin: true);
		}
		#endregion
		
		/// <summary>
		/// The distance along the whole journey at which the diversion route begins.
		/// </summary>
		private float distanceToDiversionRoute => distanceToJoinRoute + joinRoute.surfaceDistance;
		
		public string name
		{
			get
			{
				// Example: "Custom A diverted to C", or "Custom A diverted to C(2)" once the
				// registry has raised nameIndex to 2.
				var ret = "Custom " + initialJourney.startCity.name + " diverted to " + divertToCity.name;
				if(nameIndex > 1)
				{
					ret += "(" + nameIndex.ToString() + ")";
				}
				return ret;
			}
		}
		public uint nameIndex
		{ get => _nameIndex; set => _nameIndex = value; }
		public string routeName => initialJourney.routeName;
		public string displayName => initialJourney.startCity.displayName + " to " + divertToCity.displayName;
		public override ICityInfo startCity => initialJourney.startCity;
		public override ICityInfo destinationCity => divertToCity;
		public ReadOnlyCollection<IViaCityInfo> viaCities => initialJourney.viaCities;
		/// <summary>
		/// Lists the start city of each route used from the initial journey, then the join route's
		/// start city, then either the diversion journey's cities or the target city. The list is
		/// rebuilt on every access.
		/// </summary>
		public ReadOnlyCollection<ICityInfo> citiesOnJourney
		{
			get
			{
				var initialInterCityRoutes = initialJourney.interCityRoutes;
				var citiesOnJourney = new List<ICityInfo>();
				for(var cityI = 0; cityI < numInitialInterCityRoutesUsed; cityI++)
				{
					citiesOnJourney.Add(initialInterCityRoutes[cityI].startCity);
				}
				citiesOnJourney.Add(joinRoute.startCity);
				if(diversionRoute != null)
				{
					citiesOnJourney.AddRange(diversionRoute.citiesOnJourney);
				}
				else
				{
					citiesOnJourney.Add(divertToCity);
				}
				
				return citiesOnJourney.AsReadOnly();
			}
		}
		public string timetableVariable => initialJourney.timetableVariable;
		public IJourneyExtraInfo info => initialJourney?.info;
		public float surfaceDistance
		{
			get
			{
				var joinRouteDistance = joinRoute.surfaceDistance;
				var diversionRouteDistance = diversionRoute != null ? diversionRoute.surfaceDistance : 0;
				// Max keeps the total from falling below divertAtDistance, for example when the
				// divert point lies beyond the end of the initial journey.
				return Mathf.Max(distanceToJoinRoute + joinRouteDistance + diversionRouteDistance, divertAtDistance);
			}
		}

		/// <summary>
		/// Example with distanceToJoinRoute 150 and a join route of 40: distance 100 uses the
		/// initial journey; 170 uses the join route at 20; 200 uses the diversion route at 10.
		/// Without a diversion route, anything past 190 returns the destination city's location.
		/// </summary>
		public Vector2 GetCoordinatesAtDistance(float distance)
		{
			if(distance <= distanceToJoinRoute)
			{
				if(initialJourney == null)
				{
					throw new Exception("Custom journey \"" + name + "\" could not find initialJourney \"" + (initialJourneyName ?? "null") + "\"");
				}
				return initialJourney.GetCoordinatesAtDistance(distance);
			}
			var distanceAfterDiversion = distance - distanceToJoinRoute;
			var joinRouteDistance = joinRoute.surfaceDistance;
			if(distanceAfterDiversion <= joinRouteDistance)
			{
				if(joinRoute == null)
				{
					throw new Exception("Custom journey \"" + name + "\" has no join route");
				}
				return joinRoute.GetCoordinatesAtDistance(distanceAfterDiversion);
			}
			if(diversionRoute != null)
			{
				var distanceAfterJoin = distanceAfterDiversion - joinRouteDistance;
				if(diversionRoute == null)
				{
					throw new Exception("Custom journey \"" + name + "\" could not find diversionRoute \"" + (diversionRouteName ?? "null") + "\"");
				}
				return diversionRoute.GetCoordinatesAtDistance(distanceAfterJoin);
			}
			
			if(destinationCity == null)
			{
				throw new Exception("Custom journey \"" + name + "\" could not find destinationCity \"" + (divertToCityName ?? "null") + "\"");
			}
			return destinationCity.location;
		}

		/// <summary>
		/// A city that the initial journey reaches within the kept prefix returns that distance.
		/// float.MaxValue from the initial journey is larger than the prefix, so it falls through
		/// to the later checks. Cities on the diversion route are offset by
		/// distanceToDiversionRoute.
		/// </summary>
		public float DistanceRequiredToHit(ICityInfo city)
		{
			var distanceToHitCityOnInitialJourney = initialJourney.DistanceRequiredToHit(city);
			if(distanceToHitCityOnInitialJourney <= distanceToJoinRoute)
			{
				return distanceToHitCityOnInitialJourney;
			}
			if(joinRoute.endCity == city)
			{
				return distanceToDiversionRoute;
			}
			if(diversionRoute != null)
			{
				return distanceToDiversionRoute + diversionRoute.DistanceRequiredToHit(city);
			}
			return float.MaxValue;
		}

		public float HeadingDirectionAtDistance(float distanceCovered)
		{
			if(distanceCovered <= distanceToJoinRoute)
			{
				return initialJourney.HeadingDirectionAtDistance(distanceCovered);
			}
			// Without a diversion route, the join route answers for every distance past the
			// prefix.
			if(distanceCovered <= distanceToDiversionRoute || diversionRoute == null)
			{
				return joinRoute.HeadingDirectionAtDistance(distanceCovered - distanceToJoinRoute);
			}
			return diversionRoute.HeadingDirectionAtDistance(distanceCovered - distanceToDiversionRoute);
		}
		
		/// <summary>
		/// Rebuilt on every access from the used prefix routes, the join route and the diversion
		/// journey's routes, in travel order.
		/// </summary>
		public ReadOnlyCollection<InterCityRoute> interCityRoutes
		{
			get
			{
				var initialInterCityRoutes = initialJourney.interCityRoutes;
				var interCityRoutes = new List<InterCityRoute>();
				for(var interCityRouteI = 0; interCityRouteI < numInitialInterCityRoutesUsed; interCityRouteI++)
				{
					interCityRoutes.Add(initialInterCityRoutes[interCityRouteI]);
				}
				interCityRoutes.Add(joinRoute);
				if(diversionRoute != null)
				{
					interCityRoutes.AddRange(diversionRoute.interCityRoutes);
				}
				
				return interCityRoutes.AsReadOnly();
			}
		}
		
		public IEnumerable<RouteSectionData> routeSectionDatas => null;
		
		/// <summary>
		/// Resolved from the name on every read: map data is checked first, then the custom
		/// registry, so a diverted journey can start from another custom journey. The setter stores
		/// only the name.
		/// </summary>
		private IJourneyInfo initialJourney
		{
			get => initialJourneyName != null
				? mapData.journeys.GetOrDefault(initialJourneyName) ?? customJourneys.GetJourneyWithName(initialJourneyName)
				: null;
			set => initialJourneyName = value != null ? value.name : null;
		}
		
		public Time TimeOfContentOnDay(int dayNumber) => initialJourney.TimeOfContentOnDay(dayNumber);
		public ICityInfo CityToHitOnDay(int dayNumber) => initialJourney.CityToHitOnDay(dayNumber);
		public Time TimeToHitCityFromJourneyStart(ICityInfo city) => initialJourney.TimeToHitCityFromJourneyStart(city);
		public bool       unspecificallyNamed            => initialJourney.unspecificallyNamed;
		public bool       notClued                       => initialJourney.notClued;
		public int        numCompletionsNeededToUnlock   => initialJourney.numCompletionsNeededToUnlock;
		public bool       existsInPlaythrough            => initialJourney.existsInPlaythrough;
		public string     unlockVariable                 => initialJourney.unlockVariable;
		public string     lockVariable                   => initialJourney.lockVariable;
		public string     listedInTimetableVariable      => initialJourney.listedInTimetableVariable;
		public string     bribeFreeVariable              => initialJourney.bribeFreeVariable;
		public string     makeFreeVariable               => initialJourney.makeFreeVariable;
		public string     storyKnot                      => initialJourney.storyKnot;
		public string     departKnot                     => initialJourney.departKnot;
		public bool       providesNewspaper              => initialJourney.providesNewspaper;
		public int        speed                          => initialJourney.speed;
		public bool       isFast                         => initialJourney.isFast;
		public bool       isSlow                         => initialJourney.isSlow;
		public bool       hasLimitedLuggage              => initialJourney.hasLimitedLuggage;
		public bool       isRoughGoing                   => initialJourney.isRoughGoing;
		public bool       isCustom                       => true;
		public MoneyValue pricePerDay                    => initialJourney.pricePerDay;
		public bool       isCheap                        => initialJourney.isCheap;
		public bool       isExpensive                    => initialJourney.isExpensive;
		public string     SubstituteWord(string substitutedWord) => initialJourney.SubstituteWord(substitutedWord);

		/// <summary>
		/// Concatenates each route's points in interCityRoutes order into a new list.
		/// </summary>
		public IList<Vector2> journeyPoints
		{
			get
			{
				IList<Vector2> ret = new List<Vector2>();
				foreach(var interCityRoute in interCityRoutes)
				{
					ret.AddRange(interCityRoute.routePoints);
				}
				return ret;
			}
		}
		
		public IJourneyInfo CreateDivertedJourneyTo(ICityInfo city, float divertAtDistance, IJourneyInfo divertRoute)
		{
			return null;
		}
	}

	/// <summary>
	/// Holds custom journeys keyed by their current name.
	/// </summary>
	public class CustomJourneyInfos : ICustomJourneyInfosMutable
	{
		private IDictionary<string, IJourneyInfo> _customJourneys = new Dictionary<string, IJourneyInfo>();
		public IDictionary<string, IJourneyInfo> customJourneys => _customJourneys.AsReadOnly();

		public void Reset()
		{
			_customJourneys.Clear();
		}

		/// <summary>
		/// The cast means only ICustomJourneyInfo journeys can be added. name depends on nameIndex,
		/// so each increment produces a new key; the loop stops at the first key not yet in use.
		/// Example: adding a second "Custom A diverted to C" raises nameIndex from 1 to 2.
		/// </summary>
		public void AddCustomJourney(IJourneyInfo journey)
		{
			var customJourneyInfo = (ICustomJourneyInfo)journey;
			while(_customJourneys.ContainsKey(customJourneyInfo.name))
			{
				customJourneyInfo.nameIndex++;
			}
			_customJourneys[customJourneyInfo.name] = journey;
		}

		/// <summary>
		/// CustomJourneyInfo.initialJourney falls back to this lookup when a name is not found in
		/// map data.
		/// </summary>
		public IJourneyInfo GetJourneyWithName(string name)
		{
			return customJourneys.GetOrDefault(name);
		}
	}
}
