using GameResources.MapData;

namespace GameData.Journeys {
    /// <summary>
    /// A journey made during a game rather than read from the map; the name index tells apart
    /// custom journeys that would otherwise share a name.
    /// </summary>
    public interface ICustomJourneyInfo : IJourneyInfo {
        uint nameIndex { get; set; }
    }

    /// <summary>
    /// The custom journeys of the current game, by name.
    /// </summary>
    public interface ICustomJourneyInfos {
        IJourneyInfo GetJourneyWithName(string name);
    }

    /// <summary>
    /// The custom journeys of the current game, with the means to add to them and clear them.
    /// </summary>
    public interface ICustomJourneyInfosMutable : ICustomJourneyInfos {
        void Reset();
        void AddCustomJourney(IJourneyInfo journey);
    }
}
