/*
 * Builds one journey from its JSON entry and answers questions about it. The constructor resolves
 * the start, destination and via cities by name through the owning map's city table. It asks the
 * route generator for one inter-city leg per consecutive pair of cities, sums the leg lengths into
 * the journey's surface distance, and stamps each via city with the distance at which it is
 * reached. Position and heading queries turn a distance along the whole journey into a leg plus an
 * offset inside it. Day and time queries scan the via cities, while the speed, price and roughness
 * flags combine the journey's extra info with global game data read on each call.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Game;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Utils;

namespace GameResources.MapData
{
	class JourneyInfo : JourneyInfoBase, IJourneyInfo
	{
        /// <summary>
        /// Stored by ViaCityInfo when a via city has no "hour" key; TimeToHitCityFromJourneyStart
        /// skips via cities that carry it.
        /// </summary>
        public const int kInvalidHourOfDay = -1;
        /// <summary>
        /// Thresholds in info.distance units per day, compared against speed;
        /// kMinDaysToConsiderSlow stops one-day journeys from counting as slow.
        /// </summary>
        public const int kJourneySpeedFast = 500;
        public const int kJourneySpeedSlow = 250;
        public const int kMinDaysToConsiderSlow = 2;
        /// <summary>
        /// A journey is rough when it costs at least this much health per day; the journey data
        /// reports costs as negative effects.
        /// </summary>
        public const int kHealthCostPerDayOfRoughJourney = 320;

        /// <summary>
        /// Bounds for isCheap and isExpensive; a price per day strictly between £40 and £100 is
        /// neither.
        /// </summary>
        readonly GameData.MoneyValue kCheapPricePerDay = GameData.MoneyValue.ForPounds(40);
        readonly GameData.MoneyValue kExpensivePricePerDay = GameData.MoneyValue.ForPounds(100);

        MapData _owner;
        string _name;
        ICityInfo _startCity;
        ICityInfo _destinationCity;
        List<IViaCityInfo> _viaCities;
        float _surfaceDistance;
        List<InterCityRoute> _interCityRoutes;
        string _timetableVariable;
        IJourneyExtraInfo _info;
        bool _unspecificRouteName;
        int _numCompletionsNeededToUnlock;
        string _unlockVariable;
        string _lockVariable;
        string _listedInTimetableVariable;
        string _bribeFreeVariable;
        string _makeFreeVariable;
        string _storyKnot;
        string _departKnot;
        Dictionary<string, string> _substituteWords;
        bool _providesNewspaper;

        public IMapData mapData { get { return _owner; } }
        public string name { get { return _name; } }
        public string routeName { get { return info.name; } }
		public string displayName { get { return info.name; } }
		public override ICityInfo startCity { get { return _startCity; } }
		public override ICityInfo destinationCity { get { return _destinationCity; } }
		public System.Collections.ObjectModel.ReadOnlyCollection<IViaCityInfo> viaCities { get { return _viaCities.AsReadOnly(); } }

		/// <summary>
		/// Builds a new list on each get: start city, via cities in stored order, then destination,
		/// so a journey with no via cities yields two entries.
		/// </summary>
		public ReadOnlyCollection<ICityInfo> citiesOnJourney
		{
			get
			{
				var cities = new List<ICityInfo>();
				cities.Add(this.startCity);

				foreach (var viaCity in this.viaCities)
				{
					cities.Add(viaCity.viaCity);
				}

				cities.Add(this.destinationCity);

				return cities.AsReadOnly();
			}
		}

		public string timetableVariable { get { return _timetableVariable; } }
		public IJourneyExtraInfo info { get { return _info; } }

        public float surfaceDistance
        {
            get
            {
                return _surfaceDistance;
            }
        }

        /// <summary>
        /// Finds the leg and the offset within it, then asks that leg for the point; distances past
        /// the end resolve to the last leg's end point.
        /// </summary>
        public Vector2 GetCoordinatesAtDistance(float distance)
        {
            InterCityRoute interCityRoute;
            float distanceAlongCurve = CalcInterCityRouteAtDistance(distance, out interCityRoute);
            return interCityRoute.GetCoordinatesAtDistance(distanceAlongCurve);
        }

        /// <summary>
        /// The start gives 0 and the destination the full length; for a via city, leg lengths are
        /// summed up to the leg that ends there. With legs of 100 and 50, the city ending the first
        /// leg gives 100. A city not on the journey gives float.MaxValue.
        /// </summary>
        public float DistanceRequiredToHit(ICityInfo city)
        {
            if (city == startCity)
            {
                return 0.0f;
            }
            else if (city == destinationCity)
            {
                return surfaceDistance;
            }
            else
            {
                float distance = 0.0f;
                foreach (InterCityRoute route in interCityRoutes)
                {
                    float currentRouteDistance = route.surfaceDistance;
                    distance = distance + currentRouteDistance;
                    if (route.endCity == city)
                    {
                        return Mathf.Min(distance, surfaceDistance);
                    }
                }
                return float.MaxValue;
            }
        }

        /// <summary>
        /// Same leg lookup as GetCoordinatesAtDistance, but returns the leg's heading at that
        /// offset.
        /// </summary>
        public float HeadingDirectionAtDistance(float distance)
        {
            InterCityRoute interCityRoute;
            float distanceAlongCurve = CalcInterCityRouteAtDistance(distance, out interCityRoute);
            return interCityRoute.HeadingDirectionAtDistance(distanceAlongCurve);
        }

        public ReadOnlyCollection<InterCityRoute> interCityRoutes { get { return _interCityRoutes.AsReadOnly(); } }

        /// <summary>
        /// Concatenates each leg's section data in leg order into a new list on every get.
        /// </summary>
        public IEnumerable<RouteSectionData> routeSectionDatas
        {
            get
            {
                IList<RouteSectionData> routeSectionDatas = new List<RouteSectionData>();
                foreach (InterCityRoute route in interCityRoutes)
                {
                    routeSectionDatas.AddRange(route.routeSectionDatas);
                }
                return routeSectionDatas;
            }
        }

		/// <summary>
		/// Uses the hour of the first via city scheduled on that day; if none is scheduled, the
		/// global default story time is used.
		/// </summary>
		public Utils.Time TimeOfContentOnDay(int dayNumber)
		{
            foreach (var viaCity in viaCities)
            {
                if (viaCity.onDay == dayNumber)
                {
                    return Utils.Time.ForHours(viaCity.hourOfDay);
                }
            }
            return GameData.Constants.kJourneyDefaultStoryTime;
		}

		/// <summary>
		/// Via cities are checked first, so a via city on the last day wins over the destination.
		/// Via cities without an "onDay" key hold -1 and match only day -1. With no match, the
		/// result is null.
		/// </summary>
		public ICityInfo CityToHitOnDay(int dayNumber)
		{
            foreach (var viaCity in viaCities)
            {
                if (viaCity.onDay == dayNumber)
                {
                    return viaCity.viaCity;
                }
            }
            if (info.numberOfDays == dayNumber)
            {
                return destinationCity;
            }

			return null;
		}

		/// <summary>
		/// Returns the first via city matching the city that has a valid hour, as whole days plus
		/// hours, e.g. day 2, hour 14 gives 2 days 14 hours. Start, destination and unscheduled
		/// cities give Time.minValue.
		/// </summary>
		public Utils.Time TimeToHitCityFromJourneyStart(ICityInfo city)
		{
			foreach (var viaCity in viaCities)
			{
                if (viaCity.viaCity == city)
				{
                    int onDay = viaCity.onDay;
                    int hourOfDay = viaCity.hourOfDay;
                    if(hourOfDay != kInvalidHourOfDay )
                    {
					    return (Utils.Time.ForDays(onDay)) + Utils.Time.ForHours(hourOfDay);
                    }
				}
			}

			return Utils.Time.minValue;
		}

		/// <summary>
		/// True only when the JSON flag is set and the journey is clued.
		/// </summary>
		public bool unspecificallyNamed
        {
            get
            {
                return _unspecificRouteName && !notClued;
            }
        }

		/// <summary>
		/// A journey counts as not clued while it has an unlock variable or does not exist in the
		/// current playthrough.
		/// </summary>
		public bool notClued
        {
            get
            {
                return unlockVariable != null || !existsInPlaythrough;
            }
        }

        public int numCompletionsNeededToUnlock
        {
            get
            {
                return _numCompletionsNeededToUnlock;
            }
        }

        /// <summary>
        /// With no running game the completion count counts as 0, so only journeys needing zero
        /// completions exist then.
        /// </summary>
        public bool existsInPlaythrough
        {
            get
            {
                var game = Game.Static.game;
                return (numCompletionsNeededToUnlock <= (game == null ? 0 : game.numberOfCompletions));
            }
        }

		
        public string unlockVariable { get { return _unlockVariable; } }
		public string lockVariable { get { return _lockVariable; } }
		public string listedInTimetableVariable { get { return _listedInTimetableVariable; } }
		public string bribeFreeVariable { get { return _bribeFreeVariable; } }
		public string makeFreeVariable { get { return _makeFreeVariable; } }
		public string storyKnot { get { return _storyKnot; } }
		public string departKnot { get { return _departKnot; } }
        public bool providesNewspaper { get { return _providesNewspaper; } }
        /// <summary>
        /// Integer division, so the fraction is dropped: 1200 over 3 days gives 400, which is
        /// neither fast (500 or more) nor slow (250 or less).
        /// </summary>
        public int speed
        {
            get
            {
                return info.distance / info.numberOfDays;
            }
        }

       
        public bool isFast 
        { 
            get{ return speed >= kJourneySpeedFast;} 
        }

        public bool isSlow 
        {
            get{ return speed <= kJourneySpeedSlow && info.numberOfDays >= kMinDaysToConsiderSlow;} 
        }

        public bool hasLimitedLuggage
        { 
            get { return info.luggage.hasLimitedLuggage; }
        }
		
        /// <summary>
        /// Reads the per-day health effect from global journey data on each call; an effect of -400
        /// becomes 400, which reaches 320, so the journey is rough.
        /// </summary>
        public bool isRoughGoing
        { 
            get 
            {
                var healthEffectPerDay = GameData.Static.journeyData.HealthEffectPerDayOfJourney(this);
                return ((-1 * healthEffectPerDay) >= kHealthCostPerDayOfRoughJourney);
            }
        }

        public bool isCustom
        {
            get { return false; }
        }

        /// <summary>
        /// Ticket cost comes from global journey data on each get and is spread evenly over the
        /// journey's days.
        /// </summary>
        public GameData.MoneyValue pricePerDay { get { return GameData.Static.journeyData.CostOfTicketForJourney(this) / info.numberOfDays; } }
		public bool isCheap { get { return pricePerDay <= kCheapPricePerDay; } }
		public bool isExpensive { get { return pricePerDay >= kExpensivePricePerDay; } }
		
		/// <summary>
		/// Returns the mapped replacement from the "text-generation" table, or the word unchanged
		/// when the table is absent or has no entry for it.
		/// </summary>
		public string SubstituteWord(string substitutedWord)
		{
			if (_substituteWords != null)
			{
				string substitutedString = _substituteWords.GetOrDefault(substitutedWord);
				if (substitutedString != null)
				{
					return substitutedString;
				}
			}
			return substitutedWord;
		}
		
		/// <summary>
		/// Joins every leg's route points in leg order into a new list on each get.
		/// </summary>
		public IList<Vector2> journeyPoints 
        { 
            get 
            {
                IList<Vector2> allPoints = new List<Vector2>();
                foreach(InterCityRoute route in interCityRoutes)
                {
                    allPoints.AddRange(route.routePoints);
                }
                return allPoints;
            }
         }

		public Utils.ReadOnlyDictionary<string, ICityInfo> cities { get { return mapData.cities; } }
		
		/// <summary>
		/// _owner must be set first, because cities reads through mapData, which returns _owner.
		/// </summary>
		public JourneyInfo(MapData owner, string name, JToken journeyData, RouteGenerator routeGenerator)
		{
			_owner = owner;
			_name = name;
			
			// The "from", "to" and "playData" keys are read through the indexer; when one is
			// missing, it returns null and the ToObject call on it throws.
			var fromCityName = journeyData["from"].ToObject<string>();
			_startCity = this.cities[fromCityName];
			
			var toCityName = journeyData["to"].ToObject<string>();
			_destinationCity = this.cities[toCityName];

			// "via" is optional; without it the list stays empty and the journey has a single leg.
			var viaCitiesData = journeyData["via"];
			_viaCities = new List<IViaCityInfo>();
			if (viaCitiesData != null)
			{
                foreach (var viaCityData in viaCitiesData)
				{
                    _viaCities.Add(new ViaCityInfo(this, viaCityData));
				}
			}
			
			_surfaceDistance = 0.0f;
			_interCityRoutes = new List<InterCityRoute>();
			// With n via cities the loop runs n + 1 times: leg i starts at via city i - 1 (or the
			// start) and ends at via city i (or the destination). For via cities A and B with legs
			// of 100, 50 and 70, A is stamped 100, B is stamped 150, and the total is 220.
			for (var i = 0; i <= this.viaCities.Count; i++)
			{
                ICityInfo startCity = (i > 0 ? viaCities[i - 1].viaCity : this.startCity );
                ICityInfo destinationCity = (i < viaCities.Count ? viaCities[i].viaCity : this.destinationCity);
				var routeBetweenCities = routeGenerator.GenerateRouteBetweenCities(startCity, destinationCity);
				_interCityRoutes.Add(routeBetweenCities);
				_surfaceDistance += routeBetweenCities.surfaceDistance;

                // The stamp is the cumulative distance on arrival; the cast holds because the list
                // was filled only with ViaCityInfo above.
                if (i < viaCities.Count)
                {
                    ((ViaCityInfo)_viaCities[i]).surfaceDistance = _surfaceDistance;
                }
			}
			
			var timetableVariableData = journeyData["timetable-variable"];
			_timetableVariable = timetableVariableData != null ? timetableVariableData.ToObject<string>() : null;

			var infoData = journeyData["info"];
			// Built after the routes; speed, pricing and luggage queries all read through this
			// object.
			_info = new JourneyExtraInfo(this, infoData);
			
			_unspecificRouteName = journeyData.ChildAsObject<bool>("unspecific-route-name");
			_numCompletionsNeededToUnlock = journeyData.ChildAsObject<int>("completionsRequired");
			_unlockVariable = journeyData.ChildAsObject<string>("unlock-variable");
			_lockVariable = journeyData.ChildAsObject<string>("lock-variable");
			// Reads the same "timetable-variable" key as _timetableVariable, but through
			// ChildAsObject.
			_listedInTimetableVariable = journeyData.ChildAsObject<string>("timetable-variable");
			_bribeFreeVariable = journeyData.ChildAsObject<string>("no-bribe-required-variable");
			_makeFreeVariable = journeyData.ChildAsObject<string>("free-ticket-variable");
			
			// Hard cast: playData must be a JSON object holding both knot names.
			var playData = (JObject) journeyData["playData"];
			_storyKnot = playData["player-knot"].ToObject<string>();
			_departKnot = playData["depart-knot"].ToObject<string>();

			var textGenerationData = journeyData["text-generation"];
			_substituteWords = textGenerationData != null ? textGenerationData.ToObject<Dictionary<string, string>>() : null;

			var lacksNewspaper = journeyData["lacksNewspaper"];
			// An absent "lacksNewspaper" means the journey provides a newspaper; a value of true
			// turns it off.
			_providesNewspaper = lacksNewspaper != null ? !lacksNewspaper.ToObject<bool>() : true;
		}

        /// <summary>
        /// Walks the legs, adding up their lengths until the running total reaches the distance,
        /// and returns the offset into that leg, clamped to the leg's length. With legs of 100 and
        /// 50, a distance of 120 gives the second leg at offset 20, and a negative distance gives
        /// the first leg at offset 0.
        /// </summary>
        private float CalcInterCityRouteAtDistance(float distance, out InterCityRoute interCityRoute)
        {
            float distanceTraveled = 0.0f;
            foreach (InterCityRoute route in interCityRoutes)
            {
                float currentRouteDistance = route.surfaceDistance;
                float newDistanceTraveled = distanceTraveled + currentRouteDistance;
                if (newDistanceTraveled >= distance)
                {
                    interCityRoute = route;
                    return Mathf.Clamp(distance - distanceTraveled, 0.0f, route.surfaceDistance);
                }
                distanceTraveled = newDistanceTraveled;
            }
            // Past the total length, the result is the last leg at its full length; the
            // constructor always adds at least one leg, so this index exists.
            interCityRoute = interCityRoutes[interCityRoutes.Count - 1];
            return interCityRoute.surfaceDistance;
        }
	}
}
