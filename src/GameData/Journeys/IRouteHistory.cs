using System.Collections.Generic;
using System.Collections.ObjectModel;
using GameResources.MapData;
using Time = Utils.Time;

namespace GameData.Journeys {
    /// <summary>
    /// The legs a traveller has taken, in order, with where they were at any clock time.
    /// </summary>
    public interface IRouteHistory {
        ReadOnlyCollection<IRouteHistoryItem> historyItems { get; }
        ReadOnlyCollection<IJourneyInfo> routeJourneysWithoutTimings { get; }
        IList<IJourneyInfo> journeysOnRoute { get; }
        Time endTime { get; }
        bool isEmpty { get; }
        float surfaceDistance { get; }
        bool crossesDateLine { get; }
        IRouteHistoryItem lastHistoryItem { get; }
        UnityEngine.Vector2 CoordinatesAtClockTime(Time clockTime);
        bool ContainsCity(ICityInfo city);
        IRouteHistoryItem HistoryItemForJourney(IJourneyInfo journey);
        IRouteHistoryItem HistoryItemAtTime(Time time);
        string Validate();
        object parseData { get; }
    }

    /// <summary>
    /// A route history that legs can be added to.
    /// </summary>
    public interface IRouteHistoryMutable : IRouteHistory {
    }

    /// <summary>
    /// One leg of a route history: a journey with its timing and how far along it was travelled.
    /// </summary>
    public interface IRouteHistoryItem {
        JourneyWithTimeScale journeyWithTiming { get; }
        IJourneyInfo journey { get; }
        double initialProgress { get; }
        double partialProgress { get; }
        string transportType { get; set; }
    }
}
