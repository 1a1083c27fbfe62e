/*
 * A Unity component that loads the map and route JSON when it wakes. The text assets are read on
 * the main thread, then the parsing and object building run on a background task. Inside that task
 * the order matters: the lookup tables come first, then the cities, then the journeys, which
 * resolve cities through this object's cities property, then the flat journey list and the journey
 * sets built from it. The backing fields stay unassigned until the task reaches them, so callers
 * check hasFinishedLoading or wait on asyncLoadTask before using the tables. The lookup methods
 * then scan the loaded tables in dictionary order and return the first match.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using GameResources.MapData.RouteFinder;
using Newtonsoft.Json.Linq;
using UnityEngine;
using GameViews.Globe;


namespace GameResources.MapData
{
    public class MapData : MonoBehaviour, IMapData
    {
        public GradientMap gradientMap;
        /// <summary>
        /// Paths are relative to a Unity Resources folder, as Resources.Load expects.
        /// </summary>
        private const string mapDataResourceLocation = "Imported/GameData/mapdata";
        private const string routeDataResourceLocation = "Imported/GameData/routedata";

        private Tags _tags;
        private Dictionary<string, ReadOnlyCollection<string>> _transportCategories;
        private Dictionary<string, ReadOnlyCollection<string>> _transportMediums;
        private Dictionary<string, ReadOnlyCollection<string>> _transportSizes;
        private Dictionary<string, IJourneyTypeInfo> _journeyTypes;
        private Dictionary<string, ICityInfo> _cities;
        private Dictionary<string, IJourneyInfo> _journeys;
        private List<IJourneyInfo> _allJourneys;
        private Dictionary<string, ReadOnlyCollection<IJourneyInfo>> _journeysForJourneySets;

        private Task _asyncLoadTask;

        public bool hasFinishedLoading
        {
            get
            {
                // Task.IsCompleted is also true for a faulted task, so this signals that loading
                // ended, not that it succeeded; an exception thrown while parsing is held in
                // asyncLoadTask.
                return _asyncLoadTask != null && _asyncLoadTask.IsCompleted;
            }
        }

        public Task asyncLoadTask
        {
            get
            {
                return _asyncLoadTask;
            }
        }

        public ITags tags
        {
            get
            {
                return _tags;
            }
        }

        public Utils.ReadOnlyDictionary<string, ReadOnlyCollection<string>> transportCategories
        {
            get
            {
                return _transportCategories.AsReadOnly();
            }
        }

        public Utils.ReadOnlyDictionary<string, ReadOnlyCollection<string>> transportMediums
        {
            get
            {
                return _transportMediums.AsReadOnly();
            }
        }

        public Utils.ReadOnlyDictionary<string, ReadOnlyCollection<string>> transportSizes
        {
            get
            {
                return _transportSizes.AsReadOnly();
            }
        }

        public Utils.ReadOnlyDictionary<string, IJourneyTypeInfo> journeyTypes
        {
            get
            {
                return _journeyTypes.AsReadOnly();
            }
        }

        public Utils.ReadOnlyDictionary<string, ICityInfo> cities
        {
            get
            {
                return _cities.AsReadOnly();
            }
        }

        public Utils.ReadOnlyDictionary<string, IJourneyInfo> journeys
        {
            get
            {
                return _journeys.AsReadOnly();
            }
        }

        public ReadOnlyCollection<IJourneyInfo> allJourneys
        {
            get
            {
                return _allJourneys.AsReadOnly();
            }
        }

        public Utils.ReadOnlyDictionary<string, ReadOnlyCollection<IJourneyInfo>> journeysForJourneySets
        {
            get
            {
                return _journeysForJourneySets.AsReadOnly();
            }
        }


        public IJourneyTypeInfo JourneyTypeForCondition(string condition)
        {
            return _journeyTypes.GetOrDefault(condition);
        }

        /// <summary>
        /// Returns the first category whose list holds the type, in dictionary enumeration order,
        /// or null when none does.
        /// </summary>
        public string TransportCategoryFromTransportType(string transportType)
        {
            foreach (var transportCategoryKey in transportCategories.Keys)
            {
                if (transportCategories[transportCategoryKey].Contains(transportType))
                {
                    return transportCategoryKey;
                }
            }
            return null;
        }

        public string TransportMediumFromTransportType(string transportType)
        {
            foreach (var transportMediumKey in transportMediums.Keys)
            {
                if (transportMediums[transportMediumKey].Contains(transportType))
                {
                    return transportMediumKey;
                }
            }
            return null;
        }

        /// <summary>
        /// Only the "huge" and "small" keys map to an enum value; a match under any other key keeps
        /// the search going, so such types fall through to Normal.
        /// </summary>
        public TransportSize TransportSizeFromTransportType(string transportType)
        {
            foreach (var transportSizeKey in transportSizes.Keys)
            {
                if (transportSizes[transportSizeKey].Contains(transportType))
                {
                    if (transportSizeKey == "huge")
                    {
                        return TransportSize.Huge;
                    }
                    else if (transportSizeKey == "small")
                    {
                        return TransportSize.Small;
                    }
                }
            }
            return TransportSize.Normal; //default
        }

        /// <summary>
        /// Matches only an identical ordered sequence of section names; the first such journey in
        /// enumeration order wins, and null means no match.
        /// </summary>
        public IJourneyInfo FindJourneyWhichFollowsRouteSections(IEnumerable<string> routeSectionNames)
        {
            foreach (IJourneyInfo journey in journeys.Values)
            {
                if (journey.routeSectionDatas.Select(data => data.routeSectionName).SequenceEqual(routeSectionNames))
                {
                    return journey;
                }
            }
            return null;
        }

        /// <summary>
        /// Uses approximate vector equality, so nearby floating-point positions still match; the
        /// first such city is returned.
        /// </summary>
        public ICityInfo FindCityAtLocation(Vector2 location)
        {
            foreach (var city in cities.Values)
            {
                if (Utils.Approx.Equals(city.location, location))
                {
                    return city;
                }
            }
            return null;
        }

        public void Awake()
        {
            new Utils.Profiling.Timer();

            // ----== Synchronous preparations ==----
            // Load data from the resource blocks (must happen on main thread)
            var mapDataJson = Resources.Load<TextAsset>(mapDataResourceLocation);
            string mapDataJsonText = mapDataJson.text;

            var routeDataJson = Resources.Load<TextAsset>(routeDataResourceLocation);
            string routeDataJsonText = routeDataJson.text;


            // ----== Asynchronous preparations ==----
            _asyncLoadTask = Task.Run(() => {
                var mapData = Utils.JSON.Deserialise(mapDataJsonText);
                var routeData = Utils.JSON.Deserialise(routeDataJsonText);

                _tags = new Tags(mapData["tags"]);
                _transportCategories = ReadDictionary(mapData["transportCategories"]);
                _transportMediums = ReadDictionary(mapData["transportMediums"]);
                _transportSizes = ReadDictionary(mapData["transportSizes"]);
                _journeyTypes = ReadJourneyTypes(mapData["journeyTypes"]);
                

                _cities = ReadCities(mapData["cities"]);
                _journeys = ReadJourneys(mapData["journeys"], cities, routeData);
                // Snapshot of the journey table's values, used by BuildJourneySetDictionary and
                // allJourneys.
                _allJourneys = new List<IJourneyInfo>(journeys.Values);
                _journeysForJourneySets = BuildJourneySetDictionary();
            });

            _asyncLoadTask.ContinueWithOnMainThread(task => {
            });
        }

        RouteGenerator CreateRouteGenerator(Utils.ReadOnlyDictionary<string, ICityInfo> cities, JToken routeData)
        {
            return new RouteGenerator(routeData, cities);
        }

        /// <summary>
        /// Maps each group name to the transport type strings listed under it.
        /// </summary>
        static Dictionary<string, ReadOnlyCollection<string>> ReadDictionary(JToken rootToken)
        {
            return rootToken.ToObject<Dictionary<string, ReadOnlyCollection<string>>>();
        }
        
		Dictionary<string, IJourneyTypeInfo> ReadJourneyTypes(JToken journeyTypesData)
		{
            var journeyTypesDataObject = journeyTypesData as JObject;

			var journeyTypes = new Dictionary<string, IJourneyTypeInfo>();
            foreach (var kvp in journeyTypesDataObject)
			{
				journeyTypes[kvp.Key] = new JourneyTypeInfo(kvp.Key, kvp.Value);
			}
			return journeyTypes;
		}

        /// <summary>
        /// Each city gets this object as its owner along with its JSON key as its name.
        /// </summary>
        Dictionary<string, ICityInfo> ReadCities(JToken citiesData)
        {
            var citiesDataObject = citiesData as JObject;

            var cities = new Dictionary<string, ICityInfo>();
            foreach (var kvp in citiesDataObject)
            {
                cities[kvp.Key] = new CityInfo(this, kvp.Key, kvp.Value);
            }
            return cities;
        }

        /// <summary>
        /// One route generator is built and shared by every journey. Each journey is stored under
        /// its JSON key, and the loop also registers it as an outbound journey on its start city,
        /// which relies on that city being a CityInfo.
        /// </summary>
        Dictionary<string, IJourneyInfo> ReadJourneys(JToken journeysData, Utils.ReadOnlyDictionary<string, ICityInfo> cities, JToken routeData )
        {
            var journeysDataObject = journeysData as JObject;
            var routeGenerator = CreateRouteGenerator(cities, routeData);

            var journeys = new Dictionary<string, IJourneyInfo>();
            foreach (var kvp in journeysDataObject)
            {
                var name = kvp.Key;
                IJourneyInfo journey = new JourneyInfo(this, name, kvp.Value, routeGenerator);
                journeys[journey.name] = journey;

                ((CityInfo)journey.startCity).AddOutboundJourney(journey);
            }
            return journeys;
        }
        
        /// <summary>
        /// Groups journeys by info.journeySet and skips those without a set. Within a set, journeys
        /// keep their allJourneys order, and a set only exists if at least one journey names it.
        /// </summary>
        Dictionary<string, ReadOnlyCollection<IJourneyInfo>> BuildJourneySetDictionary()
        {
            var journeySets = new Dictionary<string, IList<IJourneyInfo>>();
            foreach (var journey in allJourneys)
            {
                var journeySetKey = journey.info.journeySet;
                if (journeySetKey != null)
                {
                    if (!journeySets.ContainsKey(journeySetKey))
                    {
                        journeySets[journeySetKey] = new List<IJourneyInfo>();
                    }
                    journeySets[journeySetKey].Add(journey);

                }
            }

            var result = new Dictionary<string, ReadOnlyCollection<IJourneyInfo>>();
            foreach (var journeySetEntry in journeySets)
            {
                result[journeySetEntry.Key] = new ReadOnlyCollection<IJourneyInfo>(journeySetEntry.Value);
            }
            return result;
        }
    }
}
