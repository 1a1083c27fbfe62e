/*
 * Persistent hub that, when enabled, registers itself as the static instance and gathers the game
 * data subsystems from its own components and from the child objects named "Multiplayer" and
 * "Resources". It exposes each subsystem through an interface property; the Static class reads
 * them from here. Reset resets the clock and money. The weekday helpers convert day numbers into
 * weekdays.
 */
using System;
using System.Threading.Tasks;
using GameResources;
using UnityEngine;
using Teltedor;

namespace GameData {
	/// <summary> Top level store of previously unconnected systems. </summary>
	public class GameData : MonoBehaviour, IGameData {
		#region Accessors
		/// <summary>
		/// Null while no GameData is enabled, because OnDisable clears the target.
		/// </summary>
		public static IGameData instance {
			get {
				return _instance.Target;
			}
		}

		/// <summary>
		/// False until the loader component has been found and its task has completed. Unlike this
		/// property, asyncLoadTask does not check _loadFinished for null, so it must only be read
		/// while this object is enabled.
		/// </summary>
		public bool hasFinishedLoading {
			get {
				return _loadFinished != null && _loadFinished.asyncLoadTask.IsCompleted;
			}
		}

		public Task asyncLoadTask {
			get {
				return _loadFinished.asyncLoadTask;
			}
		}

		public void Reset() {
			clock.Reset();
			money.Reset();
		}

		/// <summary>
		/// Read from the serialized _game container.
		/// </summary>
		public Game.IGame game {
			get {
				return _game.Result;
			}
		}
		/// <summary>
		/// The player and story are null while there is no game.
		/// </summary>
		public Game.Player.IPlayer player {
			get {
				if(game == null)
					return null; 
				return game.player;
			}
		}
		public Story story {
			get {
				if(game == null)
					return null;
				return game.story;
			}
		}
		public IMutableClock clock {
			get {
				return _clock;
			}
		}
		public IMutableMoney money {
			get {
				return _money;
			}
		}
		public IMarkets markets {
			get {
				return _markets;
			}
		}
		public ICities cities {
			get {
				return _cities;
			}
		}
		public Journeys.IJourneyData journeyData {
			get {
				return _journeys;
			}
		}
		public IItems items {
			get {
				return _items;
			}
		}
		public IGameRandom random {
			get {
				return _random;
			}
		}
		public Multiplayer.IMultiplayerData multiplayerData {
			get {
				return _multiplayerData;
			}
		}
		public IClueGeneration clueGeneration {
			get {
				return _clueGeneration;
			}
		}
		public IVersionNumber appVersionNumber {
			get {
				return _appVersionNumber;
			}
		}

		public IGameResources resources { 
			get {
				return _resources;
			}
		}
		#endregion

		#region Utils

		/// <summary>
		/// Day 0 maps to (0 + 1) % 7 = 1, which is Monday; day 6 maps to 0, which is Sunday.
		/// </summary>
		public Constants.Weekday DayOfWeekFromDayNumber(int dayNumber) {
			return (Constants.Weekday)(((dayNumber + 1) % Constants.daysPerWeek));
		}

		/// <summary>
		/// Moves forward numWeeksOffset weeks, then on to the first day that falls on the desired
		/// weekday. Example: start day 10, Friday, offset 1 gives 17; day 17 is (18 % 7 = 4)
		/// Thursday, Thursday to Friday is 1 day, so the result is 18.
		/// </summary>
		public int DayNumberForRelativeWeekday(int startDayNumber, Constants.Weekday desiredWeekday, int numWeeksOffset) {
			int startWeekOffset = startDayNumber + Constants.daysPerWeek * numWeeksOffset;
			Constants.Weekday startWeekday = DayOfWeekFromDayNumber(startWeekOffset);
			return startWeekOffset + Constants.DaysBetweenWeekdays(startWeekday, desiredWeekday);
		}
		#endregion


		#region MonoBehaviour Messages

		/// <summary>
		/// DontDestroyOnLoad keeps this object across scene loads. Every subsystem is looked up
		/// again each time the component is enabled.
		/// </summary>
		void OnEnable() {
			DontDestroyOnLoad(this.gameObject);
			_instance.Target = this;
			{
				_clock = this.GetComponentWhichImplements<IMutableClock>();
				_money = this.GetComponentWhichImplements<IMutableMoney>();
				_markets = this.GetComponentWhichImplements<IMarkets>();
				_cities = this.GetComponentWhichImplements<ICities>();
				_journeys = GetComponent<Journeys.IJourneyData>();
				_items = GetComponent<Items>();
				_random = this.GetComponentWhichImplements<IGameRandom>();
				var multiplayerGO = gameObject.FindChildWithName("Multiplayer");
				_clueGeneration = this.GetComponentWhichImplements<IClueGeneration>();
				_appVersionNumber = this.GetComponentWhichImplements<IVersionNumber>();
				_multiplayerData = multiplayerGO.GetComponentWhichImplements<Multiplayer.IMultiplayerData>();
				var gameResourcesGO = gameObject.FindChildWithName("Resources");
				_resources = gameResourcesGO.GetComponentWhichImplements<IGameResources>();
				_loadFinished = GetComponent<GameDataLoadFinished>();
			}
		}

		/// <summary>
		/// The instance is cleared only if it still points at this object, so disabling an older
		/// copy cannot unregister a newer one.
		/// </summary>
		void OnDisable() {
			if(_instance.Target == this) {
				_instance.Target = null;
			}
			_clock = null;
			_money = null;
			_markets = null;
			_journeys = null;
			_items = null;
			_random = null;
			_multiplayerData = null;
			_appVersionNumber = null;
			_resources = null;
			_loadFinished = null;
		}


		#endregion

		public Game.IGameContainer _game;

		private IMutableClock _clock;
		private IMutableMoney _money;
		private IMarkets _markets;
		private ICities _cities;
		private Journeys.IJourneyData _journeys;
		private Items _items;
		private IGameRandom _random;
		private Multiplayer.IMultiplayerData _multiplayerData;
		private IClueGeneration _clueGeneration;
		private IVersionNumber _appVersionNumber;
		private GameDataLoadFinished _loadFinished;
		private IGameResources _resources;
		private static WeakReference<GameData> _instance = new WeakReference<GameData>();
	}
}
