using System.Collections.Generic;
using GameResources.MapData;

namespace GameData.Journeys {
    /// <summary>
    /// The globe journeys made for the custom journeys of the current game.
    /// </summary>
    public interface ICustomJourneyManager {
        GameViews.Globe.IJourney GetJourneyWithName(string name);
    }

    /// <summary>
    /// The globe journeys made for the custom journeys of the current game, with the means to add
    /// one and to clear them.
    /// </summary>
    public interface ICustomJourneyManagerMutable : ICustomJourneyManager {
        IDictionary<IJourneyInfo, GameViews.Globe.IJourneyMutable> customJourneysMutable { get; }
        GameViews.Globe.IJourney AddCustomJourney(IJourneyInfo journeyInfo);
        void Reset();
    }
}
