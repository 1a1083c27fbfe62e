using GameData.Tutorial;
using UnityEngine;
using GameData.Clues;
using GameData.Journeys;
using Utils;
using GameData;
using GameData.Multiplayer;
using Game.Audio;
using GameResources.Items;
using GameResources.MapData;

namespace Game.Player
{
    /// <summary>
    /// Where the fogginator was opened from.
    /// </summary>
    public enum FogginatorContext
    {
        OnJourney,
        FromMarket,
        FromLuggage,
        ArrivingInCity,
        AfterStory,
    }

    /// <summary>
    /// Whether a check applies lenient or strict rules.
    /// </summary>
    public enum GenerousCriteria
    {
        Generous,
        Strict,
    }
}
