/*
 * Game-wide settings read as statics: the event names passed to DynamicEvent, the save format
 * version checked on load, the save and intro skip switches, how many saves to keep for each build
 * type, the multiplayer switch, and the test switches.
 */
using UnityEngine;
using GameData;

namespace Game
{
    //
    // Constants
    //

    public static class Constants
    {
        //
        // Events
        //

        public const string kEvent_GameSetupComplete = "GameSetupComplete";   // triggered when the game has been either intialised from a save or otherwise begun subsequent to Awake() and Game.Start()
        public const string kEvent_GameDidReset = "GameDidReset";

        public const string kEvent_GameCompleted = "GameCompleted";

        public const string kEvent_PlayerCreated = "PlayerCreated";

        //
        // Save
        //

		#region Save
		public static int kSaveFormatVersion = 5; // for multiplayer game routes

		public static readonly bool kSkipLoad = false;
        public static readonly bool kSkipSave = false;

        public static readonly bool kSkipLondonInto = false;
        public static readonly bool kSkipPrologue = false;
        public static readonly bool kSkipPrologueStory = false;

        /// <summary>
        /// Game.Save deletes saves whose index is below the newest index minus this count, so once
        /// enough saves exist, one more file than this count remains; zero or less keeps every
        /// save.
        /// </summary>
        public static readonly int kDevelopmentBuildNumSavesInHistory = 10;
        public static readonly int kReleaseBuildNumSavesInHistory = 4;
        #endregion

        #region Multiplayer
        public static readonly bool kEnableMultiplayer = GameData.Multiplayer.Constants.kEnableMultiplayer;
        #endregion

        #region Testing

		public static readonly bool kDisableAllStories = false;
        public static readonly bool kAutoPlay = false;

        public const bool kEnableSlowTests = false;
		#endregion
    }
}
