/*
 * Holds a route as an ordered list of stages, each a city, the day it is reached and the journey
 * used to reach it. Routes are built only through the two factories. CreateWithStartingCityOnDay
 * makes a single stage with no incoming journey. CreateByExtendingRoute builds a new route from an
 * existing one's stages via CopyShallow and appends one stage. The approximation and meridian
 * flags carry forward from the existing route, so once set they stay set. The public properties
 * read the first or last stage, or walk all stages.
 */
using System.Collections.Generic;
using Utils;

namespace GameResources.MapData.RouteFinder
{
	public class ComputedRoute
	{
		//Our journeys may be approximate for steps that are in future days.
		//The city arrival and destination dates may not perfectly reflect what is eventually realised
		public bool approximated { get { return _approximated; } }

		/// <summary>
		/// Skips stages without an incoming journey, which among the shown factories is only the
		/// starting stage, so a route of N stages yields N-1 journeys.
		/// </summary>
		public IList< IJourneyInfo > journeys
		{
			get
			{
				IList< IJourneyInfo > incomingJourneys = new List< IJourneyInfo >();

				foreach( var step in _routeStages )
				{
					IJourneyInfo journey = step.incomingJourney;
					if( journey != null )
						incomingJourneys.Add( journey );
				}

				return incomingJourneys.AsReadOnly();
			}
		}
		/// <summary>
		/// Puts each journey's via cities before the stage city it arrives at. For example, start
		/// A, then a journey to C via B, gives [A, B, C].
		/// </summary>
		public IList< ICityInfo > citiesOnRoute
		{
			get
			{
				IList< ICityInfo > cities = new List< ICityInfo >();

				foreach( var stage in _routeStages )
				{
					IJourneyInfo journey = stage.incomingJourney;
					if( journey != null )
						foreach( var viaCity in journey.viaCities )
						{
							cities.Add( viaCity.viaCity );
						}

					cities.Add( stage.city );
				}

				return cities.AsReadOnly();
			}
		}

		/// <summary>
		/// Null for a route made only by CreateWithStartingCityOnDay, because the starting stage
		/// has no incoming journey.
		/// </summary>
		public IJourneyInfo lastJourney{ get{ return _routeStages.Last().incomingJourney; } }

		/// <summary>
		/// For example, a route starting on day 3 and reaching its last city on day 10 lasts 7
		/// days.
		/// </summary>
		public int durationOfRouteInDays { get { return arrivalDayNumber - departDayNumber; } }

		/// <summary>
		/// The starting stage's arrival day is the day the route sets out.
		/// </summary>
		public int departDayNumber { get { return _routeStages[0].arrivalDayNumber; } }
		public ICityInfo startCity { get { return _routeStages[0].city; } }

		public int arrivalDayNumber { get { return _routeStages.Last().arrivalDayNumber; } }
		public ICityInfo endCity { get { return _routeStages.Last().city; } }

		bool _approximated;
		List< ComputedRouteElement > _routeStages;
		bool _crossesMeridianLine;
		public bool crossesMeridianLine { get { return _crossesMeridianLine; } }

		public static ComputedRoute CreateWithStartingCityOnDay( ICityInfo city, int dayNumber )
		{
			return new ComputedRoute( city, dayNumber );
		}
		public static ComputedRoute CreateByExtendingRoute( ComputedRoute existingRoute, ICityInfo newCity, int newCityDayNumber, IJourneyInfo journey, bool isThisLegApproximated )
		{
			return new ComputedRoute( existingRoute, newCity, newCityDayNumber, journey, isThisLegApproximated );
		}

		private ComputedRoute( ICityInfo startCity, int dayNumber )
		{
			_routeStages = new List< ComputedRouteElement >();
			_routeStages.Add( new ComputedRouteElement( startCity, dayNumber, null ) );
		}
		private ComputedRoute( ComputedRoute existingRoute, ICityInfo newCity, int newCityDayNumber, IJourneyInfo journey, bool isThisLegApproximated )
		{
			_routeStages = existingRoute._routeStages.CopyShallow();

			// Any approximated leg makes the whole route approximated.
			_approximated = existingRoute.approximated | isThisLegApproximated;
			// A leg counts as crossing only when it starts above 0.75 and ends below 0.25 on
			// distanceEastOfLondon. For example, 0.9 to 0.1 counts, but 0.1 to 0.9 does not. The
			// result is then kept for every later extension.
			_crossesMeridianLine = existingRoute.crossesMeridianLine || ( journey.startCity.distanceEastOfLondon > 0.75f && journey.destinationCity.distanceEastOfLondon < 0.25f );
			_routeStages.Add( new ComputedRouteElement( newCity, newCityDayNumber, journey ) );
		}
	}

	/// <summary>
	/// One stage of a ComputedRoute: the city reached, the day it is reached, and the journey used
	/// (null for the starting stage).
	/// </summary>
	public class ComputedRouteElement
	{
		public int arrivalDayNumber { get { return _arrivalDayNumber; } }
		public int _arrivalDayNumber;
		public ICityInfo city { get { return _city; } }
		public ICityInfo _city;
		public IJourneyInfo incomingJourney { get { return _incomingJourney; } }
		public IJourneyInfo _incomingJourney;
       
        public string description { get { return city.name + " (on day " + arrivalDayNumber + ") (arriving via " + _incomingJourney.name; } }

		public ComputedRouteElement( ICityInfo arrivesAtCity, int onDay, IJourneyInfo viaJourney )
		{
			_city = arrivesAtCity;
			_arrivalDayNumber = onDay;
			_incomingJourney = viaJourney;
		}
	}
}
