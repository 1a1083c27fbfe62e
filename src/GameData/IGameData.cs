using GameResources;

namespace GameData {
	/// <summary>
	/// Top level store of the game's data systems, with weekday helpers; implemented by GameData.
	/// </summary>
	public interface IGameData {
		bool hasFinishedLoading { get; }
		void Reset();

		IMutableClock clock { get; }
		IMutableMoney money { get; }
		IMarkets markets { get; }
		ICities cities { get; }
		Journeys.IJourneyData journeyData { get; }
		IItems items { get; }
		IGameRandom random { get; }
		Multiplayer.IMultiplayerData multiplayerData { get; }
		IClueGeneration clueGeneration { get; }
		IVersionNumber appVersionNumber { get; }
		IGameResources resources { get; }

		Constants.Weekday DayOfWeekFromDayNumber(int dayNumber);
		int DayNumberForRelativeWeekday(int startDayNumber, Constants.Weekday desiredWeekday, int numWeeksOffset = 0);
	}
}
