/*
 * Static shortcuts to the registered GameData and its subsystems. Each subsystem accessor returns
 * null instead of throwing while no GameData is registered. The load mode stays at the enum's
 * default until EnableSynchronousDataLoading is called, and GameDataLoadFinished reads it in its
 * Awake.
 */
using UnityEngine;
using GameResources;

namespace GameData {
	public static class Static {

		private static DataLoadMode _dataLoadMode;

		public static IGameData gameData => GameData.instance;
		public static IMutableClock clock => gameData == null ? null : gameData.clock;
		public static IMutableMoney money => gameData == null ? null : gameData.money;
		public static IMarkets markets => gameData == null ? null : gameData.markets;
		public static ICities cities => gameData == null ? null : gameData.cities;
		public static Journeys.IJourneyData journeyData => gameData == null ? null : gameData.journeyData;
		public static IItems items => gameData == null ? null : gameData.items;
		public static IGameRandom random => gameData == null ? null : gameData.random;
		public static IClueGeneration clueGeneration => gameData == null ? null : gameData.clueGeneration;
		public static Multiplayer.IMultiplayerData multiplayerData => gameData == null ? null : gameData.multiplayerData;
		public static IVersionNumber appVersionNumber => gameData == null ? null : gameData.appVersionNumber;

		public static DataLoadMode dataLoadMode => _dataLoadMode;

		/// <summary>
		/// Must be called before GameDataLoadFinished.Awake runs, or loading stays asynchronous.
		/// </summary>
		public static void EnableSynchronousDataLoading() {
			_dataLoadMode = DataLoadMode.Synchronous;
		}
	}
}
