/*
 * Shared names and switches for the multiplayer code: event names raised and listened for through
 * DynamicEvent, the Parse class name and save-version numbers, and static feature flags.
 */
namespace GameData.Multiplayer {
	public static class Constants {
		public const string kEvent_MultiplayerLoggedIn = "MultiplayerLoggedIn";
		public const string kPlaythroughClassParseName = "Playthrough";
		public const int kParseMinimumSaveVersionToGetFromServer = 3;
		public const int kParseCurrentSaveVersion = 5;
		public const string kEvent_MultiplayerPlaythroughsUpdated = "MultiplayerPlayersUpdated";
		public const string kEvent_MultiplayerIncidentsUpdated = "MultiplayerIncidentsUpdated";
		/// <summary>
		/// MultiplayerCollection raises these two collection events, and MultiplayerData re-raises
		/// them under the playthroughs and incidents event names above.
		/// </summary>
		public const string kEvent_MultiplayerCollectionPlayersUpdated = "MultiplayerCollectionPlayersUpdated";
		public const string kEvent_MultiplayerCollectionIncidentsUpdated = "MultiplayerCollectionIncidentsUpdated";

		public static readonly bool kEnableMultiplayer = true;
		/// <summary>
		/// MultiplayerData creates its SaveUploader only while this is true and the user is logged
		/// in.
		/// </summary>
		public static readonly bool kEnableSaveToParse = true;
		public static readonly bool kVerboseGhostValidation = true;
		public static readonly bool kDebugGetParsePlayersWithZeroSeed = false;
	}
}
