/*
 * Splits a collection of journeys to reveal into connected groups, each exposed as a map from
 * start city to the journeys leaving it. CreateJourneyRevealData sorts the journeys west to east
 * by start city. It grows each group from the first remaining journey by repeatedly taking any
 * journey that starts at a city already on the group's route, adding that journey's via and
 * destination cities. It then merges any group whose start city lies on another group's route, and
 * finally orders the groups west to east. GetIsValid checks the same shape for a single instance.
 */
using System.Collections.Generic;
using System.Linq;
using GameResources.MapData;
using UnityEngine;


namespace Game
{
    public class JourneyRevealSetData
    {
        public ICityInfo startCity { get { return _startCity; } }
        public IDictionary<ICityInfo, ICollection<IJourneyInfo>> journeysToRevealByCity { get { return _journeysToRevealByCity; } }
        
        /// <summary>
        /// Flattens the per-city lists into a new list on each read; the order follows the
        /// dictionary's enumeration.
        /// </summary>
        public IEnumerable<IJourneyInfo> journeysToReveal
        {
            get
            {
                var result = new List<IJourneyInfo>();
                foreach (var journeySetOfCity in journeysToRevealByCity.Values)
                {
                    foreach (var journeyInfo in journeySetOfCity)
                    {
                        result.Add(journeyInfo);
                    }
                }

                return result;
            }
        }

        /// <summary>
        /// An empty input yields an empty list. Each journey ends up in exactly one returned set.
        /// </summary>
        public static IList<JourneyRevealSetData> CreateJourneyRevealData(ICollection<IJourneyInfo> revealJourneys)
        {
            IList<JourneyRevealSetData> result = new List<JourneyRevealSetData>();
            
            // Put journeys in order of city location, ready for generation of sets
            var sortedJourneys = revealJourneys
                .ToList()
                .OrderBy(journey => journey.startCity.distanceEastOfLondon)
                .ToList();

            // Split the list into sublists of journeys with intersecting start and destination cities
            
            IList<JourneySetProtoData> journeySetsData = new List<JourneySetProtoData>();
            
            // List to hold temporary output from loop below
            IList<IJourneyInfo> journeysForNextIteration = new List<IJourneyInfo>();
            
            // Every pass removes at least the first remaining journey, because its start city
            // seeds citiesOnRoute, so the loop always ends.
            while (sortedJourneys.Count > 0)
            {
                // Get the city we're starting from and initialise the list where we're going to accumulate journeys for this set into
                JourneySetProtoData journeySetProtoData;
                journeySetProtoData.journeysInSet = new List<IJourneyInfo>();
                journeySetProtoData.citiesOnRoute = new HashSet<ICityInfo>();

                // The list is sorted, so the seed is the remaining journey whose start city is
                // furthest west (smallest distanceEastOfLondon).
                var journeySetQueryOriginCity = sortedJourneys.First().startCity;
                journeySetProtoData.citiesOnRoute.Add(journeySetQueryOriginCity);
                
                journeySetProtoData.journeysInSet.Clear();
                // A single scan can miss journeys that only become reachable later in the list
                // order. For example, with B→C listed before A→B, the first scan takes only A→B;
                // the next scan takes B→C because B is now on the route. Scanning stops after a
                // pass that takes nothing.
                do
                {
                    // Loop the loop until we're out of journeys in this set.
                    journeysForNextIteration.Clear();
                    foreach (var journeyInfo in sortedJourneys)
                    {
                        bool journeyIsInRoute = journeySetProtoData.citiesOnRoute.Contains(journeyInfo.startCity);
                        
                        if (journeyIsInRoute)
                        {
                            journeySetProtoData.journeysInSet.Add(journeyInfo);
                            journeysForNextIteration.Add(journeyInfo);
                            // Via cities count as on the route, so a journey starting at an
                            // intermediate stop joins this set.
                            journeySetProtoData.citiesOnRoute.UnionWith(journeyInfo.viaCities.Select(viaCityInfo => viaCityInfo.viaCity));
                            journeySetProtoData.citiesOnRoute.Add(journeyInfo.destinationCity);
                        }
                    }

                    // Removal happens after the scan because changing a List while a foreach
                    // enumerates it throws InvalidOperationException.
                    foreach (var journeyInfo in journeysForNextIteration)
                    {
                        sortedJourneys.Remove(journeyInfo);
                    }
                }
                while (journeysForNextIteration.Count > 0);
                
                // Ok we have our set.
                journeySetsData.Add(journeySetProtoData);
            }

            // Merge journey sets together. Sets are we to test whether they touch a single city.
            // If so, they are merged. We do this until we cannot merge them any more.
            // @NOTE - this is an O(n^3) memory thrash.
            {
                int journeySetCount;
                bool merged;
                do
                {
                    // The count is re-read each pass. After a merge, both loops break at once, so
                    // the stale count is never used against the shortened list.
                    journeySetCount = journeySetsData.Count;
                    merged = false;
                    for (int mergee = 0; mergee < journeySetCount; ++mergee)
                    {
                        for (int merger = 0; merger < journeySetCount ; ++merger)
                        {
                            if (mergee != merger)
                            {
                                var mergeeData = journeySetsData[mergee];
                                var mergerData = journeySetsData[merger];
                                
                                // Only the mergee's start city is tested against the merger's
                                // route cities, not the mergee's other cities.
                                bool mergerCitiesContainMergee = mergerData.citiesOnRoute.Contains(mergeeData.startCity);
                                if (mergerCitiesContainMergee)
                                {
                                    // The struct is a copy, but its list and set are shared
                                    // references, so Merge updates the set still stored in
                                    // journeySetsData. For example, if set 0 has route {Paris,
                                    // Suez} and set 1 starts at Suez, set 0 absorbs set 1.
                                    mergerData.Merge(mergeeData);
                                    journeySetsData.RemoveAt(mergee);
                                    merged = true;
                                    break;
                                }
                            }
                        }

                        if (merged)
                        {
                            break;
                        }
                    }
                }
                while (merged);

                // Now we have a nice output from the above logic. Create the data objects we need for the J sets...
                foreach (var journeySetProtoData in journeySetsData)
                {
                    // Groups the set's journeys by start city, keeping the order in which they
                    // were added.
                    IDictionary<ICityInfo, ICollection<IJourneyInfo>> journeysToRevealByCity = new Dictionary<ICityInfo, ICollection<IJourneyInfo>>();
                    foreach (var journeyInfo in journeySetProtoData.journeysInSet)
                    {
                        ICityInfo startCity = journeyInfo.startCity;
                        if (!journeysToRevealByCity.ContainsKey(startCity))
                        {
                            journeysToRevealByCity[startCity] = new List<IJourneyInfo>();
                        }
                        journeysToRevealByCity[startCity].Add(journeyInfo);
                    }
                    
                    // The start city is that of the set's first journey, which a merge never
                    // changes.
                    result.Add(new JourneyRevealSetData(journeySetProtoData.startCity, journeysToRevealByCity));
                }

                // Lastly, sort them according to the journey between the start cities so that players can form a route.
                result = 
                    result
                    .OrderBy(journeySetData => journeySetData, (lhs, rhs) =>
                    {
                        // A negative difference puts lhs first. For example, lhs 10 and rhs 30
                        // give -20, sign -1, so the more westerly set comes first.
                        float startCityDistanceDeltaEast = lhs.startCity.distanceEastOfLondon - rhs.startCity.distanceEastOfLondon;
                        if (startCityDistanceDeltaEast != 0.0f)
                        {
                            // E.g. L has to come before R, since it's closer to London, than R
                            return (int)Mathf.Sign(startCityDistanceDeltaEast);
                        }

                        // In the event ties occur between more than one set based on the start city distance, 
                        // sort according to arbitrarily chosen journey length value.
                        float lhsJourneyDistance = lhs.journeysToReveal.Sum(journeyInfo => journeyInfo.surfaceDistance);
                        // Computed as rhs minus lhs, so the larger total surface distance sorts
                        // first. For example, lhs 500 and rhs 300 give -200, so lhs comes first;
                        // equal totals return 0.
                        float journeyDistanceDelta = rhs.journeysToReveal.Sum(journeyInfo => journeyInfo.surfaceDistance) - lhsJourneyDistance;
                        return journeyDistanceDelta == 0.0f ? 0 : (int)Mathf.Sign(journeyDistanceDelta);
                    })
                    .ToList();
                
                return result;
            }
        }

        /// <summary>
        /// Private, so instances come only from CreateJourneyRevealData.
        /// </summary>
        private JourneyRevealSetData(ICityInfo startCity, IDictionary<ICityInfo, ICollection<IJourneyInfo>> journeysToRevealByCity)
        {
            _startCity = startCity;
            _journeysToRevealByCity = journeysToRevealByCity;
        }

        /// <summary>
        /// Requires a start city that is a key, non-null keys, lists and journeys, and every
        /// journey filed under its own start city. It also requires every key to be the start city
        /// or a via or destination city of some journey in the map.
        /// </summary>
        private bool GetIsValid()
        {
            bool isValid = startCity != null;
            isValid = isValid && journeysToRevealByCity != null;
            isValid = isValid && journeysToRevealByCity.Count > 0;
            isValid = isValid && journeysToRevealByCity.ContainsKey(startCity);

            if (isValid)
            {
                var cityQueue = new HashSet<ICityInfo>();
                cityQueue.Add(startCity);
                foreach (var mapKeyValuePair in journeysToRevealByCity)
                {
                    var key = mapKeyValuePair.Key;
                    var value = mapKeyValuePair.Value;

                    isValid = isValid && key != null;
                    isValid = isValid && value != null;
                    // Stops at the first failure; the later checks only run while isValid is still
                    // true.
                    if (!isValid) break;
                    foreach (var journeyInfo in value)
                    {
                        isValid = isValid && journeyInfo != null;
                        isValid = isValid && journeyInfo.startCity == key;
                        if (!isValid) break;
                        
                        cityQueue.UnionWith(journeyInfo.viaCities.Select(viaCityInfo => viaCityInfo.viaCity));
                        cityQueue.Add(journeyInfo.destinationCity);
                    }
                }
                
                if (isValid)
                {
                    foreach (var mapKeyValuePair in journeysToRevealByCity)
                    {
                        var key = mapKeyValuePair.Key;
                        isValid = isValid && (key == startCity || cityQueue.Contains(key));
                        if (!isValid) break;
                    }
                }
            }

            return isValid;
        }

        /// <summary>
        /// Working group used only during construction. Because the fields are references, copies
        /// of the struct share one list and one set.
        /// </summary>
        private struct JourneySetProtoData
        {
            public IList<IJourneyInfo> journeysInSet;
            public HashSet<ICityInfo> citiesOnRoute;

            /// <summary>
            /// Read from the first journey. Groups built by the factory always hold at least their
            /// seeding journey.
            /// </summary>
            public ICityInfo startCity { get { return journeysInSet[0].startCity; } }

            /// <summary>
            /// Appends the other group's journeys after this group's own, so this group's startCity
            /// stays the same.
            /// </summary>
            public void Merge(JourneySetProtoData mergeData)
            {
                journeysInSet.AddRange(mergeData.journeysInSet);
                citiesOnRoute.UnionWith(mergeData.citiesOnRoute);
            }
        }

        private ICityInfo _startCity;
        private IDictionary<ICityInfo, ICollection<IJourneyInfo>> _journeysToRevealByCity;
    }
}
