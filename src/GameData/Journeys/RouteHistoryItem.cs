/*
 * Represents one stretch of a route: a timed journey plus the progress range from initialProgress
 * to partialProgress that was actually travelled. Start time, end time and distance are all
 * derived from that range. Items are saved either through Json.NET on the private fields or
 * through parseData and CreateFromParseData. That dictionary form stores times both in minutes and
 * in nanoseconds, and reading prefers nanoseconds when they are present.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

using Newtonsoft.Json;
using GameResources.MapData;
using Utils;

namespace GameData.Journeys
{
    [JsonObject(MemberSerialization.OptIn)]
    public class RouteHistoryItem : IRouteHistoryItem
    {
        #region IRouteHistoryItem
        public JourneyWithTimeScale journeyWithTiming { get { return _journeyWithTiming; } }
        public IJourneyInfo journey { get { return journeyWithTiming.journey; } }
        /// <summary>
        /// Both times come from the timing at the progress bounds, not from departure and arrival,
        /// so a partial item ends before arrival.
        /// </summary>
        public Time startTime { get { return _journeyWithTiming.TimeAtProgress(initialProgress); } }
        public Time endTime { get { return _journeyWithTiming.TimeAtProgress(partialProgress); } }
        public double initialProgress { get { return _initialProgress; } }
        public double partialProgress { get { return _partialProgress; } }
        /// <summary>
        /// Example: a journey of 1000 units travelled from 0.25 to 0.75 gives 500. A reversed range
        /// gives 0.
        /// </summary>
        public float surfaceDistance { get { return journey.surfaceDistance * (float)System.Math.Max(partialProgress - initialProgress, 0); } }
        public string transportType { get { return _transportType; } set { _transportType = value; } }
        public bool crossesDateLine { get { return journey.crossesDateLine; } }

        public float TimeProgressAtClockTime(Time clockTime)
        {
            // Both the elapsed seconds and the span are measured from startTime, so the
            // normalisation runs over the travelled range only.
            float secondsSinceStart = (clockTime - startTime).secondsFloat;
            float spanSeconds = (endTime - startTime).secondsFloat;

            return Maths.NormClamp(secondsSinceStart, 0f, spanSeconds);
        }

        public string Validate()
        {
            if (journeyWithTiming.journey == null)
            {
                // don't really want to throw exceptions here, other data is more important, so just return a message
                return "RouteHistoryItem's route is null, is this an old save?";
            }

            // Departure equal to arrival is allowed, and only a strictly later departure is
            // rejected.
            if (journeyWithTiming.departureTime > journeyWithTiming.arrivalTime)
            {
                return "RouteHistoryItem's arrival time is before its departure time?";
            }
            return null;
        }
        public ReadOnlyCollection<ICityInfo> citiesOnRoute { get { return journey.citiesOnJourney; } }
        #endregion

        /// <summary>
        /// CreateFromParseData fills the fields after using this constructor.
        /// </summary>
        public RouteHistoryItem() { }

        /// <summary>
        /// Overloads that take no initial progress leave _initialProgress at 0, so the item starts
        /// at the journey's beginning.
        /// </summary>
        public RouteHistoryItem(IJourneyInfo journey, Time startTime, Time endTime, float partialProgress)
        {
            _journeyWithTiming = new JourneyWithTimeScale(journey, startTime, endTime);
            _partialProgress = partialProgress;
        }

        public RouteHistoryItem(IJourneyInfo journey, Time startTime, Time endTime, float initialProgress, float partialProgress)
        {
            _journeyWithTiming = new JourneyWithTimeScale(journey, startTime, endTime);
            _initialProgress = initialProgress;
            _partialProgress = partialProgress;
        }

        public RouteHistoryItem(JourneyWithTimeScale journeyWithTiming, double partialProgress)
        {
            _journeyWithTiming = new JourneyWithTimeScale(journeyWithTiming);
            _partialProgress = partialProgress;
        }

        public RouteHistoryItem(JourneyWithTimeScale journeyWithTiming, double initialProgress, double partialProgress)
        {
            _journeyWithTiming = new JourneyWithTimeScale(journeyWithTiming);
            _initialProgress = initialProgress;
            _partialProgress = partialProgress;
        }

        #region Parse
        [JsonProperty] JourneyWithTimeScale _journeyWithTiming;
        [JsonProperty] string _transportType;
        [JsonProperty] double _initialProgress;
        [JsonProperty] double _partialProgress;

        public object parseData
        {
            get
            {
                var data = new Dictionary<string, object>();
                data["routeWithTiming"] = _journeyWithTiming.parseData;
                // Minutes and nanoseconds are both written for each time. Reading uses nanoseconds
                // when that key exists.
                data["_startTime"] = _journeyWithTiming.departureTime.minutes;
                data["_endTime"] = _journeyWithTiming.arrivalTime.minutes;
                data["_startTimeNanoseconds"] = _journeyWithTiming.departureTime.nanoseconds;
                data["_endTimeNanoseconds"] = _journeyWithTiming.arrivalTime.nanoseconds;
                data["_initialProgress"] = _initialProgress;
                data["_partialProgress"] = _partialProgress;
                data["transportType"] = transportType;

                return data;
            }
        }

        public static RouteHistoryItem CreateFromParseData(object obj)
        {
            RouteHistoryItem item = new RouteHistoryItem();

            var parseData = (IDictionary<string, object>)obj;

            Time startTime;

            // Data without the nanoseconds key falls back to the minutes value.
            if (parseData.ContainsKey("_startTimeNanoseconds"))
            {
                startTime = Time.ForNanoseconds(Convert.ChangeType<long>(parseData["_startTimeNanoseconds"]));
            }
            else
            {
                startTime = Time.ForMinutes(Convert.ChangeType<int>(parseData["_startTime"]));
            }

            Time endTime;

            if (parseData.ContainsKey("_endTimeNanoseconds"))
            {
                endTime = Time.ForNanoseconds(Convert.ChangeType<long>(parseData["_endTimeNanoseconds"]));
            }
            else
            {
                endTime = Time.ForMinutes(Convert.ChangeType<int>(parseData["_endTime"]));
            }

            // A null journey makes this whole item null, and RouteHistory.CreateFromParseData then
            // returns a null history.
            var routeWithTiming = JourneyWithTimeScale.CreateFromParseData(parseData["routeWithTiming"], startTime, endTime);
            //route passed may be null.

            if (routeWithTiming != null)
            {
                item._journeyWithTiming = routeWithTiming;
                // _initialProgress is optional and stays 0 when absent. _partialProgress and
                // transportType are read with the indexer, which throws KeyNotFoundException if
                // either key is missing.
                if (parseData.TryGetValue("_initialProgress", out object initialProgressValue))
                {
                    item._initialProgress = Convert.ChangeType<double>(initialProgressValue);
                }

                item._partialProgress = Convert.ChangeType<double>(parseData["_partialProgress"]);
                item._transportType = Convert.ChangeType<string>(parseData["transportType"]);

                return item;
            }

            return null;
        }
        #endregion
    }
}
