/*
 * Records a route as an ordered list of RouteHistoryItem entries and derives its cities, distance,
 * time span, and the position and item at a clock time. AddItemWithJourneyWithTimeScale appends
 * items, and it starts a new item partway in when the previous one stopped short of full progress.
 * Lookups scan the list in order and HistoryItemAtTime searches it by start time, so they depend
 * on items being in time order, which Validate checks. With Json.NET, customJourneys (Order 1) is
 * written before _historyItems (Order 2), and its setter registers unknown custom journeys.
 * parseData and CreateFromParseData form a separate dictionary round trip.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

using Newtonsoft.Json;
using GameResources.MapData;
using Utils;

namespace GameData.Journeys
{
    [JsonObject(MemberSerialization.OptIn)]
    public class RouteHistory : IRouteHistoryMutable
    {
        #region IRouteHistory
        public ReadOnlyCollection<IRouteHistoryItem> historyItems
        {
            get
            {
                return _historyItems.Cast<IRouteHistoryItem>().ToList().AsReadOnly();
            }
        }

        public ReadOnlyCollection<IJourneyInfo> routeJourneysWithoutTimings
        {
            get
            {
                return _historyItems.Select(x => x.journey).ToList().AsReadOnly();
            }
        }

        public ReadOnlyCollection<IRouteHistoryItem> partialRoutes
        {
            get
            {
                // Items with partialProgress below 1 stopped before reaching their destination.
                return _historyItems.Where(x => x.partialProgress < 1).Select(x => (IRouteHistoryItem)x).ToList().AsReadOnly();
            }
        }

        public ReadOnlyCollection<ICityInfo> citiesOnRoute
        {
            get
            {
                List<ICityInfo> cities = new List<ICityInfo>();
                var historyItems = _historyItems;

                for (var i = 0; i < historyItems.Count; i++)
                {
                    // Example: items with cities [A,B] and [B,C,D] give A,B,C,D. The first item's
                    // B is dropped because the next item starts with it. Every item except the
                    // last must list at least one city, or RemoveAt(-1) throws.
                    ReadOnlyCollection<ICityInfo> citiesOnHistoryItem = historyItems[i].citiesOnRoute;
                    cities.AddRange(citiesOnHistoryItem);
                    if (i < historyItems.Count - 1)
                    {
                        cities.RemoveAt(cities.Count - 1);  // each item includes the destination city, so remove the last one
                    }
                }

                return cities.AsReadOnly();
            }
        }

        public IList<IJourneyInfo> journeysOnRoute
        {
            get
            {
                List<IJourneyInfo> journeys = new List<IJourneyInfo>();
                var historyItems = _historyItems;

                for (var i = 0; i < historyItems.Count; i++)
                {
                    IRouteHistoryItem historyItem = historyItems[i];

                    journeys.Add(historyItem.journey);
                }

                return journeys;
            }
        }

        /// <summary>
        /// This throws when there are no items, so check isEmpty first.
        /// </summary>
        public Time startTime { get { return _historyItems[0].startTime; } }

        public Time endTime
        {
            get
            {
                // The stored _endTime is raised to the latest item end and written back, so it
                // never goes below a value set earlier. Example: with _endTime 10:00 and items
                // ending 9:00 and 11:00, the result is 11:00, and 11:00 stays stored.
                foreach (var historyItem in _historyItems)
                {
                    _endTime = Time.Max(_endTime, historyItem.endTime);
                }

                return _endTime;
            }
            set { _endTime = value; }
        }

        public bool isEmpty
        {
            get
            {
                return _historyItems.Count == 0;
            }
        }
        
        public float surfaceDistance
        {
            get
            {
                // Each item contributes only the travelled fraction of its journey's distance.
                float distance = 0;

                foreach (var item in _historyItems)
                {
                    distance += item.surfaceDistance;
                }

                return distance;
            }
        }
        
        public bool crossesDateLine
        {
            get
            {
                foreach (var item in _historyItems)
                {
                    if (item.crossesDateLine)
                    {
                        return true;
                    }
                }

                return false;
            }
        }        
        #endregion

        #region IRouteHistoryMutable
        public IRouteHistoryItem AddItemWithJourneyWithTimeScale(JourneyWithTimeScale journeyWithTiming) { return AddItemWithJourneyWithTimeScale(journeyWithTiming, 1d); }
        public IRouteHistoryItem AddItemWithJourneyWithTimeScale(JourneyWithTimeScale journeyWithTiming, double progressPortion)
        {
            RouteHistoryItem historyItem;
            IRouteHistoryItem lastHistoryItem = this.lastHistoryItem;
            // With no previous item, the route counts as fully finished (progress 1), so the new
            // item uses the two-argument constructor and its initial progress stays 0.
            double initialProgress = lastHistoryItem != null ? lastHistoryItem.partialProgress : 1;
            // This is the clock time at which the previous item stopped.
            Time initialTime = lastHistoryItem != null ? lastHistoryItem.journeyWithTiming.TimeAtProgress(initialProgress) : Time.minValue;

            if (lastHistoryItem != null && initialProgress < 1)
            {
                // When the previous item stopped short, the new item begins at the progress its
                // own timing reaches at that stop time, so the two items join in time.
                var delayedInitialProgress = journeyWithTiming.ProgressAtTime(initialTime);
                historyItem = new RouteHistoryItem(journeyWithTiming, delayedInitialProgress, progressPortion);
            }
            else
            {
                historyItem = new RouteHistoryItem(journeyWithTiming, progressPortion);
            }

            _historyItems.Add(historyItem);
            return historyItem;
        }
        #endregion

        public IRouteHistoryItem lastHistoryItem
        {
            get
            {
                return (_historyItems.Count > 0) ? _historyItems[_historyItems.Count - 1] : null;
            }
        }

        public UnityEngine.Vector2 CoordinatesAtClockTime(Time clockTime)
        {
            // If clockTime falls at or before an item's start, including gaps between items, the
            // position is that item's start. Inside an item, the position is taken by time. Past
            // all items it is the last item's end, or Vector2.zero when there are no items.
            foreach (var item in _historyItems)
            {
                Time startTime = item.startTime;
                Time endTime = item.endTime;

                if (clockTime <= startTime)
                {
                    return item.journeyWithTiming.CoordinatesAtProgress(0);
                }
                else if (clockTime <= endTime)
                {
                    return item.journeyWithTiming.CoordinatesAtTime(clockTime);
                }
            }

            return (lastHistoryItem != null) ? lastHistoryItem.journeyWithTiming.CoordinatesAtProgress(1) : UnityEngine.Vector2.zero;
        }

        public IRouteHistoryItem HistoryItemAtClockTime(Time time)
        {
            foreach (var item in _historyItems)
            {
                // Both ends are inclusive, so at a shared boundary the earlier item is returned. A
                // time in a gap between items gives null.
                if (item.startTime <= time && time <= item.endTime)
                {
                    return item;
                }
            }

            return null;
        }

        public bool ContainsCity(ICityInfo city)
        {
            // The full city list is rebuilt on every call.
            return citiesOnRoute.Contains(city);
        }

        public IRouteHistoryItem HistoryItemForJourney(IJourneyInfo journey)
        {
            for (var i = 0; i < _historyItems.Count; i++)
            {
                var historyItem = _historyItems[i];
                // Interface operands compare by reference, and the first matching item is
                // returned.
                if (historyItem.journey == journey)
                {
                    return historyItem;
                }
            }

            return null;
        }

        public IRouteHistoryItem HistoryItemAtTime(Time time)
        {
            var firstLaterItemIndex = _historyItems.BinaryFindFirst(item => time < item.startTime);
            // A smaller index means some item starts after the time, so the item before it is
            // returned, even if the time falls in a gap after that item's end. Index 0 means the
            // time is before the first item, which gives null.
            if (firstLaterItemIndex < _historyItems.Count)
            {
                return firstLaterItemIndex == 0 ? null : _historyItems[firstLaterItemIndex - 1];
            }

            // When no item starts after the time, the last item is returned only if the time lies
            // within its span.
            if (_historyItems.LastOrDefault() is RouteHistoryItem lastItem && lastItem.startTime <= time && time <= lastItem.endTime)
            {
                return lastItem;
            }

            return null;
        }

        #region Parse
        [JsonProperty(Order = 1)] IList<IJourneyInfo> customJourneys
        {
            get
            {
                IList<IJourneyInfo> journeys = new List<IJourneyInfo>();
                foreach (var route in journeysOnRoute)
                {
                    if (route.isCustom)
                    {
                        // If any custom journey on the route is unknown to the manager by name,
                        // the whole property is null and nothing is written.
                        if (customJourneyManager.GetJourneyWithName(route.name) == null) { return null; }

                        journeys.Add(route);
                    }
                }

                return journeys.Count > 0 ? journeys : null;
            }

            set
            {
                if (value != null)
                {
                    foreach (IJourneyInfo journey in value)
                    {
                        var name = journey.name;
                        // Journeys already known by name are skipped. Unknown ones go into both
                        // the shared registry and the manager, because the manager's
                        // AddCustomJourney does not touch the registry.
                        if (customJourneyManager.GetJourneyWithName(name) == null)
                        {
                            customJourneyInfos.AddCustomJourney(journey);
                            customJourneyManager.AddCustomJourney(journey);
                        }
                    }
                }
            }
        }

        [JsonProperty(Order = 2)] private List<RouteHistoryItem> _historyItems = new List<RouteHistoryItem>();
        [JsonProperty] Time _endTime = Time.zero;

        #region Statics
        static IJourneyData journeyData => Static.journeyData;
        static ICustomJourneyInfosMutable customJourneyInfos => journeyData?.customJourneysMutable;
        static GameViews.Globe.IJourneyManager journeyManager => GameViews.Static.globeView?.journeyManager;
        static ICustomJourneyManagerMutable customJourneyManager => journeyManager?.customJourneyManagerMutable;
        #endregion
        #endregion

        public object parseData
        {
            get
            {
                IDictionary<string, object> data = new Dictionary<string, object>();
                List<object> items = new List<object>();
                foreach (var item in _historyItems)
                {
                    items.Add(item.parseData);
                }

                data["_historyItems"] = items;
                // This writes the computed endTime, which also updates _endTime, in whole minutes
                // only. Items carry their own nanosecond times.
                data["_endTime"] = endTime.minutes;

                return data;
            }
        }

        public static RouteHistory CreateFromParseData(IDictionary<string, object> parseData)
        {
            RouteHistory history = new RouteHistory();

            var parseDataHistory = (IList<object>)parseData["_historyItems"];
            foreach (object itemData in parseDataHistory)
            {
                var itemFromParseData = RouteHistoryItem.CreateFromParseData(itemData);
                if (itemFromParseData == null)
                {
                    // One item that cannot be rebuilt, such as one with no journey, makes the
                    // whole history null.
                    return null;
                }
                else
                {
                    history._historyItems.Add(itemFromParseData);
                }
            }

            // The setter assigns directly, so the value is not compared against the items.
            history.endTime = Time.ForMinutes(Convert.ChangeType<int>(parseData["_endTime"]));

            return history;
        }

        public string Validate()
        {
            // 1. Check all the items are individually valid
            var items = _historyItems;
            foreach (var item in items)
            {
                string msg = item.Validate();
                if (msg != null)
                {
                    return "RouteHistory: Error with item " + items.IndexOf(item) + ": " + msg;
                }
            }

            // 2. Check each item starts after the last one ends
            if (items.Count >= 2)
            {
                IRouteHistoryItem previous = items[0];
                for (int i = 1; i < items.Count; ++i)
                {
                    IRouteHistoryItem current = items[i];
                    // Starts and ends use the same progress bounds as the items' startTime and
                    // endTime.
                    Time currentStart = current.journeyWithTiming.TimeAtProgress(current.initialProgress);
                    Time previousEnd = previous.journeyWithTiming.TimeAtProgress(previous.partialProgress);
                    // The tolerance is 10 ms. If the previous item ends at 10:00:00.000, a start
                    // at 9:59:59.995 passes, but a start at 9:59:59.990 fails because the
                    // comparison is less than or equal.
                    if (currentStart <= previousEnd - Time.ForMilliseconds(10))
                    {
                        return "RouteHistory: Item " + (i - 1) + " ends after item " + i + " begins.";
                    }
                    previous = current;
                }
            }

            return null;
        }
    }
}
