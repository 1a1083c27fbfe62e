/*
 * Exposes city queries from the map data. The visible-city list and the journey ordering are
 * rebuilt on every call. Journeys are ordered by the route duration to their start city, as given
 * by a route finder built from the start city, with distance as the tie-breaker. Bank opening time
 * is a shared constant shifted per city by a value derived from the city's name.
 */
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

    /// <summary>
    /// Builds a new list on each access, keeping only cities with a display name that are not
    /// waypoints.
    /// </summary>
    public ReadOnlyCollection<ICityInfo> visibleCities
    {
        get
        {
            var allCities = GameResources.Static.mapData.cities;

            var list = new List<ICityInfo>();
            foreach (var gameCity in allCities.Values)
            {
                if (gameCity.displayName != null && !gameCity.isWaypoint)
                    list.Add(gameCity);
            }

            return list.AsReadOnly();
        }
    }

    RouteFinder GlobalRouteFinderFrom(ICityInfo city)
    {
        // The second argument is always the map's "London" entry, whatever city is passed in.
        return GameResources.MapData.RouteFinder.RouteFinder.InitUsingTheoreticalInformationWithStartingCity(city, GameResources.Static.mapData.cities["London"]);
    }

    public List<IJourneyInfo> JourneyNamesFromListOrderedAndEastOf(IList<IJourneyInfo> journeyList, ICityInfo startCity)
    {
        var routeFinder = GlobalRouteFinderFrom(startCity);
        var sortList = new List<IJourneyInfo>();
        foreach (var journey in journeyList)
        {
            // Journeys are kept only if their start city has a display name and a route with a
            // positive duration. RouteTo is evaluated twice here and again in the comparer.
            if (journey.startCity.displayName != null && routeFinder.RouteTo(journey.startCity) != null && routeFinder.RouteTo(journey.startCity).durationOfRouteInDays > 0)
            {
                sortList.Add(journey);
            }
        }
        sortList.Sort(delegate(IJourneyInfo journey1, IJourneyInfo journey2)
        {
            ICityInfo startCity1 = journey1.startCity;
            ICityInfo startCity2 = journey2.startCity;
            var route1 = routeFinder.RouteTo(startCity1);
            var route2 = routeFinder.RouteTo(startCity2);

            var duration1 = route1.durationOfRouteInDays;
            var duration2 = route2.durationOfRouteInDays;

            // Equal durations fall back to straight distance from startCity. For example, with
            // both at 2 days and distances of 300 and 100, the 100 journey sorts first.
            if (duration1 == duration2)
            {
                var distance1 = startCity.DistanceFrom(startCity1);
                var distance2 = startCity.DistanceFrom(startCity2);
                return distance1.CompareTo(distance2);
            }

            return duration1.CompareTo(duration2);
        });
        return sortList;
    }
    
    public Time BankOpeningTimeForCity(ICityInfo city)
    {
        // Mathf.Lerp clamps its factor to 0..1, so the offset spans -3 to 2 hours. The int cast
        // truncates toward zero: a factor of 0.5 gives -0.5, which becomes 0.
        var cityOpeningTimeHours = (int)UnityEngine.Mathf.Lerp(-3, 2, gameData.random.TweakValueForString(city.name));
        return Constants.kBankOpeningTime + Time.ForHours(cityOpeningTimeHours);
    }
}
