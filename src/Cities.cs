using Utils;
using System;

using System.Collections.ObjectModel;
using System.Collections.Generic;

using GameData;
using GameResources;
using GameResources.MapData;
using GameResources.MapData.RouteFinder;

public class Cities : UnityEngine.MonoBehaviour, ICities
{
    IGameData gameData { get { return GameData.Static.gameData; } }

    public ReadOnlyCollection<ICityInfo> visibleCities
    {
        get
        {
            var allCities = GameResources.Static.mapData.cities;

            var list = new List<ICityInfo>();
            foreach (var gameCity in allCities.Values)
            {
                // Cities without a display name and waypoints are left out; a new list is built on
                // every read.
                if (gameCity.displayName != null && !gameCity.isWaypoint)
                    list.Add(gameCity);
            }

            return list.AsReadOnly();
        }
    }

    RouteFinder GlobalRouteFinderFrom(ICityInfo city)
    {
        // Routes are found from the given city using theoretical information; "London" must exist
        // in the map or the lookup throws.
        return GameResources.MapData.RouteFinder.RouteFinder.InitUsingTheoreticalInformationWithStartingCity(city, GameResources.Static.mapData.cities["London"]);
    }

    public List<IJourneyInfo> JourneyNamesFromListOrderedAndEastOf(IList<IJourneyInfo> journeyList, ICityInfo startCity)
    {
        var globalNCL = GlobalRouteFinderFrom(startCity);
        var sortList = new List<IJourneyInfo>();
        foreach (var journey in journeyList)
        {
            // Only journeys whose start city has a display name and a route of more than zero days
            // are kept, which drops the start city itself and unreachable ones.
            if (journey.startCity.displayName != null && globalNCL.RouteTo(journey.startCity) != null && globalNCL.RouteTo(journey.startCity).durationOfRouteInDays > 0)
            {
                sortList.Add(journey);
            }
        }
        // Ordered by route length in days, with ties broken by straight distance from the start
        // city.
        sortList.Sort(delegate(IJourneyInfo journey1, IJourneyInfo journey2)
        {
            ICityInfo film1CityNearest = journey1.startCity;
            ICityInfo film2CityNearest = journey2.startCity;
            var routeFilm1 = globalNCL.RouteTo(film1CityNearest);
            var routeFilm2 = globalNCL.RouteTo(film2CityNearest);

            var durationFilm1 = routeFilm1.durationOfRouteInDays;
            var durationFilm2 = routeFilm2.durationOfRouteInDays;

            if (durationFilm1 == durationFilm2)
            {
                var distanceFilm1Start = startCity.DistanceFrom(film1CityNearest);
                var distanceFilm2Start = startCity.DistanceFrom(film2CityNearest);
                return distanceFilm1Start.CompareTo(distanceFilm2Start);
            }

            return durationFilm1.CompareTo(durationFilm2);
        });
        return sortList;
    }
    
    public Time BankOpeningTimeForCity(ICityInfo city)
    {
        // A per-city tweak from 0 to 1 maps to -3 to +2 hours, cut toward zero: 0.5 gives -0.5 and
        // becomes 0, 0.1 gives -2.5 and becomes -2.
        var cityOpeningTimeHours = (int)UnityEngine.Mathf.Lerp(-3, 2, gameData.random.TweakValueForString(city.name));
        return Constants.kBankOpeningTime + Time.ForHours(cityOpeningTimeHours);
    }
}
