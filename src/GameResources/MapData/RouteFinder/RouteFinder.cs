/*
 * Finds the earliest-arriving route from a start city and day to an end city, and keeps the best
 * route found to each city it reaches; RouteTo and bestRoute read these results. The constructor
 * runs the whole search, so a RouteFinder is complete once it is built. The search goes in rounds:
 * each round takes the cities whose best route improved in the previous round, tries their
 * outbound journeys, and estimates the waiting delay and travel time for each. It stores a route
 * to the destination whenever that route arrives on an earlier day. Callbacks in InitData supply
 * sailing schedules and say which journeys have specific information; where these are null or
 * report no information, timings are estimated and the route is marked approximated. Once the end
 * city is reached, its arrival day cuts off any candidate arriving on that day or later.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections;

using GameData;
using GameData.Clues;
using Static = GameData.Static;
using Utils;



namespace GameResources.MapData.RouteFinder
{
	public class RouteFinder
	{
		public struct InitData
		{
			public ICityInfo startCity;
			public ICityInfo endCity;
			public int startDayNumber;

			/// <summary>
			/// Kept in InitData and copied into WorkingData alongside visibleJourneys and the
			/// callbacks.
			/// </summary>
			public IDictionary< ICityInfo, IList< GameData.Clues.Clue > > knownClues;

			/// <summary>
			/// When null, every outbound journey of a city is considered. Otherwise only journeys
			/// in this collection are considered.
			/// </summary>
			public ICollection< IJourneyInfo > visibleJourneys;
			public int playthroughIndex;


			/// <summary>
			/// When null, no journey counts as having specific information, so delays and durations
			/// fall back to estimates.
			/// </summary>
			public Func< IJourneyInfo, bool > isSpecificInformationAvailableForJourneyCallback;
			public Func< IJourneyInfo, int > daysUntilNextSailingAboardStartJourneyCallback;
			public Func< Time, IJourneyInfo, int > daysUntilNextSailingAfterCallback;


			/// <summary>
			/// Setting this callback is what turns on avoidance of visited cities.
			/// </summary>
			public Func< ICityInfo, bool > haveVisitedCityCallback;
			public bool avoidVisitedCities { get { return haveVisitedCityCallback != null; } }

			/// <summary>
			/// Requires both cities, plus a non-negative start day and playthrough index.
			/// </summary>
			public bool GetIsValid()
			{
				return startCity != null &&
					   endCity != null &&
					   startDayNumber >= 0 &&
					   playthroughIndex >= 0 &&
					   ( avoidVisitedCities == false || haveVisitedCityCallback != null );
			}

			public override string ToString()
			{
				return string.Format("InitData: startCity: {0}, endCity: {1}, startDayNumber: {2}, visibleJourneys:{3}, playthroughIndex:{4}, avoidVisitedCities:{5}, haveVisitedCityCallback:{6}", startCity, endCity, startDayNumber, visibleJourneys, playthroughIndex, avoidVisitedCities, haveVisitedCityCallback) ;
			}
		};

		public ICityInfo startCity { get { return _startCity; } }
		public int startDayNumber{ get { return _startDayNumber; } }
		public ICityInfo endCity { get { return _endCity; } }

		/// <summary>
		/// Returns null for a city the search never reached.
		/// </summary>
		public ComputedRoute RouteTo( ICityInfo city )
		{
			return _bestRouteToCity.GetOrDefault( city );
		}
		public ComputedRoute bestRoute
		{
			get
			{
				return _bestRouteToCity.GetOrDefault( endCity );
			}
		}

		private ICityInfo _startCity;
		private ICityInfo _endCity;
		private int _startDayNumber;
		private Dictionary< ICityInfo, ComputedRoute > _bestRouteToCity = new Dictionary<ICityInfo, ComputedRoute>();
		/// <summary>
		/// Search results are computed here, before the constructor returns.
		/// </summary>
		public RouteFinder ( InitData initData)
		{
			_startCity = initData.startCity;
			_endCity = initData.endCity;
			_startDayNumber = initData.startDayNumber;

			WorkingData workingData = new WorkingData( initData );
			CalculateBestRoute( workingData );
		}

		/// <summary>
		/// Uses no journey filter and no callbacks, so every journey not leaving the start city is
		/// timed by estimate. The city named "London" in the static map data is the destination.
		/// </summary>
		public static RouteFinder CreateGlobalRouteFinderFromCity( ICityInfo city )
		{
			return new RouteFinder( new InitData { startCity = city, startDayNumber = 0, endCity = Static.mapData.cities["London"] } );
		}

		public static RouteFinder InitUsingTheoreticalInformationWithStartingCity( ICityInfo startingCity, ICityInfo endingCity )
		{
			return new RouteFinder( new InitData { startCity = startingCity, startDayNumber = 0, endCity = endingCity, knownClues = null } );
		}

		public static RouteFinder CreateUsingGenerousInformation( ICityInfo startCity, ICityInfo endCity, int dayNumber )
		{
			return new RouteFinder( new InitData { startCity = startCity, startDayNumber = dayNumber, endCity = endCity, knownClues = null} );
		}

		private void CalculateBestRoute( WorkingData workingData )
		{
			RouteFinderLog("****** Starting search for route from " + startCity.name + " to " + endCity.name + "....");

			// May be null, in which case no filtering is done below.
			ICollection< IJourneyInfo > availableJourneys = workingData.visibleJourneys;

			// Seeds the table so the lookup at the top of each expansion succeeds. A city is only
			// queued after a route to it has been stored, so every pending city has an entry.
			_bestRouteToCity[ startCity ] = ComputedRoute.CreateWithStartingCityOnDay( startCity, startDayNumber );

			List<ICityInfo> pendingCities = new List<ICityInfo>{ startCity };
			// Stays at int.MaxValue until the end city is first reached, so nothing is pruned
			// before then.
			int shortestJourneyTime = int.MaxValue;

			while( pendingCities.Count > 0 )
			{
				List<ICityInfo> newPendingCities = new List<ICityInfo>();

				foreach( ICityInfo consideredCity in pendingCities )
                {
					// Copies the city's journeys into a new list so the sort below does not
					// reorder the city's own collection.
					List< IJourneyInfo > outboundJourneys = new List< IJourneyInfo>( consideredCity.outboundJourneys );
					//Limit to only the journeys that we know about
					if( availableJourneys != null )
						{outboundJourneys = outboundJourneys.Intersect( availableJourneys ).ToList();}


					// Sorting by name fixes the order journeys are tried. Because a new route must
					// be strictly earlier to replace an existing one, ties go to the journey whose
					// name sorts first.
					outboundJourneys.Sort( (IJourneyInfo lhs, IJourneyInfo rhs) => { return lhs.name.CompareTo( rhs.name ); } );


					// The route is read when the city is expanded, not when it was queued. If a
					// later expansion in the same round improved it, the improved route is used.
					ComputedRoute routeToCity = _bestRouteToCity[ consideredCity ];
					int cityArrivalDayNumber = routeToCity.arrivalDayNumber;

					if( cityArrivalDayNumber >= shortestJourneyTime )
					{
						RouteFinderLog("Route to " + consideredCity.name + " is too slow after all!");
						continue;
					}
                    RouteFinderLog("Looking at routes from " + consideredCity.name + " on day " + cityArrivalDayNumber + "...");
					foreach( IJourneyInfo journey in outboundJourneys )
					{
						ICityInfo arrivalCity = journey.destinationCity;
						
						// Returns a time of day: zero for the starting stage, 16 hours when there
						// is no specific information, otherwise the journey's listed arrival time.
						// It is added to the day the city was reached.
						Time previousJourneyArrivalTime = EstimateArrivalTimeOf( workingData, routeToCity.lastJourney );
						RouteTiming timing = EstimateTimingForJourney( workingData, Time.ForDays( cityArrivalDayNumber ) + previousJourneyArrivalTime, journey );

						// The arrival day is the day the city was reached plus the delay and the
						// duration, converted to whole days. For example, day 5 plus a 1-day delay
						// and a 4-day trip gives day 10.
						int arrivalDayIndex = (int)((Time.ForDays( cityArrivalDayNumber ) + timing.delay + timing.duration).days);

						if( journey.existsInPlaythrough == false )
						{
							RouteFinderLog( "Journey to " + arrivalCity.name + " is too slow (arriving on day " + arrivalDayIndex + ")" );
							continue;
						}

						// Skips a candidate that cannot beat the best arrival at the end city, or
						// that lands in a visited city while avoidance is on.
						if( arrivalDayIndex >= shortestJourneyTime || ( workingData.avoidVisitedCities && workingData.haveVisitedCityCallback( arrivalCity ) ) )
							continue;

						bool foundBetterRouteToCity = false;
						ComputedRoute bestRouteToArrivalCity = _bestRouteToCity.GetOrDefault( arrivalCity );
						if( bestRouteToArrivalCity != null )
						{
							// A strict comparison, so a route arriving on the same day as the
							// stored one never replaces it.
							foundBetterRouteToCity = arrivalDayIndex < bestRouteToArrivalCity.arrivalDayNumber;
							if( foundBetterRouteToCity )
								RouteFinderLog("Beaten previous best route to " + arrivalCity.name);
						}
						else
							foundBetterRouteToCity = true;

						if( foundBetterRouteToCity == false )
							continue;

						bool isRouteApproximated = timing.approximated;
						ComputedRoute newRoute = ComputedRoute.CreateByExtendingRoute( routeToCity, arrivalCity, arrivalDayIndex, journey, isRouteApproximated );
						_bestRouteToCity[arrivalCity] = newRoute;

						RouteFinderLog("Found an " + (newRoute.approximated? "approximate" : "exact") + " link to " + arrivalCity.name + ", arriving day " + arrivalDayIndex );
						
						// The end city is recorded but never queued for expansion. Any city for
						// which isLondon is true is also never expanded. A city already queued
						// this round is not added twice.
						if( arrivalCity == _endCity )
						{
							if( arrivalDayIndex < shortestJourneyTime )
							{
								shortestJourneyTime = arrivalDayIndex;
								RouteFinderLog("Made it! New best time found, arriving on day " + arrivalDayIndex );
							}
						}
						else if( newPendingCities.Contains( arrivalCity ) == false && arrivalCity.isLondon == false )
						{
							newPendingCities.Add( arrivalCity );
						}
					}
                }


				// The loop ends once a round improves no city.
				pendingCities = newPendingCities;
			}

			if( bestRoute != null )
                RouteFinderLog("******** Best route to " + endCity.name + " found! Arrives on day " + bestRoute.arrivalDayNumber );
			else
				RouteFinderLog("******** Could not find route to " + endCity.name);
		}

		/// <summary>
		/// True when there is no callback at all. When a callback exists, journeys leaving the
		/// start city always count as informed, and other journeys depend on what the callback
		/// returns.
		/// </summary>
		private bool NoSpecificInformationAvailableForJourney( WorkingData workingData, IJourneyInfo journey )
		{
			return workingData.isSpecificInformationAvailableForJourneyCallback == null || (journey.startCity != _startCity && ! workingData.isSpecificInformationAvailableForJourneyCallback( journey ) );
		}

		/// <summary>
		/// Estimates the arrival time.
		/// </summary>
		/// <returns>The arrival time of the previous journey</returns>
		/// <param name="workingData">Working data.</param>
		/// <param name="journey">Journey.</param>
		private Time EstimateArrivalTimeOf( WorkingData workingData, IJourneyInfo journey )
		{
			// The null check comes first, so NoSpecificInformationAvailableForJourney only sees
			// non-null journeys.
			if( journey != null && NoSpecificInformationAvailableForJourney( workingData, journey ) )
			{
				//No arrival time info, so judge it as touching down at 4pm. The aim is to make the code not 'hang around'
				//for days waiting for play players to possibly indulge in a journey.
				return Time.ForHours( 16 );
			}

			if (journey == null)
				return Time.zero;

			return journey.info.arrivalTime;
		}

		/// <summary>
		/// Returns the wait before departure and the travel time, and marks the timing approximated
		/// if either part was estimated.
		/// </summary>
		private RouteTiming EstimateTimingForJourney( WorkingData workingData, Time previousJourneyArrivalTime, IJourneyInfo consideredJourney )
		{
			RouteTiming result = new RouteTiming();
			result.approximated = false;

			// Leaving the start city, the delay comes from
			// daysUntilNextSailingAboardStartJourneyCallback, or is 0 if that callback is null. It
			// is never marked approximated at this step.
			if( consideredJourney.startCity == startCity )
			{
				//If we don't have information on the destination we just give a delay that is 'in the past', given that we will be the destination beforehand.
				//Otherwise, we need to wait for the next available transport (this is how we work out what status a transport is in - see the code that uses the delay)
				int delayInDays = workingData.daysUntilNextSailingAboardStartJourneyCallback != null? workingData.daysUntilNextSailingAboardStartJourneyCallback( consideredJourney ) : 0;

				result.delay = Time.ForDays( delayInDays );
			}
			else if( NoSpecificInformationAvailableForJourney( workingData, consideredJourney ) )
			{
				result.approximated = true;

				//Choose a single day so that we can go to the city and make the next choice. This is similar to the above - we don't want to wait for days
				//because we should then be 'hanging around' in the city doing nothing.
				result.delay = Time.ForDays( 1 );
			}
			else
			{
				// Only reached when a specific-information callback exists and reports information
				// for this journey. It is given the absolute time the traveller reached the city.
				int delayInDays = workingData.daysUntilNextSailingAfterCallback( previousJourneyArrivalTime, consideredJourney );

				result.delay = Time.ForDays( delayInDays );
			}

			//If this is the case, we just want an approximation, but it should generally be the case that the player has the
			//appropriate knowledge, in order to be meeting the requirements more exactly.
			if( NoSpecificInformationAvailableForJourney( workingData, consideredJourney ) )
			{
				result.approximated = true;
				int SAIL_SPEED_KM_PER_DAY = 300;
				// For example, a surfaceDistance of 900 gives 900 / 300 + 1 = 4 days.
				result.duration = Time.ForDays( consideredJourney.surfaceDistance / SAIL_SPEED_KM_PER_DAY + 1);
			}
			else
			{
				result.duration = Time.ForDays( consideredJourney.info.numberOfDays );
			}
			return result;
		}


		/// <summary>
		/// The body is empty, so messages built during the search are not written anywhere.
		/// </summary>
		void RouteFinderLog( string logEntry )
		{
		}

		/// <summary>
		/// Holds the filters and callbacks from InitData for the search. The start city, end city
		/// and start day are kept in the RouteFinder's own fields instead.
		/// </summary>
		struct WorkingData
		{
			public IDictionary< ICityInfo, IList< GameData.Clues.Clue > > knownClues;
			public ICollection< IJourneyInfo > visibleJourneys;
			public int playthroughIndex;


			public Func<IJourneyInfo, bool> isSpecificInformationAvailableForJourneyCallback;
			public Func<IJourneyInfo, int> daysUntilNextSailingAboardStartJourneyCallback;
			public Func<Time, IJourneyInfo, int> daysUntilNextSailingAfterCallback;
			
			
			public Func< ICityInfo, bool > haveVisitedCityCallback;
			public bool avoidVisitedCities { get { return haveVisitedCityCallback != null; } }



			public WorkingData( InitData initData )
			{
				knownClues = initData.knownClues;
				visibleJourneys = initData.visibleJourneys;
				playthroughIndex = initData.playthroughIndex;
				isSpecificInformationAvailableForJourneyCallback = initData.isSpecificInformationAvailableForJourneyCallback;
				daysUntilNextSailingAboardStartJourneyCallback = initData.daysUntilNextSailingAboardStartJourneyCallback;
				haveVisitedCityCallback = initData.haveVisitedCityCallback;
				daysUntilNextSailingAfterCallback = initData.daysUntilNextSailingAfterCallback;
			}

		}


		/// <summary>
		/// delay is the wait in the city before departure, and duration is the time spent
		/// travelling.
		/// </summary>
		struct RouteTiming
		{
			public Time delay;
			public Time duration;
			public bool approximated;
		};
	}
}
