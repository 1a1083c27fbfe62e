/*
 * Shared game types: flags passed to IGame.Reload and Restart, the kinds of story the player can
 * be shown, and one priced bribe option.
 */
using System;
using GameData;
using GameData.Clues;
using GameData.Journeys;
using GameData.Multiplayer;
using GameResources;
using GameResources.Conversation;
using GameResources.Items;
using GameViews;
using Teltedor;
using UnityEngine;
using UnityEngine.SceneManagement;
using Utils;
using GameResources.MapData;
using JetBrains.Annotations;
using Opencoding.CommandHandlerSystem;
using UnityEngine.UI;
using Game.Multiplayer;
using Game.Audio;
using UnityEngine.EventSystems;

namespace Game
{
    /// <summary>
    /// Bit values combine with |. For example, SkipPrologue | ResetRandomSeed is 6, and None (0)
    /// has no bit set.
    /// </summary>
    [Flags]
    public enum ReloadFlags
    {
        None = 0,
        DisableMultiplayerUploads = 1 << 0,
        SkipPrologue = 1 << 1,
        ResetRandomSeed = 1 << 2,
        IncrementRandomSeed = 1 << 3,
    }
    
    public enum StoryType
    {
        Prologue,
        Explore,
        Overnight,
        SleepingRough,
        OvernightGenericHotel,
        Bank,
        JourneyDepart,
        JourneyEnRoute,
        EnRouteNewspaper,
        ExistingInProgress
    }

    /// <summary>
    /// One entry from IPlayer.BribeChoicesForJourney: a price plus display strings for the
    /// departure day and label.
    /// </summary>
    public struct BribeChoice
    {
        public MoneyValue price;
        public string departureDayString;
        public string labelText;
    }

}
