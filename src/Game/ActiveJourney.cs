/*
 * Tracks one journey in progress. It wraps a JourneyWithTimeScale, turns the stored
 * overallProgress into position, distance and heading, and works out when each story section is
 * due from the start and arrival times. The Change methods retime or divert the trip, mostly by
 * passing AddTiming the current progress and time before a new arrival at progress 1.0. Custom
 * journeys are registered with the journey data and with the globe view's custom journey manager.
 * The travelling cast is recomputed after construction and after loading rather than saved.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Utils;
using GameData.Journeys;
using GameResources;
using GameResources.Conversation;
using GameResources.MapData;
using GameViews.Globe;

using Time = Utils.Time;
using JsonProperty = Newtonsoft.Json.JsonPropertyAttribute;
using JsonObject = Newtonsoft.Json.JsonObjectAttribute;
using OnDeserialized = System.Runtime.Serialization.OnDeserializedAttribute;
using StreamingContext = System.Runtime.Serialization.StreamingContext;

namespace Game {
    /// <summary>
    /// Only members marked JsonProperty are saved; _charactersOnJourney is not, which is why
    /// OnDeserializedMethod recomputes it.
    /// </summary>
    [JsonObject(Newtonsoft.Json.MemberSerialization.OptIn)]
    public class ActiveJourney : IActiveJourneyMutable {
        [JsonProperty]
        bool _performedPassDayActivity;

        /// <summary>
        /// Starts at the journey's day count; compared with journeyStorySectionsTold to find the
        /// last section and to stop scheduling once all are told.
        /// </summary>
        [JsonProperty]
        public int numberOfStorySections { get; set; }

        [JsonProperty(Order = 2)]
        JourneyWithTimeScale _journeyWithTiming;

        public ICityInfo destinationCity {
            get { return journey.destinationCity; }
        }

        public IJourneyInfo journey {
            get {
                if (_journeyWithTiming != null)
                    return _journeyWithTiming.journey;

                return null;
            }
        }

        /// <summary>
        /// Order 1 places this before _journeyWithTiming, so when Json.NET reads the fields in that
        /// order the custom journey is registered before the timing object loads. The getter is
        /// null for non-custom journeys, so only custom routes are written.
        /// </summary>
        [JsonProperty(Order = 1)]
        IJourneyInfo customJourney {
            get {
                if (journey != null && journey.isCustom)
                    return journey;

                return null;
            }

            // Null is ignored. A journey is added to both the journey data's custom list and the
            // globe's custom manager only when the manager has none by that name, so loading twice
            // does not add it twice.
            set {
                if (value != null) {
                    var journeyName = value.name;
                    if (customJourneyManager.GetJourneyWithName(journeyName) == null) {
                        customJourneyInfos.AddCustomJourney(value);
                        customJourneyManager.AddCustomJourney(value);
                    }
                }
            }
        }

        [JsonProperty]
        bool routeIsCustomised {
            get {
                return journeyWithTiming.routeIsCustomised;
            }
        }


         public int startDayNumber {
             get {
                return (int)startTime.days;
             }
         }

         public Time startTime {
             get {
                 return _journeyWithTiming.departureTime;
             }
         }

        public Time startTimeOfDay {
            get {
                return startTime.hoursPart;
            }
        }

        public int arrivalDayNumber {
             get {
                return (int)arrivalTime.days;
             }
         }

         public Time arrivalTime {
             get {
                 return _journeyWithTiming.arrivalTime;
             }

            // Assigning arrival, including with +=, passes progress 1.0 and the new time to
            // AddTiming rather than storing a field here.
            set {
                _journeyWithTiming.AddTiming(1.0, value);
            }
         }

        public Time arrivalTimeOfDay {
            get {
                return arrivalTime.hoursPart;
            }
        }

        [JsonProperty]
        string _transportTitle;
        /// <summary>
        /// The getter falls back to the journey's display name only while the stored title is null.
        /// </summary>
        public string transportTitle {
            get {
                if (_transportTitle != null)
                    return _transportTitle;

                return journey.displayName;
            }

            set {
                _transportTitle = value;
            }
        }

        [JsonProperty]
        bool _seenDepartureContent;
        public bool seenDepartureContent {
            get {
                return _seenDepartureContent;
            }

            set {
                _seenDepartureContent = value;
            }
        }

        [JsonProperty]
        int _journeyStorySectionsTold;
        public int journeyStorySectionsTold {
            get {
                return _journeyStorySectionsTold;
            }

            set {
                 _journeyStorySectionsTold = value;
            }
        }

        /// <summary>
        /// E.g. start day 3 with 2 sections told gives day 4; with none told it gives day 2, the
        /// day before departure.
        /// </summary>
        public int dayOfContentLastSeen {
            get {
                return journeyStorySectionsTold + startDayNumber - 1;
            }
        }

        [JsonProperty]
        double _overallProgress;
        /// <summary>
        /// ChangeJourneyTo converts this to a distance before diverting and back to a progress on
        /// the new route afterwards.
        /// </summary>
        public double overallProgress {
            get {
                return _overallProgress;
            }

            set {
                _overallProgress = value;
            }
        }

        public bool departureContentPending {
            get {
                return (journey.departKnot != null) && !(seenDepartureContent);
            }
        }

        public bool firstContentShown {
            get {
                return (seenDepartureContent || (journeyStorySectionsTold > 0));
            }
        }

        public bool lastContentShown {
            get {
                return numberOfStorySections <= journeyStorySectionsTold;
            }
        }

        public Vector2 coordinates {
            get {
                return journeyWithTiming.CoordinatesAtProgress(overallProgress);
            }
        }

        public float distanceCovered {
            get {
                return journeyWithTiming.DistanceAtProgress(overallProgress);
            }
        }

        public float distance {
            get {
                return journey.surfaceDistance;
            }
        }

        public float headingDirection {
            get {
                return journeyWithTiming.HeadingDirectionAtProgress(overallProgress);
            }
        }

        /// <summary>
        /// Absolute time the next content is due; departure content comes one hour after start, and
        /// Time.maxValue is returned once every section is told.
        /// </summary>
        public Time timeOfNextStoryChunk {
            get {
                Time nextChunkTime = Time.zero;

                // These locals hold full start and arrival times, not time of day, so the clamps
                // below compare absolute times.
                var journeyStartTime = startTime;
                var journeyArrivalTime = arrivalTime;

                var expectedFirstContentTime = journeyStartTime + Time.ForHours(1);

                if (departureContentPending) {
                    nextChunkTime = expectedFirstContentTime;
                }
                else {
                    // E.g. start day 3 with one section told: the next content is index 2 and
                    // belongs to day 4.
                    var destinationDay = startDayNumber + journeyStorySectionsTold;
                    var nextDayContentToShow = journeyStorySectionsTold + 1;

                    // A customised route ignores the per-day content times and uses the default
                    // story time for every section.
                    var requestedTimeOnDay = routeIsCustomised ? GameData.Constants.kJourneyDefaultStoryTime : journey.TimeOfContentOnDay(nextDayContentToShow);
                    var requestedTime = Time.zero;
                    // A negative time of day means the content is tied to reaching a city, so its
                    // time is when the route's progress reaches that city. With no city, or one
                    // the route never reaches (MaxValue progress), requestedTime stays zero; only
                    // the first- and last-section rules below can move it from there.
                    if (requestedTimeOnDay < Time.zero) {
                        var requestedCity = journey.CityToHitOnDay(nextDayContentToShow);
                        if (requestedCity != null) {
                            var requiredProgress = journeyWithTiming.ProgressRequiredToHit(requestedCity);
                            if (requiredProgress < Single.MaxValue) {
                                requestedTime = TimeToHitProgress(requiredProgress);
                            }
                        }
                    }
                    else {
                        requestedTime = Time.ForDays(destinationDay) + requestedTimeOnDay;
                    }

                    if (numberOfStorySections <= journeyStorySectionsTold)
                        return Time.maxValue;

                    // Last section: at least 04:00 on the arrival day, then bounded by start + 2h
                    // and arrival − 1h. E.g. start day 5 09:00 and arrival day 7 18:00: a request
                    // of day 7 02:00 becomes day 7 04:00, and day 7 20:00 is clamped to 17:00. The
                    // first section of a longer trip is instead kept at least three hours after
                    // departure.
                    if (journeyStorySectionsTold == numberOfStorySections - 1) {
                        var expectedTimeOffLine = Time.ForDays(arrivalDayNumber) + Time.ForHours(4);

                        // Keep it all on the same day
                        var expectedStart = journeyStartTime + Time.ForHours(2);
                        var expectedEnd = journeyArrivalTime - Time.ForHours(1);

                        nextChunkTime = Time.Clamp(Time.Max(requestedTime, expectedTimeOffLine), expectedStart, expectedEnd);
                    }
                    else if (journeyStorySectionsTold == 0) {
                        // Keep 2 hours between departure and first chunk
                        nextChunkTime = Time.Max(requestedTime, expectedFirstContentTime + Time.ForHours(2));
                    }
                    else {
                        nextChunkTime = requestedTime;
                    }
                }

                return nextChunkTime;
            }
        }

        /// <summary>
        /// Each static accessor returns null when the link before it is missing, so
        /// customJourneyInfos and customJourneyManager are null without game data or a globe view.
        /// </summary>
        static IJourneyData journeyData {
            get {
                return GameData.Static.journeyData;
            }
        }

        static ICustomJourneyInfosMutable customJourneyInfos {
            get {
                if (journeyData == null) 
                    return null;
                
                return journeyData.customJourneysMutable;
            }
        }

        static IJourneyManager journeyManager {
            get { 
                if (GameViews.Static.globeView == null) 
                    return null;

                return GameViews.Static.globeView.journeyManager;
            } 
        }

        static ICustomJourneyManagerMutable customJourneyManager {
            get { 
                if (journeyManager == null) 
                    return null;

                return journeyManager.customJourneyManagerMutable;
            } 
        }

        public bool performedPassDayActivity {
            get {
                return _performedPassDayActivity;
            }
        }

        [JsonProperty]
        bool _haveTalkedToFogg;
        public bool haveTalkedToFogg {
            get {
                return _haveTalkedToFogg;
            }

            set {
                _haveTalkedToFogg = value;
            }
        }

        public JourneyWithTimeScale journeyWithTiming {
            get {
                return _journeyWithTiming;
            }
        }

        public ActiveJourney() {}

        public ActiveJourney(IJourneyInfo journey, Time startTime, Time endTime) {
            _performedPassDayActivity = false;
            _journeyWithTiming = new JourneyWithTimeScale(journey, startTime, endTime);
            _transportTitle = journey.displayName;
            // Must follow the timing assignment, since CalculateCharactersOnJourney reads
            // this.journey through _journeyWithTiming.
            _charactersOnJourney = CalculateCharactersOnJourney();
            numberOfStorySections = journey.info.numberOfDays;
        }

        /// <summary>
        /// Keeps every cast member whose IsOnJourney accepts this journey, keyed by name; a
        /// repeated name keeps the last one seen.
        /// </summary>
        IDictionary<string, ICastMember> CalculateCharactersOnJourney() {
            var allCast = GameResources.Static.conversationData.castMembers;
            var journey = this.journey;

            var result = new Dictionary<string, ICastMember>();
            foreach (var castMember in allCast.Values) {
                if (castMember.IsOnJourney(journey)) {
                    result[castMember.name] = castMember;
                }
            }

            return result;
        }

        /// <summary>
        /// Moves the arrival time of day by timeDelta without changing its day. E.g. arrival day 4
        /// 20:00 with +5h gives 25h, clamped to 23:00, so day 4 23:00; with −21h it becomes 01:00.
        /// The result is never earlier than currentTime.
        /// </summary>
        public void ChangeArrivalTimeBy(Time timeDelta, Time currentTime) {
            var currentDays = arrivalTime.days;
            var arrivalTimeOfDay = Time.Clamp(arrivalTime.hoursPart + timeDelta, Time.ForHours(1), Time.ForHours(23));
            var timeToSet = Time.ForDays(currentDays) + arrivalTimeOfDay;
            timeToSet = Time.Max(timeToSet, currentTime);

            // Nothing is recorded when the time is unchanged. Otherwise AddTiming first gets the
            // current progress and currentTime, then the arrival setter adds progress 1.0 at the
            // new time.
            if (arrivalTime != timeToSet) {
                _journeyWithTiming.AddTiming(overallProgress, currentTime);
                arrivalTime = timeToSet;
            }
        }

        /// <summary>
        /// Diverts to a new destination while keeping the distance already covered. Since distance
        /// equals journey.surfaceDistance, the Min on the covered distance caps it at the route
        /// length when progress exceeds 1. Afterwards numberOfStorySections is the told count plus
        /// daysOfStory.
        /// </summary>
        public void ChangeJourneyTo(ICityInfo newDestinationCity, int daysOfStory, Time currentTime, IJourneyInfo journeyToCopy) {
            // We want any new trip to represent the fact that we're currently at the same position we were
            // when the diversion was called
            var currentDistance = Mathf.Min((float)overallProgress * distance, journey.surfaceDistance);

           _journeyWithTiming = _journeyWithTiming.CreateDivertedJourneyTo(newDestinationCity, currentDistance, journeyToCopy);
            // A diverted route whose arrival lies in the past is given currentTime as its arrival.
            if (_journeyWithTiming.arrivalTime < currentTime) {
                _journeyWithTiming.AddTiming(1.0, currentTime);
            }

            // The new route can be shorter than the distance already covered, so the distance is
            // capped again before converting it back to progress.
            currentDistance = Mathf.Min(currentDistance, _journeyWithTiming.journey.surfaceDistance);
            customJourneyManager.AddCustomJourney(_journeyWithTiming.journey);
            
            overallProgress = _journeyWithTiming.ProgressAtDistance(currentDistance);
            numberOfStorySections = journeyStorySectionsTold + daysOfStory;

            // E.g. current day 10 with 3 story days gives day 13, and the preferred window below
            // runs to day 15. An arrival on day 12 becomes currentTime plus 3 days. An arrival on
            // day 18 at 14:00 moves back 3 whole days to day 15 at 14:00. Arrivals on days 13 to
            // 15 are kept.
            var newArrivalDay = (int)currentTime.days + daysOfStory;
            if (currentDistance > 0) {
                // If we've travelled any distance then do our best to maintain the current schedule, since
                // we've shifted currentDistance along the new path we will arrive in roughly the same time
                var maximumPrefferedArrivalDay = newArrivalDay + 2;
                var arrivalTimeForDestination = _journeyWithTiming.arrivalTime;
                if (_journeyWithTiming.arrivalTime.days < newArrivalDay) {
                    arrivalTimeForDestination = currentTime + Time.ForDays(daysOfStory);
                }
                else if (_journeyWithTiming.arrivalTime.days > maximumPrefferedArrivalDay) {
                    arrivalTimeForDestination = _journeyWithTiming.arrivalTime - Time.ForDays(_journeyWithTiming.arrivalTime.days - maximumPrefferedArrivalDay);
                }

                _journeyWithTiming.AddTiming(overallProgress, currentTime);
                _journeyWithTiming.AddTiming(1.0, arrivalTimeForDestination);
            }
            else {
                // If we've not travelled anywhere then just set a new overall journey time based on currentTime
                var arrivalTimeForDestination = _journeyWithTiming.arrivalTime;
                // With no distance covered, the old arrival is pushed by daysOfStory days if its
                // day is before the new arrival day or it is already past. Both tests set the same
                // value from the old arrival, so the days are not added twice.
                if (_journeyWithTiming.arrivalTime.days < newArrivalDay) {
                    arrivalTimeForDestination = _journeyWithTiming.arrivalTime + Time.ForDays(daysOfStory);
                }

                if (_journeyWithTiming.arrivalTime < currentTime) {
                    arrivalTimeForDestination = _journeyWithTiming.arrivalTime + Time.ForDays(daysOfStory);
                }
                _journeyWithTiming.AddTiming(1.0, arrivalTimeForDestination);
            }
        }

        /// <summary>
        /// Adds daysToTravel sections and moves arrival by as many days, after giving AddTiming the
        /// current progress and its time. E.g. −2 on a 3-section trip leaves 1 section. If the
        /// current time is then past arrival, arrival becomes current time + 2h when the hour plus
        /// 2 is below 23 (15:00 gives 17:00). At 21:00 the section change is undone instead.
        /// </summary>
        public void ChangeJourneyLengthBy(int daysToTravel) {
            if (daysToTravel == 0)
                return;

            var currentOverallTime = journeyWithTiming.TimeAtProgress(overallProgress);

            this.numberOfStorySections += daysToTravel;
            if (this.numberOfStorySections == 1 && currentOverallTime > arrivalTime) {
                // Shortening to 1 day journey, and mustn't be longer than 1 day
                if (currentOverallTime.hoursPart.hours + 2 < 23) {
                    journeyWithTiming.AddTiming(overallProgress, currentOverallTime);
                    arrivalTime = currentOverallTime + Time.ForHours(2);
                }
                else {
                    // Wont be able to do a 1 day journey because it's too late in the day
                    this.numberOfStorySections -= daysToTravel;
                }
            }
            else {
                journeyWithTiming.AddTiming(overallProgress, currentOverallTime);
                arrivalTime += Time.ForDays(daysToTravel);
            }
        }

        /// <summary>
        /// Sets the remaining sections to daysToTravel and shifts arrival by remainingDaysDelta
        /// days at progress 1.0, after giving AddTiming the current progress and its time.
        /// </summary>
        public void ChangeJourneyLengthRemainingTo(int daysToTravel) {
            this.numberOfStorySections = journeyStorySectionsTold + daysToTravel;

            var currentOverallTime = journeyWithTiming.TimeAtProgress(overallProgress);
            journeyWithTiming.AddTiming(overallProgress, currentOverallTime);

            // The change in days remaining, eg, if daysToTravel is 3, 
            // and there were originally 5 days to arrival, the remaining days delta is -2
            var remainingDaysDelta = daysToTravel
                                        - ((arrivalTime - currentOverallTime).days);

            journeyWithTiming.AddTiming(1.0, journeyWithTiming.arrivalTime + Time.ForDays(remainingDaysDelta));
        }

        /// <summary>
        /// Filters the journey's cast. A lock variable must be set in the player's ink flags.
        /// fromDay and untilDay, when above 0, bound the told count. Any departure city must be
        /// reachable on the current route. E.g. fromDay 2 and untilDay 4 admit a character only
        /// while 2 or 3 sections have been told.
        /// </summary>
        public IDictionary<string, ICastMember> ConverseCharacterDataOnDay(int dayNumber) {
            var validData = new Dictionary<string, ICastMember>();

            foreach (var castEntry in _charactersOnJourney.Values) {
                var isValid = true;

                if (castEntry.lockVariable != null) {
                    if (!Static.player.ValueOfInkFlag(castEntry.lockVariable)) {
                        isValid = false;
                    }
                }

                int untilDay = castEntry.untilDay;
                if (isValid && untilDay > 0 && journeyStorySectionsTold >= untilDay) {
                    isValid = false;
                }

                int fromDay = castEntry.fromDay;
                if (isValid && fromDay > 0 && journeyStorySectionsTold < fromDay) {
                    isValid = false;
                }

                var departsCity = castEntry.departsAtCity;
                if (isValid && departsCity != null && 
                    journeyWithTiming.ProgressRequiredToHit(departsCity) >= Single.MaxValue) {
                    isValid = false;
                }

                if (isValid) {
                    validData[castEntry.name] = castEntry;
                }
            }

            // Callers get null rather than an empty dictionary when nobody qualifies.
            if (validData.Count == 0)
                return null;

            return validData;
        }

        public void DisableTravelMenu(bool disable) {
            _performedPassDayActivity = disable;
        }

        /// <summary>
        /// Double.MaxValue when the next chunk falls after arrival, which includes the
        /// Time.maxValue returned once all sections are told.
        /// </summary>
        public double nextStorySectionProgress {
            get {
                return ProgressRequriedToHitTime(timeOfNextStoryChunk);
            }
        }

        /// <summary>
        /// Runs after Json.NET fills the saved fields; the cast is not saved, so it is recomputed
        /// from the loaded journey.
        /// </summary>
        [OnDeserialized]
        internal void OnDeserializedMethod(StreamingContext context) {
            _charactersOnJourney = CalculateCharactersOnJourney();
        }

        Time TimeToHitProgress(Single progress) {
            return journeyWithTiming.TimeAtProgress(progress);
        }

        double ProgressRequriedToHitTime(Time time) {
            if (time > arrivalTime)
                return Double.MaxValue;

            return journeyWithTiming.ProgressAtTime(time);
        }

        IDictionary<string, ICastMember> _charactersOnJourney;
    }
}
