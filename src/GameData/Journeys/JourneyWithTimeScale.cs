/*
 * Maps a journey along a map route onto game time by keeping an ordered list of progress records,
 * each pairing a fraction of the route's surface distance (0 to 1) with the time it is reached.
 * Constructors seed that list from departure and arrival times plus fixed via-city stops, from a
 * diversion of an existing journey, from a copy, or from saved dictionary data, and AddTiming
 * inserts further points in order. Time and progress queries find the two records that bracket the
 * input and interpolate linearly between them, then convert progress to distance, coordinates or
 * heading through the journey info. The records and the journey name round-trip through Newtonsoft
 * JSON, and a dictionary save form writes the records plus per-section time scalars, or a point
 * string for custom routes, which CreateFromParseData turns back into a journey. The first and
 * last records define departure and arrival, so the list must not be empty when those are read.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using GameResources.MapData;
using Newtonsoft.Json;
using UnityEngine;
using Utils;
using Convert = Utils.Convert;
using Time = Utils.Time;

namespace GameData.Journeys
{
    /// <summary>
    /// Only members marked JsonProperty are serialised: the progress record list and the
    /// _journeyName property, which resolves the journey on load.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class JourneyWithTimeScale 
    {
        public IJourneyInfo journey
        {
            get { return _journey; }
        }
        public bool routeIsCustomised { get { return journey.isCustom; } }
        /// <summary>
        /// Mean speed over the whole trip in surface-distance units per second; the time span is
        /// arrival minus departure, taken from the first and last records.
        /// </summary>
        public float averageSpeed { get { return journey.surfaceDistance / (arrivalTime - departureTime).secondsFloat; } }

        //---------------------------//
        //---Speed and Time Methods--//
        //---------------------------//

        public float ProgressSpeedAtProgress(float progress)
        {
            // Speed over the record segment that brackets the progress, not an instantaneous
            // value: for a 1000-unit journey with records at 0.2 and 0.5 that are 300 seconds
            // apart, the distance change is 300 and the speed is 1 unit per second. Progress
            // before the first record uses the first segment, and progress beyond the last record
            // uses the final one.
            ProgressRecord lowerRecord, higherRecord;
            FindProgressRecordsForProgress(progress, out lowerRecord, out higherRecord);
            float distanceChange = journey.surfaceDistance * (float)(higherRecord.progress - lowerRecord.progress);
            Time timeDifference = (higherRecord.time - lowerRecord.time);
            float speed = distanceChange / timeDifference.secondsFloat;
            return speed;
        }

        public float ProgressSpeedAtTime(Time time)
        {
            // Same segment-average speed as ProgressSpeedAtProgress, but the bracketing segment is
            // chosen by time instead of by progress.
            ProgressRecord lowerRecord, higherRecord;
            FindProgressRecordsForTime(time, out lowerRecord, out higherRecord);
            float distanceChange = journey.surfaceDistance * (float)(higherRecord.progress - lowerRecord.progress);
            Time timeDifference = higherRecord.time - lowerRecord.time;
            float speed = distanceChange / timeDifference.secondsFloat;
            return speed;
        }

        #region ---- internal details ----
        /// <summary>
        /// One point on the journey's timeline: progress is the fraction of the journey's surface
        /// distance covered and time is when it is reached. It is a struct, so changing a list
        /// entry means reading it out, editing the copy and writing it back.
        /// </summary>
        private struct ProgressRecord
        {
            public ProgressRecord(double progress, Time time)
            {
                this.progress = progress;
                this.time = time;
            }
            public double progress;
            public Time time;
        }

        private IJourneyInfo _journey;

        /// <summary>
        /// Kept ordered by both progress and time, from the first record (departure) to the last
        /// (arrival); every interpolation assumes that order.
        /// </summary>
        [JsonProperty]
        private List<ProgressRecord> _progressRecords = new List<ProgressRecord>();

        public Time departureTime
        {
            // Reading this on an empty record list throws, as List indexing does.
            get { return _progressRecords[0].time; }
        }

        public Time arrivalTime
        {
            get { return _progressRecords[_progressRecords.Count - 1].time; }
        }


        /// <summary>
        /// Newtonsoft can call this when deserialising, after which the JsonProperty members supply
        /// the records and, through _journeyName, the journey.
        /// </summary>
        public JourneyWithTimeScale() { }

        public JourneyWithTimeScale(IJourneyInfo journey, Time departureTime, Time arrivalTime)
        {
            _journey = journey;
            // Progress 0 at departure anchors the start; the arrival record at progress 1 is
            // appended after any via-city records.
            _progressRecords.Add(new ProgressRecord(0.0, departureTime));

            ReadOnlyCollection<InterCityRoute> routes = journey.interCityRoutes;
            // With a single route there are no via cities, so only the two end records are made.
            if (routes.Count > 1)
            {
                ReadOnlyCollection<IViaCityInfo> viaCities = journey.viaCities;
                // Truncated to a whole day so that via-city times count from the start of the
                // departure day.
                int departureDay = (int)departureTime.days;

                float totalDistance = 0;
                float journeyDistance = journey.surfaceDistance;

                // Route i ends at via city i, so the running distance after adding it gives that
                // city's progress; the last route ends at the destination, which the arrival
                // record covers, so it is left out of the loop.
                for (int i = 0; i < routes.Count - 1; i++)
                {
                    InterCityRoute route = routes[i];
                    IViaCityInfo viaCity = viaCities[i];

                    totalDistance += route.surfaceDistance;
                    float progress = totalDistance / journeyDistance;

                    // Only via cities with a set day (1 or more) and hour (0 or more) get a fixed
                    // time; others are left to interpolation. Example: departure on day 3 with
                    // onDay 2 and hourOfDay 14 gives day 4 plus 14 hours. These records are
                    // appended as given, so the list stays ordered only while the via times fall
                    // between departure and arrival.
                    if (viaCity.onDay > 0 && viaCity.hourOfDay >= 0)
                    {
                        int daysAfter = viaCity.onDay-1;
                        Time hoursAfter = Time.ForHours(viaCity.hourOfDay);
                        Time viaArrivalTime = Time.ForDays(departureDay + daysAfter) + hoursAfter;
                        _progressRecords.Add(new ProgressRecord(progress, viaArrivalTime));
                    }
                }
            }

            _progressRecords.Add(new ProgressRecord(1.0, arrivalTime));
        }

        /// <summary>
        /// Builds a journey that follows the original route up to distanceSoFar and then the divert
        /// route to the new destination, keeping the original timing for the shared part.
        /// </summary>
        public JourneyWithTimeScale(JourneyWithTimeScale originalJourney, ICityInfo newDestinationCity, float distanceSoFar, IJourneyInfo divertRoute)
        {
            float originalPathDistance = originalJourney.journey.surfaceDistance;
            // Fraction of the original route already covered; records beyond it are dropped below.
            float distanceProgressSoFar = distanceSoFar / originalPathDistance;
            _journey = CustomJourneyInfo.CreateDivertedJourney(originalJourney.journey, newDestinationCity, distanceSoFar, divertRoute);
            float customPathDistance = _journey.surfaceDistance;
            // Converts fractions of the original length into fractions of the diverted length,
            // which holds because both share the first distanceSoFar units. Example: an original
            // length of 100 with distanceSoFar 40 gives 0.4; a diverted length of 80 gives a
            // scalar of 1.25, and 0.4 becomes 0.5, which is 40 of 80.
            float distanceProgressScalar = originalPathDistance / customPathDistance;
            // A new list, so removing and rescaling here leaves the original journey's records as
            // they were.
            _progressRecords = new List<ProgressRecord>(originalJourney._progressRecords);

            //Cancel all the remaining progress records
            for (int i = _progressRecords.Count - 1; i >= 0; i--)
            {
                // The loop runs from the end so each RemoveAt leaves the indices still to be
                // visited unchanged; records exactly at the divert progress are kept.
                if (_progressRecords[i].progress > distanceProgressSoFar)
                    _progressRecords.RemoveAt(i);
            }

            //Rebase the prior progress records to the new journey's progress amounts
            Time timeAtDivert = originalJourney.TimeAtProgress(distanceProgressSoFar);
            // The divert time comes from the untouched original records; adding it before
            // rescaling makes the divert point the last record, so it is rescaled with the rest.
            AddTiming(distanceProgressSoFar, timeAtDivert);
            for (int i = 0; i < _progressRecords.Count; i++)
            {
                ProgressRecord record = _progressRecords[i];
                record.progress *= distanceProgressScalar;
                // Keeps each rescaled progress within 0 to 1.
                record.progress = Utils.Maths.Clamp01(record.progress);
                _progressRecords[i] = record;
            }

            //Continue to the final destination
            float speedAtDivert = originalJourney.ProgressSpeedAtProgress(distanceProgressSoFar);

            // After rescaling, the last record is the divert point.
            ProgressRecord newEndRecord = _progressRecords[_progressRecords.Count - 1];
            double progressRemaining = 1f - newEndRecord.progress;
            if (progressRemaining > 0.0)
            {
                // Without a usable speed at the divert point, the rest of the trip takes 1000
                // days, and that same figure caps any computed time.
                Time timeToDestination = Time.ForDays(1000);
                if (speedAtDivert > 1e-10)
                {
                    // Remaining fraction times the diverted length gives the distance left,
                    // divided by the speed of the segment the divert fell in. Example: 0.5 left of
                    // 80 units at 2 units per second takes 20 seconds.
                    double secondsRequired = progressRemaining * customPathDistance / speedAtDivert;
                    timeToDestination = Time.Min(timeToDestination, Time.ForSeconds(secondsRequired));
                }
                // If the divert point already sits at progress 1, no further record is added and
                // it serves as arrival.
                AddTiming(1.0, newEndRecord.time + timeToDestination);
            }
        }

        public JourneyWithTimeScale(JourneyWithTimeScale copyJourneyWithTiming)
        {
            // The journey info is shared with the source journey; the record list is taken through
            // CopyShallow.
            _journey = copyJourneyWithTiming.journey;
            _progressRecords = copyJourneyWithTiming._progressRecords.CopyShallow();
        }

        public JourneyWithTimeScale CreateDivertedJourneyTo(ICityInfo newDestinationCity, float distanceSoFar, IJourneyInfo divertRoute)
        {
            // Convenience wrapper over the diverting constructor; this journey itself is not
            // changed.
            return new JourneyWithTimeScale(this, newDestinationCity, distanceSoFar, divertRoute);
        }

        public void AddTiming(double progress, Time time)
        {
            // The scan stops at the first record with the same time or progress, which is removed
            // so the new one takes its slot, or at the first record later in time or progress,
            // before which the new one goes; if neither occurs, the new record is appended.
            // Example: with records (0, t0) and (1, t1), a new (0.4, t) between them stops at
            // index 1 and is inserted there.
            int i = 0;
            for (i = 0; i < _progressRecords.Count; i++)
            {
                ProgressRecord progressRecord = _progressRecords[i];
                if (time == progressRecord.time || progress == progressRecord.progress)
                {
                    _progressRecords.RemoveAt(i);
                    break;
                }
                if (progressRecord.time > time || progressRecord.progress > progress)
                {
                    break;
                }
            }
            _progressRecords.Insert(i, new ProgressRecord(progress,time));
        }

        //---------------------------//
        //--------Query Methods------//
        //---------------------------//

        public Vector2 CoordinatesAtProgress(double progress)
        {
            // Progress is scaled to surface distance before asking the journey for a point, so
            // progress 0.5 on a 1000-unit journey asks for distance 500.
            float distance = (float)progress * journey.surfaceDistance;
            Vector2 coordinates = journey.GetCoordinatesAtDistance(distance);
            return coordinates;
        }
        
        public double ProgressAtTime(Time time)
        {
            // Times before departure or after arrival are pinned to the ends, so the result stays
            // within the first and last records' progress.
            time = Time.Clamp(time, departureTime, arrivalTime);
            ProgressRecord lowerRecord, higherRecord;
            FindProgressRecordsForTime(time, out lowerRecord, out higherRecord);
            double timeSpan = (higherRecord.time - lowerRecord.time).secondsDouble;
            // Linear interpolation within the bracketing segment: with records (0.2 at 100 s) and
            // (0.5 at 400 s), a time of 250 s maps to 0.35.
            double progress = Utils.Maths.ConvertBetweenRanges((time - lowerRecord.time).secondsDouble, 0.0, timeSpan, lowerRecord.progress, higherRecord.progress);
            return progress;
        }

        public Vector2 CoordinatesAtTime(Time time)
        {
            double progress = ProgressAtTime(time);
            return CoordinatesAtProgress(progress);
        }

        public Time TimeAtProgress(double progress)
        {
            ProgressRecord lowerRecord, higherRecord;
            FindProgressRecordsForProgress(progress, out lowerRecord, out higherRecord);

            // The inverse of ProgressAtTime: the position of progress within its bracketing
            // segment, as a 0 to 1 fraction, drives a time lerp. With records (0.2, 100 s) and
            // (0.5, 400 s), progress 0.35 gives 250 s.
            double lerpValue = Maths.ConvertBetweenRanges(progress, lowerRecord.progress, higherRecord.progress, 0, 1);
            Time time = Time.Lerp(lowerRecord.time, higherRecord.time, lerpValue);
            return time;
        }

        public float ProgressAtDistance(float distance)
        {
            float totalDistance = journey.surfaceDistance;
            // The negated test also catches NaN, so zero, negative or undefined lengths all count
            // as already arrived and return 1.
            if (!(totalDistance > 0f))
                return 1f;
            float progress = distance / totalDistance;
            return progress;
        }

        public float DistanceAtProgress(double progress)
        {
            float distance = journey.surfaceDistance * (float)progress;
            return distance;
        }

        public float TimeProgressAtDistance(float distance)
        {
            // Goes from distance to progress to time through the records, then expresses that time
            // as the fraction of the departure-to-arrival span, clamped to 0 to 1.
            float progress = ProgressAtDistance(distance);

            Time time = TimeAtProgress(progress);
            Time departure = departureTime;
            Time arrival = arrivalTime;

            float totalSeconds = (time - departure).secondsFloat;
            float totalSecondsInJourney = (arrival - departure).secondsFloat;

            float timeProgress = Mathf.Clamp01(totalSeconds / totalSecondsInJourney);
            return timeProgress;
        }

        public float DistanceAtTimeProgress(float timeProgress)
        {
            Time departure = departureTime;
            // Time progress is a fraction of the departure-to-arrival span; ProgressAtTime then
            // clamps and interpolates it to a distance fraction.
            Time timeDifference = (arrivalTime - departure) * timeProgress;
            Time timeAtProgress = departure + timeDifference;
            double progress = ProgressAtTime(timeAtProgress);
            float distance = DistanceAtProgress(progress);
            return distance;
        }

        /// <summary>
        /// Returns the track progress required to reach the 'city', relative to the current position and route.
        /// </summary>
        /// <param name="city">The city that would be being travelled to.</param>
        /// <returns>The track progress required.</returns>
        public float ProgressRequiredToHit(ICityInfo city)
        {
            //Check for city off route
            if (journey.DistanceRequiredToHit(city) == float.MaxValue)
                return float.MaxValue;

            // The distance is converted to a fraction of this journey's surface distance; the
            // off-route MaxValue case is returned before this division.
            return journey.DistanceRequiredToHit(city) / journey.surfaceDistance;
        }

        public float HeadingDirectionAtProgress(double progress)
        {
            // Heading is looked up by surface distance, so progress is scaled first.
            float distanceProgress = (float)progress * journey.surfaceDistance;
            return journey.HeadingDirectionAtDistance(distanceProgress);
        }


        //---------------------------//
        //---------Parse Methods-----//
        //---------------------------//

        public object parseData
        {
            get
            {
                // Record data and section data are both written, so a loader can use the exact
                // records when present or rebuild the timing from the per-section scalars.
                var dictionary = new Dictionary<string, object>();
                dictionary["journeyName"] = journey.name;
                dictionary["routeIsCustomised"] = routeIsCustomised ? 1 : 0;//Bool not supported by Parse
                dictionary["progressRecords"] = GenerateProgressRecordData();
                dictionary["timedRouteSections"] = GenerateTimedRouteSectionData();
                return dictionary;
            }
        }

        /// <summary>
        /// Throws exceptions for invalid data
        /// </summary>
        public static JourneyWithTimeScale CreateFromParseData(object parseData, Time startTime, Time endTime)
        {
            // The cast throws if parseData is not a string-keyed object dictionary, and missing
            // required keys throw through the indexers.
            var dictionary = (IDictionary<string, object>)parseData;

            // Without loaded map data no journey can be resolved, so null is returned.
            if (mapData == null)
            {
                return null;
            }

            // Written as 1 or 0 by parseData.
            var routeIsCustomised = Convert.ChangeType<int>(dictionary["routeIsCustomised"]);
            if (routeIsCustomised == 1)
            {
                // A custom route is saved as one section holding the whole point string, so only
                // the first entry is read.
                var timedRouteSection = (IDictionary<string, object>)((IList<object>)dictionary["timedRouteSections"])[0];
                var routeData = (IDictionary<string, object>)timedRouteSection["routeSectionForSave"];
                string endWaypointName = routeData.GetOrDefault("endWaypointName") as string;
                // Points are separated by '#', matching what GenerateTimedRouteSectionData writes,
                // and each is parsed by Maths.Vector2FromiOSString.
                IList<Vector2> points = ((string)(routeData["pointArrayString"])).Split('#').Select((pointString) => Maths.Vector2FromiOSString(pointString)).ToList();

                ICityInfo originCity = mapData.FindCityAtLocation(points.First());
                ICityInfo destinationCity = null;
                // A saved destination name takes priority; otherwise the city at the last point is
                // used.
                if (endWaypointName != null)
                {
                    destinationCity = mapData.cities[endWaypointName];
                }
                else
                {
                    destinationCity = mapData.FindCityAtLocation(points.Last());
                }

                IJourneyInfo fullyCustomJourneyInfo = FullyCustomJourneyInfo.CreateFullyCustomJourney(originCity, destinationCity, points);
                // Custom routes are rebuilt from the start and end times only; saved progress
                // records are not read on this path.
                return new JourneyWithTimeScale(fullyCustomJourneyInfo, startTime, endTime);
            }
            else
            {
                IJourneyInfo journey = null;
                // A named map journey is tried first; if the name is absent or unknown, the route
                // section list below is used to find one.
                string thisJourneyName = dictionary.GetOrDefault("journeyName") as string;
                if (thisJourneyName != null)
                {
                    journey = mapData.journeys.GetOrDefault(thisJourneyName);
                }

                //Get timed route sections
                IList<Pair<string, float>> infos = new List<Pair<string, float>>();
                // Each section pairs its name with the time scalar written by
                // GenerateTimedRouteSectionData, in saved order.
                foreach (IDictionary<string, object> sectionInfo in (IList<object>)dictionary["timedRouteSections"])
                {
                    float progressPerDistanceScalar = Convert.ChangeType<float>(sectionInfo["progressPerDistanceScalar"]);
                    var routeSectionData = ((IDictionary<string, object>)sectionInfo["routeSectionForSave"]);
                    string routeSectionName = (string)routeSectionData["name"];
                    infos.Add(new Pair<string, float>(routeSectionName, progressPerDistanceScalar));
                }

                if (journey == null)
                {
                    var routeSectionNames = infos.Select((info) => info.first);
                    journey = mapData.FindJourneyWhichFollowsRouteSections(routeSectionNames);
                }

                //If a journey exists, all is well
                if (journey != null)        
                {
                    // Exact saved records are preferred; the cast gives null unless the value is a
                    // List of objects, which sends loading to the scalar path.
                    var progressRecords = dictionary.GetOrDefault("progressRecords") as List<object>;
                    if (progressRecords != null)
                    {
                        var originalRecords = RecreateProgressRecordsFromParseData(progressRecords);
                        return new JourneyWithTimeScale(journey, originalRecords);
                    }
                    else
                    {
                        var timeProgressScalars = infos.Select((info) => info.second);
                        return new JourneyWithTimeScale(journey, startTime, endTime, timeProgressScalars);
                    }
                }
            }

            // Reached when no journey could be found by name or by sections.
            return null;
        }

        /// <summary>
        /// The inverse of the non-custom branch of GenerateTimedRouteSectionData: each saved
        /// scalar, times the section length divided by the journey length, gives the share of total
        /// time spent in that section, and the shares accumulate and are lerped between departure
        /// and arrival.
        /// </summary>
        private JourneyWithTimeScale(IJourneyInfo journey, Time departureTime, Time arrivalTime, IEnumerable<float> timeProgressPerDistanceScalars)
        {
            _journey = journey;
            _progressRecords.Add(new ProgressRecord(0.0, departureTime));

            float journeyDistance = journey.surfaceDistance;
            float inverseSurfaceDistance = 1f / journeyDistance;
            IEnumerator<float> timeScalars = timeProgressPerDistanceScalars.GetEnumerator();
            float lastDistance = 0f;
            float lastTimeProgress = 0f;
            foreach (RouteSectionData data in journey.routeSectionDatas)
            {
                timeScalars.MoveNext();
                // Example: journey 1000, section 250, scalar 1.2: prog is 0.0012 and timeToUse is
                // 0.3, so that section takes 30% of the travel time.
                float prog = timeScalars.Current * inverseSurfaceDistance;
                float dist = data.surfaceDistance;

                // Clamping keeps accumulated section lengths from overshooting the journey length.
                float newDistance = Mathf.Clamp(lastDistance + dist, 0, journeyDistance);
                float progress = Mathf.Clamp01(newDistance / journeyDistance);

                float timeToUse = prog * dist;
                float newTimeProgress = lastTimeProgress + timeToUse;
                Time time = Time.Lerp(departureTime, arrivalTime, newTimeProgress);
                _progressRecords.Add(new ProgressRecord(progress, time));

                lastDistance = newDistance;
                lastTimeProgress = newTimeProgress;
            }

            // A final record pins arrival at progress 1 whatever the accumulated time shares add
            // up to.
            _progressRecords.Add(new ProgressRecord(1.0, arrivalTime));
        }

        private JourneyWithTimeScale(IJourneyInfo journeyInfo, IList<ProgressRecord> progressRecords)
        {
            _journey = journeyInfo;
            double lastProgress = 0.0;
            Time lastTime = Time.minValue;
            foreach (ProgressRecord record in progressRecords)
            {
                // Records that go backwards in progress or past 1.0 are skipped, so the kept list
                // has non-decreasing progress.
                if (record.progress >= lastProgress && record.progress <= 1.0 && record.time >= lastTime)
                {
                    _progressRecords.Add(record);
                    lastProgress = record.progress;
                }
            }
        }

        private object GenerateProgressRecordData()
        {
            List<Dictionary<string, object>> parseData = new List<Dictionary<string, object>>();
            foreach (ProgressRecord record in _progressRecords)
            {
                var dictionary = new Dictionary<string, object>();
                // Time is stored as a nanosecond count, which RecreateProgressRecordsFromParseData
                // reads back with Time.ForNanoseconds.
                dictionary["progress"] = record.progress;
                dictionary["time"] = record.time.nanoseconds;//new game to new game only, so any day is okay
                parseData.Add(dictionary);
            }
            return parseData;
        }

        private static List<ProgressRecord> RecreateProgressRecordsFromParseData(List<object> parseData)
        {
            var parsedRecords = new List<ProgressRecord>();
            foreach (object recordData in parseData)
            {
                var record = recordData as Dictionary<string, object>;
                // Convert.ChangeType turns whatever numeric type was loaded into float and long.
                float progress = Convert.ChangeType<float>(record["progress"]);
                Time time = Time.ForNanoseconds(Convert.ChangeType<long>(record["time"]));
                ProgressRecord progressRecord = new ProgressRecord(progress, time);
                parsedRecords.Add(progressRecord);
            }
            return parsedRecords;
        }

        private object GenerateTimedRouteSectionData()
        {
            var parseData = new List<Dictionary<string, object>>();
            // Custom routes are saved as one section holding the destination name and the points,
            // written as "{x,y}" in invariant culture and joined by '#'; this is the form
            // CreateFromParseData splits and parses.
            if (routeIsCustomised)
            {
                var sectionDictionary = new Dictionary<string, object>();
                var points = journey.journeyPoints.Select((point) => ("{" + point.x.ToString(CultureInfo.InvariantCulture) + "," + point.y.ToString(CultureInfo.InvariantCulture) + "}"));
                string pointArrayString = String.Join("#", points.ToArray());
                sectionDictionary["routeSectionForSave"] = new Dictionary<string, string>()
                {
                    {"endWaypointName", journey.destinationCity.name},
                    {"pointArrayString", pointArrayString}
                };
                parseData.Add(sectionDictionary);
            }
            else
            {
                float distanceTotal = journey.surfaceDistance;
                float inverseSurfaceDistance = 1f / distanceTotal;
                float lastDistance = 0f;
                float lastTimeProgress = 0f;
                foreach (var route in journey.interCityRoutes)
                {
                    if (route.routeSectionDatas.Count > 0)
                    {
                        foreach (RouteSectionData routeSectionData in route.routeSectionDatas)
                        {
                            var sectionDictionary = new Dictionary<string, object>();

                            //Add progress per distance scalar to dictionary
                            float surfaceDistance = routeSectionData.surfaceDistance;
                            // Capped at the journey length, matching the clamp used when the
                            // scalars are read back.
                            float newDistance = Mathf.Min(lastDistance + surfaceDistance, distanceTotal);
                            float newTimeProgress = TimeProgressAtDistance(newDistance);
                            // The scalar is the change in time progress per unit of section
                            // length, times the journey length. Example: journey 1000, section
                            // 250, time progress going from 0.1 to 0.4 gives 0.3 / 250 * 1000 =
                            // 1.2, which the scalar constructor turns back into 0.3.
                            float distProgress = (newTimeProgress - lastTimeProgress) / surfaceDistance / inverseSurfaceDistance;
                            sectionDictionary["progressPerDistanceScalar"] = distProgress;

                            //Add name
                            sectionDictionary["routeSectionForSave"] = new Dictionary<string, string>()
                            {
                                {"name", routeSectionData.routeSectionName}
                            };

                            parseData.Add(sectionDictionary);

                            lastDistance = newDistance;
                            lastTimeProgress = newTimeProgress;
                        }
                    }
                    else //Direct Route
                    {
                        // A route with no sections writes no entry, but its distance and elapsed
                        // time still advance, so the next section's scalar covers only that
                        // section's own time.
                        lastDistance += route.surfaceDistance;
                        lastTimeProgress = TimeProgressAtDistance(lastDistance);
                    }
                }
            }
            return parseData;
        }

        private void FindProgressRecordsForProgress(double progress, out ProgressRecord lowerRecord, out ProgressRecord higherRecord)
        {
            // Walks from the second record and stops at the first one whose progress reaches the
            // target, pairing it with the one before; if none does, the last two records are used.
            // With fewer than two records both outputs stay default.
            higherRecord = new ProgressRecord();
            lowerRecord = new ProgressRecord();
            for(int i = 1; i < _progressRecords.Count; i++)
            {
                higherRecord = _progressRecords[i];
                if (higherRecord.progress >= progress || i == _progressRecords.Count - 1)
                {
                    lowerRecord = _progressRecords[i - 1];
                    break;
                }
            }
        }

        private void FindProgressRecordsForTime(Time time, out ProgressRecord lowerRecord, out ProgressRecord higherRecord)
        {
            // Same bracketing as FindProgressRecordsForProgress, but it compares times.
            higherRecord = new ProgressRecord();
            lowerRecord = new ProgressRecord();
            for(int i = 1; i < _progressRecords.Count; i++)
            {
                higherRecord = _progressRecords[i];
                if(higherRecord.time >= time || i == _progressRecords.Count - 1)
                {
                    lowerRecord = _progressRecords[i-1];
                    break;
                }
            }
        }

        //---------------------------//
        //---ICustomJourneyInfo Slice---//
        //---------------------------//
        #region ICustomJourneyInfo Slice
        [JsonProperty]
        private string _journeyName
        {
            // Serialised by journey name only; the journey itself is resolved on load.
            get { return _journey.name; }
            set
            {
                // Map journeys are searched first, and custom journeys only when the name is not
                // found there and custom journey data exists; if neither has it, _journey ends up
                // null.
                _journey = mapData.journeys.GetOrDefault(value);
                if (_journey == null && customJourneyInfos != null)
                {
                    _journey = customJourneyInfos.GetJourneyWithName(value);
                }
            }
        }
        #endregion
        #region ICustomJourneyInfo Values
        /// <summary>
        /// Read on each access, so these reflect whatever static data is loaded at the time.
        /// </summary>
        private static IMapData mapData { get { return GameResources.Static.mapData; } }
        private static IJourneyData journeyData { get { return Static.journeyData; } }
        /// <summary>
        /// Null when no journey data is loaded, which the _journeyName setter checks.
        /// </summary>
        private static ICustomJourneyInfos customJourneyInfos { get { return journeyData == null ? null : journeyData.customJourneys; } }
        #endregion
        #endregion
    }
}
