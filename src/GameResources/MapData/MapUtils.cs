/*
 * Orders a set of cities by how many days a global route from the start city takes to reach each
 * one, skipping any city that has no display name, no route, or a route of zero days.
 */
using System.Collections.Generic;
using GameResources.MapData.RouteFinder;

namespace GameResources.MapData
{
    public static class MapUtils
    {
        public static List<ICityInfo> OrderedCitiesFromListEastOfStartCity(ICollection<ICityInfo> cities, ICityInfo startCity)
        {
            var routeFinder = RouteFinder.RouteFinder.CreateGlobalRouteFinderFromCity(startCity);

            var eastSortedCities = new List<ICityInfo>();
            foreach (var city in cities)
            {
                bool hasName = !string.IsNullOrEmpty(city.displayName);
                ComputedRoute route = routeFinder.RouteTo(city);
                if (route != null)
                {
                    if (hasName && route.durationOfRouteInDays > 0)
                    {
                        eastSortedCities.Add(city);
                    }
                }
            }
            // Ties on duration are broken by straight distance from the start city; routes are
            // looked up again for each comparison.
            eastSortedCities.Sort((city1, city2) => {
                var city1RouteDuration = routeFinder.RouteTo(city1).durationOfRouteInDays;
                var city2RouteDuration = routeFinder.RouteTo(city2).durationOfRouteInDays;
                if (city1RouteDuration == city2RouteDuration)
                {
                    return startCity.DistanceFrom(city1).CompareTo(startCity.DistanceFrom(city2));
                }
                return city1RouteDuration.CompareTo(city2RouteDuration);
            });
            return eastSortedCities;
        }
    }
}
