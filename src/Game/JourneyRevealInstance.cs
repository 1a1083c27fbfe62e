/*
 * Runs one animated reveal of a group of journeys from its start city by growing each journey's
 * discoveredDistance every frame. The constructor collects the group's mutable journeys, activates
 * those that leave the start city, starts elastic camera tracking and sets the pause lengths.
 * Update waits out an initial pause and then advances the active journeys. When a journey reaches
 * a via city or its destination, journeys that start there are activated with the rest of that
 * frame's time, and finished journeys are then dropped. The camera follows a growing box around
 * the journey tips. The instance completes once both pauses have run out and no journey is
 * growing; tracking then stops and the demonstrated cities are reset.
 */
using System.Collections.Generic;
using System.Linq;
using GameResources.MapData;
using GameViews;
using GameViews.Globe;
using Parse;
using UnityEngine;

namespace Game
{
    public class JourneyRevealInstance
    {
        /// <summary>
        /// Margin added around each journey tip when the framing box grows, in the relative
        /// coordinates that LocationToLocationEastOf returns.
        /// </summary>
        private const float kElasticTrackBorderWidth = 0.0025f;
        private const float kDefaultFillSpeed = 0.03f;
        private const float kSkipSpeedMultiplier = 5f;
        /// <summary>
        /// Fill speed used once the user has clicked. At 0.14999999 against the default 0.03, it is
        /// about five times faster.
        /// </summary>
        private const float kFastFillSpeed = 0.14999999f;
        private const float kTimeBasedFillSpeedMultiplier = 0.5f;
        private const float kInitialPauseTime = 0.45f;
        private const float kEndPauseTime = 0.65f;
        private const float kMinCameraDist = 0.1f;
        private const float kCameraDistAtLongTime = 1f;
        private const float kLongTimeForDistanceCalculation = 10f;

        /// <summary>
        /// Journeys currently growing. A journey joins when its start city is reached and leaves
        /// once fully discovered.
        /// </summary>
        private IList<IJourneyMutable> _activeJourneys;
        /// <summary>
        /// Every journey in this group; searched for the journeys that start at each newly reached
        /// city.
        /// </summary>
        private IList<IJourneyMutable> _journeysInvolved;
        private JourneyRevealSetData _data;

        private float _initialPauseTime = 0f;
        private float _runningTime = 0f;
        private float _initialPauseTimeRemaining = 0f;
        private float _endingPauseTimeRemaining = 0f;

        /// <summary>
        /// Cities already reached. A city is processed only once, and this set lists the cities
        /// whose demonstrated flag is cleared at the end.
        /// </summary>
        private ICollection<ICityInfo> _passedCities = new HashSet<ICityInfo>();

        /// <summary>
        /// Framing box relative to the start city. It starts inverted so the first tip sets both
        /// bounds, and after that it only grows.
        /// </summary>
        private Vector2 _minFramingCoordsRelative = new Vector2(float.MaxValue, float.MaxValue);
        private Vector2 _maxFramingCoordsRelative = new Vector2(float.MinValue, float.MinValue);

        public JourneyRevealInstance(JourneyRevealSetData data)
        {
            _data = data;
            _journeysInvolved = new List<IJourneyMutable>();
            foreach(IJourneyInfo info in journeysToReveal)
            {
               _journeysInvolved.Add(globeView.journeyManager.mutableJourneys[info]);
            }
            _activeJourneys = new List<IJourneyMutable>();
            foreach (IJourneyMutable journey in _journeysInvolved)
            {
                // Only journeys leaving the start city grow at first. If none do, nothing grows
                // and the instance finishes once its pauses have run out.
                if (journey.journeyInfo.startCity == startCity)
                {
                    _activeJourneys.Add(journey);
                }
            }

            // Tracking starts before InitialisePauseTimes because that method reads
            // elasticTrackPoint to size the initial pause.
            globeCameraControls.StartElasticTracking();
            InitialisePauseTimes();
        }

        public ICityInfo startCity => _data.startCity;
        public IDictionary<ICityInfo, ICollection<IJourneyInfo>> journeysToRevealByCity => _data.journeysToRevealByCity;
        public IEnumerable<IJourneyInfo> journeysToReveal => _data.journeysToReveal;

        public bool isComplete
        {
            get
            {
                // Exact comparison with zero works because both pause counters are clamped with
                // Mathf.Max and so reach exactly 0.
                return _initialPauseTimeRemaining == 0f && _activeJourneys.Count == 0 && _endingPauseTimeRemaining == 0;
            }
        }

        public bool userHasClicked
        {
            get;
            set;
        }

        public float runningTime => _runningTime;

        public void Update(float deltaTime)
        {
            if (!isComplete)
            {
                // Running time includes the initial pause; revealingTime subtracts the pause again
                // for the speed ramp.
                _runningTime += deltaTime;
                if(_initialPauseTimeRemaining > 0)
                {
                    _initialPauseTimeRemaining = Mathf.Max(_initialPauseTimeRemaining - deltaTime, 0);
                }
                else
                {
                    // Maps each city reached this frame to the part of the frame left after
                    // reaching it.
                    IDictionary<ICityInfo, float> citiesPassedWithDeltaTimeRemaained = new Dictionary<ICityInfo, float>();
                    foreach (IJourneyMutable journey in _activeJourneys)
                    {
                        UpdateActiveJourney(journey, deltaTime, ref citiesPassedWithDeltaTimeRemaained);
                    }

                    //iterate over passed cities to update their states and newJourneys
                    while (citiesPassedWithDeltaTimeRemaained.Count > 0)
                    {
                        // Cities are processed one at a time, and journeys started from a city can
                        // queue more cities, so the loop runs until none are pending. Each city
                        // goes into _passedCities before its journeys grow, so it cannot be queued
                        // again and the loop ends.
                        ICityInfo city = citiesPassedWithDeltaTimeRemaained.First().Key;
                        float cityDeltaTime = citiesPassedWithDeltaTimeRemaained.First().Value;

                        _passedCities.Add(city);
                        globeView.cityManager.GetCity(city).isBeingDemonstrated = true;
                        
                        citiesPassedWithDeltaTimeRemaained.Remove(city);
                        
                        //Aggregate newJourneys
                        IList<IJourneyMutable> newJourneys = new List<IJourneyMutable>();
                        foreach (IJourneyMutable journey in _journeysInvolved)
                        {
                            if (journey.journeyInfo.startCity == city)
                            {
                                newJourneys.Add(journey);
                            }
                        }

                        // New journeys join the active list and grow right away by the leftover
                        // time. Their tips therefore start partway along instead of waiting for
                        // the next frame.
                        _activeJourneys.AddRange(newJourneys);

                        //Update newJourneys
                        foreach (IJourneyMutable journey in newJourneys)
                        {
                            UpdateActiveJourney(journey, cityDeltaTime, ref citiesPassedWithDeltaTimeRemaained);
                        }
                    }

                    //clear completed journeys
                    _activeJourneys.RemoveIf(delegate (IJourneyMutable journey) 
                    {
                        return journey.discoveredDistance >= journey.journeyInfo.surfaceDistance;
                    });
                }

                // The end pause counts down only while no journey is growing. With no active
                // journeys, it also counts down during the initial pause.
                if (_activeJourneys.Count == 0)
                {
                    _endingPauseTimeRemaining = Mathf.Max(_endingPauseTimeRemaining - deltaTime, 0);
                }

                UpdateElasticTracking();
                
                // Checked again after this frame's updates, so tracking stops and cities are reset
                // on the frame the instance completes.
                if (isComplete)
                {
                    globeCameraControls.StopElasticTracking();
                    UndemonstrateAllPassedCities();
                }
            }
        }

        void UndemonstrateAllPassedCities()
        {
            foreach (ICityInfo city in _passedCities)
            {
                globeView.cityManager.GetCity(city).isBeingDemonstrated = false;
            }
        }

        Vector3 elasticTrackPoint
        {
            get
            {
                // The camera target is built from the start city and a box around every active tip
                // seen so far.
                var centreCoords = startCity.location;
                foreach (IJourneyMutable journey in _activeJourneys)
                {
                    Vector2 journeyCoordinates = journey.journeyInfo.GetCoordinatesAtDistance(journey.discoveredDistance);
                    var coordsRelativeToStart = GlobeMaths.LocationToLocationEastOf(centreCoords,  journeyCoordinates);
                    // A relative x above 0.9 is shifted down by 1, so 0.95 is framed as -0.05.
                    if (coordsRelativeToStart.x > 0.9f)
                    {
                        coordsRelativeToStart.x -= 1f;
                    }

                    _minFramingCoordsRelative.x = Mathf.Min(_minFramingCoordsRelative.x, coordsRelativeToStart.x - kElasticTrackBorderWidth);
                    _minFramingCoordsRelative.y = Mathf.Min(_minFramingCoordsRelative.y, coordsRelativeToStart.y - kElasticTrackBorderWidth);
                    _maxFramingCoordsRelative.x = Mathf.Max(_maxFramingCoordsRelative.x, coordsRelativeToStart.x + kElasticTrackBorderWidth);
                    _maxFramingCoordsRelative.y = Mathf.Max(_maxFramingCoordsRelative.y, coordsRelativeToStart.y + kElasticTrackBorderWidth);
                }

                var minFramingCoords = GlobeMaths.LocationFromLocationEastOf(centreCoords, _minFramingCoordsRelative);
                var maxFramingCoords = GlobeMaths.LocationFromLocationEastOf(centreCoords, _maxFramingCoordsRelative);
                // All four corners of the box go to LookAtPointForCoords so the look-at point
                // covers the whole box.
                var minMaxFramingCoords = new Vector2(minFramingCoords.x, maxFramingCoords.y);
                var maxMinFramingCoords = new Vector2(maxFramingCoords.x, minFramingCoords.y);

                var trackPoint = globeCameraControls.LookAtPointForCoords(new[] { minFramingCoords, maxFramingCoords, minMaxFramingCoords, maxMinFramingCoords });
                // The y of the result is replaced by the point 90% of the way from the relative
                // box's lowest y to its highest. For a box from 0.1 to 0.3, that gives 0.28. The z
                // is passed as the second argument to UpdateElasticTracking.
                trackPoint.y = Mathf.Lerp(_minFramingCoordsRelative.y, _maxFramingCoordsRelative.y, 0.9f);
                return trackPoint;
            }
        }
        
        static IGlobeView globeView { get { return GameViews.Static.globeView; } }
        void UpdateElasticTracking()
        {
            // Restarts tracking if it was stopped while this instance is running.
            if (!globeCameraControls.isElasticTracking)
            {
                globeCameraControls.StartElasticTracking();
            }

            var trackPoint = elasticTrackPoint;
            globeCameraControls.UpdateElasticTracking(trackPoint, trackPoint.z);
        }

        void UpdateActiveJourney(IJourneyMutable journey, float deltaTime, ref IDictionary<ICityInfo, float> citiesPassedWithDeltaTimeRemaining)
        {
            float deltaDiscoveredDistance = discoveryRate * deltaTime;
            
            float updatedDiscoveredDistanceBeforeClamping = journey.discoveredDistance + deltaDiscoveredDistance;
            
            float prevDiscoveredDistance = journey.discoveredDistance;
            // Growth is rate times frame time, clamped at the journey's surface distance. The tip
            // never overshoots, and finishing is detected by reaching that distance exactly.
            float newDiscoveredDistance = Mathf.Min(updatedDiscoveredDistanceBeforeClamping, journey.journeyInfo.surfaceDistance);
            
            journey.discoveredDistance = newDiscoveredDistance;
            
            foreach (IViaCityInfo viaCity in journey.journeyInfo.viaCities)
            {
                ICityInfo info = viaCity.viaCity;
                float viaCityDist = viaCity.surfaceDistance;
                if (!_passedCities.Contains(info))
                {
                    // A via city counts as reached when it lies after the previous tip and at or
                    // before the new one. A via city at distance 0 is never reported.
                    if(prevDiscoveredDistance < viaCityDist && viaCityDist <= newDiscoveredDistance)
                    {
                        AddPassedCityToDictionary(info, viaCityDist, prevDiscoveredDistance, newDiscoveredDistance, deltaTime, ref citiesPassedWithDeltaTimeRemaining);
                    }
                }
            }

            ICityInfo destinationCity = journey.journeyInfo.destinationCity;
            float endDistance = journey.journeyInfo.surfaceDistance;
            if (!_passedCities.Contains(destinationCity))
            {
                // The Mathf.Min clamp makes this exact equality hold on the frame the journey
                // finishes.
                if (newDiscoveredDistance == endDistance)
                {
                    AddPassedCityToDictionary(destinationCity, endDistance, prevDiscoveredDistance, newDiscoveredDistance, deltaTime, ref citiesPassedWithDeltaTimeRemaining);
                }
            }
        }

        void AddPassedCityToDictionary(ICityInfo city, float surfaceDistanceToCity, float prevDiscoveredDistance, float newDiscoveredDistance, float deltaTime, ref IDictionary<ICityInfo, float> citiesPassedWithDeltaTimeRemaining)
        {
            float currentDeltaTime;
            // When the tip has moved, the leftover time comes from mapping the city's distance
            // from the range between the previous and new tips onto the range from deltaTime down
            // to 0. When it has not moved, the whole deltaTime is used.
            if (prevDiscoveredDistance < newDiscoveredDistance)
            {
                currentDeltaTime = Utils.Maths.ConvertBetweenRanges(surfaceDistanceToCity, prevDiscoveredDistance,
                    newDiscoveredDistance, deltaTime, 0f);
            } 
            else //if no time has passed if shared by several journeys
            {
                currentDeltaTime = deltaTime;
            }

            // If several journeys reach the same city in one frame, the smallest leftover time is
            // kept. For example, 0.05 s and 0.02 s give 0.02 s.
            float dictDeltaTime = citiesPassedWithDeltaTimeRemaining.GetOrDefault(city, deltaTime);
            citiesPassedWithDeltaTimeRemaining[city] = Mathf.Min(currentDeltaTime, dictDeltaTime);
        }

        void InitialisePauseTimes()
        {
            // The distance from the current look-at point to the first track point goes through
            // NormClamp with 0.25 and 0.5, and the result is added to the 0.45 s base pause.
            float pauseDist = Utils.Maths.NormClamp(GlobeMaths.SurfaceDistanceBetweenCoordinates(globeCameraControls.lookAtCoordinates, elasticTrackPoint), 0.25f, 0.5f);

            _initialPauseTime = kInitialPauseTime + pauseDist;
            _initialPauseTimeRemaining = _initialPauseTime;
            _endingPauseTimeRemaining = kEndPauseTime;
        }

        static IGame game
        {
            get
            {
                return Static.game;
            }
        }

        static GlobeCameraControls globeCameraControls
        {
            get
            {
                if(game == null)
                {
                    return null;
                }

                return game.globeCameraControls;
            }
        }

        /// <summary>
        /// Time since the initial pause ended; zero or negative while the pause is still running.
        /// </summary>
        float revealingTime => _runningTime - _initialPauseTime;

        float discoveryRate
        {
            get
            {
                // Base speed times a ramp that rises by 0.5 for each second of revealing. After 2
                // s without a click, 0.03 * (1 + 2 * 0.5) = 0.06 per second.
                var baseRate = userHasClicked ? kFastFillSpeed : kDefaultFillSpeed;
                var timeRate = 1f + revealingTime * kTimeBasedFillSpeedMultiplier;
                var finalRate = baseRate * timeRate;

                return finalRate;
            }
        }
    }
}
