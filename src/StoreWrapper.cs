/*
 * Records end-of-trip statistics and achievements in the current platform store, and queues any
 * write the store does not accept so it can be retried later. A write goes straight to the store
 * when one is set and initialised. If there is no ready store, or the store call returns false, a
 * pending change object is queued instead. Update drains that queue each time a one-minute timer
 * runs out, keeping only the changes that still fail, and each change gives up after three
 * attempts. Store start-up and validation are passed to a StoreWrapperHelper component that is
 * found or created on first use.
 */
using System.Collections.Generic;
using UnityEngine;
using Utils;
using Object = UnityEngine.Object;

public class StoreWrapper : MonoBehaviour
{
	/// <summary>
	/// Forwards to the helper; the first access may search for an existing helper or create one, as
	/// done in storeWrapperHelper.
	/// </summary>
	public StoreWrapper.ValidationResult validationResult
	{
		get
		{
			return this.storeWrapperHelper.validationResult;
		}
	}

	public void InitAndBeginValidation()
	{
		this.storeWrapperHelper.InitAndBeginValidation();
	}

	public string userDisplayName
	{
		get
		{
			// Returns null whenever the store is missing or not yet initialised.
			if (StoreWrapper.currentStore != null && StoreWrapper.currentStore.isInitialised)
			{
				return StoreWrapper.currentStore.displayName;
			}
			return null;
		}
	}

	/// <summary>
	/// Updates every trip statistic and grants achievements for the finished trip, and does nothing
	/// at all when the game reports multiplayer uploads disabled. Counters and running totals only
	/// advance when their current value can be read from the store, so they are skipped while the
	/// store is not ready. Min and max stats instead fall back to writing this trip's value.
	/// </summary>
	public void CompletedWorldwideTrip()
	{
		if (!StoreWrapper.game.areMultiplayerUploadsDisabled)
		{
			bool didWin = this.didWin;
			if (Strobotnik.GUA.Analytics.Instance != null)
			{
				Strobotnik.GUA.Analytics.changeScreen("CompletedGame");
			}
			int tripsCompleted;
			if (this.GetStat("num_trips_completed", out tripsCompleted))
			{
				int newTripsCompleted = tripsCompleted + 1;
				this.SetStat("num_trips_completed", newTripsCompleted);
				// The global_ stat is written with the same per-user total just computed; it is
				// not read and incremented on its own.
				this.SetStat("global_num_trips_completed", newTripsCompleted);
			}
			if (didWin)
			{
				if (Strobotnik.GUA.Analytics.Instance != null)
				{
					Strobotnik.GUA.Analytics.changeScreen("WonGame");
				}
				int tripsWon;
				if (this.GetStat("num_trips_won", out tripsWon))
				{
					int newTripsWon = tripsWon + 1;
					this.SetStat("num_trips_won", newTripsWon);
					this.SetStat("global_num_trips_won", newTripsWon);
				}
			}
			int finalFinances = this.finalFinances;
			int minFinalFinances;
			if (this.GetStat("min_final_finances", out minFinalFinances))
			{
				// This pattern repeats for each min and max stat below: keep the smaller (or
				// larger) of the stored and current value. If the read fails, this trip's value is
				// written alone, and it is queued when the store is not ready.
				minFinalFinances = Mathf.Min(minFinalFinances, finalFinances);
				this.SetStat("min_final_finances", minFinalFinances);
			}
			else
			{
				this.SetStat("min_final_finances", finalFinances);
			}
			int maxFinalFinances;
			if (this.GetStat("max_final_finances", out maxFinalFinances))
			{
				maxFinalFinances = Mathf.Max(maxFinalFinances, finalFinances);
				this.SetStat("max_final_finances", maxFinalFinances);
			}
			else
			{
				this.SetStat("max_final_finances", finalFinances);
			}
			int debtToBankOnTrip = this.debtToBankOnTrip;
			int minDebtToBank;
			if (this.GetStat("min_debt_to_bank_on_trip", out minDebtToBank))
			{
				minDebtToBank = Mathf.Min(minDebtToBank, debtToBankOnTrip);
				this.SetStat("min_debt_to_bank_on_trip", minDebtToBank);
			}
			else
			{
				this.SetStat("min_debt_to_bank_on_trip", debtToBankOnTrip);
			}
			int maxDebtToBank;
			if (this.GetStat("max_debt_to_bank_on_trip", out maxDebtToBank))
			{
				maxDebtToBank = Mathf.Max(maxDebtToBank, debtToBankOnTrip);
				this.SetStat("max_debt_to_bank_on_trip", maxDebtToBank);
			}
			else
			{
				this.SetStat("max_debt_to_bank_on_trip", debtToBankOnTrip);
			}
			int totalBorrowed;
			if (this.GetStat("total_money_borrowed_from_bank", out totalBorrowed))
			{
				int newTotalBorrowed = totalBorrowed + debtToBankOnTrip;
				this.SetStat("total_money_borrowed_from_bank", newTotalBorrowed);
				this.SetStat("global_total_money_borrowed_from_bank", newTotalBorrowed);
			}
			// Trip length in days, the same value that decides didWin and the day-limit
			// achievements.
			int dayNumberAdjustedForDateLine = StoreWrapper.player.dayNumberAdjustedForDateLine;
			int minDaysForTrip;
			if (this.GetStat("min_number_of_days_for_trip", out minDaysForTrip))
			{
				minDaysForTrip = Mathf.Min(minDaysForTrip, dayNumberAdjustedForDateLine);
				this.SetStat("min_number_of_days_for_trip", minDaysForTrip);
			}
			else
			{
				this.SetStat("min_number_of_days_for_trip", dayNumberAdjustedForDateLine);
			}
			int maxDaysForTrip;
			if (this.GetStat("max_number_of_days_for_trip", out maxDaysForTrip))
			{
				maxDaysForTrip = Mathf.Max(maxDaysForTrip, dayNumberAdjustedForDateLine);
				this.SetStat("max_number_of_days_for_trip", maxDaysForTrip);
			}
			else
			{
				this.SetStat("max_number_of_days_for_trip", dayNumberAdjustedForDateLine);
			}
			int totalDaysTravelling;
			if (this.GetStat("total_num_days_travelling", out totalDaysTravelling))
			{
				int newTotalDaysTravelling = totalDaysTravelling + dayNumberAdjustedForDateLine;
				this.SetStat("total_num_days_travelling", newTotalDaysTravelling);
				this.SetStat("global_total_num_days_travelling", newTotalDaysTravelling);
			}
			int visitedCities = this.numVisitedCities;
			int minVisitedCities;
			if (this.GetStat("min_num_visited_cities", out minVisitedCities))
			{
				minVisitedCities = Mathf.Min(minVisitedCities, visitedCities);
				this.SetStat("min_num_visited_cities", minVisitedCities);
			}
			else
			{
				this.SetStat("min_num_visited_cities", visitedCities);
			}
			int maxVisitedCities;
			if (this.GetStat("max_num_visited_cities", out maxVisitedCities))
			{
				maxVisitedCities = Mathf.Max(maxVisitedCities, visitedCities);
				this.SetStat("max_num_visited_cities", maxVisitedCities);
			}
			else
			{
				this.SetStat("max_num_visited_cities", visitedCities);
			}
			int totalVisitedCities;
			if (this.GetStat("total_num_visited_cities", out totalVisitedCities))
			{
				int newTotalVisitedCities = totalVisitedCities + visitedCities;
				this.SetStat("total_num_visited_cities", newTotalVisitedCities);
				this.SetStat("global_total_num_visited_cities", newTotalVisitedCities);
			}
			// Kept in a variable because the total is read twice: once to add this trip and again
			// at the end for the distance achievement.
			string statName = "total_distance_travelled";
			float surfaceDistanceInMiles = this.surfaceDistanceInMiles;
			float minDistanceOnTrip;
			if (this.GetStat("min_distance_travelled_on_trip", out minDistanceOnTrip))
			{
				minDistanceOnTrip = Mathf.Min(minDistanceOnTrip, surfaceDistanceInMiles);
				this.SetStat("min_distance_travelled_on_trip", minDistanceOnTrip);
			}
			else
			{
				this.SetStat("min_distance_travelled_on_trip", surfaceDistanceInMiles);
			}
			float maxDistanceOnTrip;
			if (this.GetStat("max_distance_travelled_on_trip", out maxDistanceOnTrip))
			{
				maxDistanceOnTrip = Mathf.Max(maxDistanceOnTrip, surfaceDistanceInMiles);
				this.SetStat("max_distance_travelled_on_trip", maxDistanceOnTrip);
			}
			else
			{
				this.SetStat("max_distance_travelled_on_trip", surfaceDistanceInMiles);
			}
			float totalDistance;
			if (this.GetStat(statName, out totalDistance))
			{
				float statValue = totalDistance + surfaceDistanceInMiles;
				this.SetStat(statName, statValue);
				this.SetStat("global_total_distance_travelled", statValue);
			}
			this.GiveAchievement("completed_trip");
			// Needs both a zero debt counter and a finish within 80 days, the same limit as
			// didWin.
			if (StoreWrapper.player.ValueOfInkCounter("debt") == 0 && StoreWrapper.player.dayNumberAdjustedForDateLine <= 80)
			{
				this.GiveAchievement("not_used_bank");
			}
			if (!StoreWrapper.player.usedAHotel)
			{
				this.GiveAchievement("not_used_hotel");
			}
			// Each threshold is checked on its own, so a player with 32 cities receives both the
			// 20 and the 30 achievement in one call.
			if (StoreWrapper.player.numberOfCitiesVisited >= 20)
			{
				this.GiveAchievement("20_cities_or_more");
			}
			if (StoreWrapper.player.numberOfCitiesVisited >= 30)
			{
				this.GiveAchievement("30_cities_or_more");
			}
			// Day limits nest: finishing on day 55 grants the 80, 70 and 60 achievements but not
			// 50 or 40.
			if (StoreWrapper.player.dayNumberAdjustedForDateLine <= 80)
			{
				this.GiveAchievement("80_days_or_less");
			}
			if (StoreWrapper.player.dayNumberAdjustedForDateLine <= 70)
			{
				this.GiveAchievement("70_days_or_less");
			}
			if (StoreWrapper.player.dayNumberAdjustedForDateLine <= 60)
			{
				this.GiveAchievement("60_days_or_less");
			}
			if (StoreWrapper.player.dayNumberAdjustedForDateLine <= 50)
			{
				this.GiveAchievement("50_days_or_less");
			}
			if (StoreWrapper.player.dayNumberAdjustedForDateLine <= 40)
			{
				this.GiveAchievement("40_days_or_less");
			}
			float totalDistanceAfterTrip;
			// Reads the total back from the store, so it includes this trip only if the write
			// above was accepted. A failed read skips the achievement.
			if (this.GetStat(statName, out totalDistanceAfterTrip) && totalDistanceAfterTrip >= 239000f)
			{
				this.GiveAchievement("distance_to_the_moon");
			}
		}
	}

	/// <summary>
	/// Resets the store's stats and achievements in any build, unlike ResetStatsAndAchievements,
	/// which acts only in debug builds. Both expect a store to be set.
	/// </summary>
	public void ClearStatsAndAchievements()
	{
		StoreWrapper.currentStore.ResetStatsAndAchievements();
	}

	private int scoreForNumberOfDays
	{
		get
		{
			return StoreWrapper.player.dayNumberAdjustedForDateLine;
		}
	}

	/// <summary>
	/// The player's "debt" counter; the same value feeds the debt stats, finalFinances and the
	/// not_used_bank check.
	/// </summary>
	private int debtToBankOnTrip
	{
		get
		{
			return StoreWrapper.player.ValueOfInkCounter("debt");
		}
	}

	/// <summary>
	/// A trip counts as won when it finishes within 80 days, counted with the date-line adjustment.
	/// </summary>
	private bool didWin
	{
		get
		{
			return StoreWrapper.player.dayNumberAdjustedForDateLine <= 80;
		}
	}

	private int finalFinances
	{
		get
		{
			// Example: 10000 pounds and 2000 debt give 10000 - 2000 - 4000 = 4000, which becomes
			// 24000 for a win or -16000 for a loss. The cast to int drops any fraction of pounds.
			int num = (int)StoreWrapper.player.money.pounds - this.debtToBankOnTrip - 4000;
			if (this.didWin)
			{
				num += 20000;
			}
			else
			{
				num -= 20000;
			}
			return num;
		}
	}

	private int numVisitedCities
	{
		get
		{
			return StoreWrapper.player.numberOfCitiesVisited;
		}
	}

	private float surfaceDistanceInMiles
	{
		get
		{
			// Converts the route history's surface distance to miles with GlobeMaths. The result
			// feeds the distance stats and the 239000 threshold.
			return GlobeMaths.SurfaceDistanceInMiles(StoreWrapper.player.routeHistory.surfaceDistance);
		}
	}

	/// <summary>
	/// True only when the store is ready, the lookup succeeds and the achievement is held; every
	/// failure reads as not held.
	/// </summary>
	public bool GetAchievement(string achievementName)
	{
		Utils.Store.IStore currentStore = StoreWrapper.currentStore;
		bool result;
		return currentStore != null && currentStore.isInitialised && currentStore.GetIfHasAchievement(achievementName, out result) && result;
	}

	/// <summary>
	/// Queues the grant for a later retry if no store is ready or the store rejects it. Nothing is
	/// returned, so callers cannot tell a queued grant from an applied one.
	/// </summary>
	public void GiveAchievement(string achievementName)
	{
		Utils.Store.IStore currentStore = StoreWrapper.currentStore;
		if (currentStore == null || !currentStore.isInitialised || !currentStore.GiveAchievement(achievementName))
		{
			this._pendingStoreChanges.Add(new StoreWrapper.PendingAchievementStatChange(achievementName, true));
		}
	}

	public void ClearAchievement(string achievementName)
	{
		Utils.Store.IStore currentStore = StoreWrapper.currentStore;
		// Same queueing as GiveAchievement, with false marking the change as a clear.
		if (currentStore == null || !currentStore.isInitialised || !currentStore.ClearAchievement(achievementName))
		{
			this._pendingStoreChanges.Add(new StoreWrapper.PendingAchievementStatChange(achievementName, false));
		}
	}

	/// <summary>
	/// Gives 0 and false when no initialised store exists. Unlike SetStat, a failed read is never
	/// queued.
	/// </summary>
	public bool GetStat(string statName, out int statValue)
	{
		Utils.Store.IStore currentStore = StoreWrapper.currentStore;
		if (currentStore != null && currentStore.isInitialised)
		{
			return currentStore.GetStat(statName, out statValue);
		}
		statValue = 0;
		return false;
	}

	public void SetStat(string statName, int newValue)
	{
		Utils.Store.IStore currentStore = StoreWrapper.currentStore;
		// A queued change holds this value and writes it on retry, regardless of any later direct
		// write to the same stat.
		if (currentStore == null || !currentStore.isInitialised || !currentStore.SetStat(statName, newValue))
		{
			this._pendingStoreChanges.Add(new StoreWrapper.PendingIntStatChange(statName, newValue));
		}
	}

	public bool GetStat(string statName, out float statValue)
	{
		Utils.Store.IStore currentStore = StoreWrapper.currentStore;
		if (currentStore != null && currentStore.isInitialised)
		{
			return currentStore.GetStat(statName, out statValue);
		}
		statValue = 0f;
		return false;
	}

	public void SetStat(string statName, float newValue)
	{
		Utils.Store.IStore currentStore = StoreWrapper.currentStore;
		if (currentStore == null || !currentStore.isInitialised || !currentStore.SetStat(statName, newValue))
		{
			this._pendingStoreChanges.Add(new StoreWrapper.PendingFloatStatChange(statName, newValue));
		}
	}

	public void ResetStatsAndAchievements()
	{
		if (Debug.isDebugBuild)
		{
			StoreWrapper.currentStore.ResetStatsAndAchievements();
		}
	}

	private void Update()
	{
		this.UploadAnyPendingChanges();
	}

	private void UploadAnyPendingChanges()
	{
		Utils.Store.IStore currentStore = StoreWrapper.currentStore;
		// Nothing is uploaded while no store is set or the store is not yet initialised.
		if (currentStore == null || !currentStore.isInitialised)
		{
			return;
		}
		// While changes wait and the store is ready, the timer counts down. With an empty queue it
		// is held at the full delay, so the first retry comes one minute after changes start
		// waiting.
		if (this._pendingStoreChanges.Count > 0)
		{
			this._uploadRetryTimer -= Utils.Time.unscaledDeltaTime;
			if (this._uploadRetryTimer <= Utils.Time.zero)
			{
				// Each change is taken from the front and removed. Changes whose ApplyChange
				// returns false are kept, in order, for the next pass; the rest, including those
				// that used up their attempts, are dropped.
				IList<StoreWrapper.IPendingStoreDataChange> remainingChanges = new List<StoreWrapper.IPendingStoreDataChange>();
				while (this._pendingStoreChanges.Count > 0)
				{
					StoreWrapper.IPendingStoreDataChange pendingStoreDataChange = this._pendingStoreChanges.First<StoreWrapper.IPendingStoreDataChange>();
					if (!pendingStoreDataChange.ApplyChange())
					{
						remainingChanges.Add(pendingStoreDataChange);
					}
					this._pendingStoreChanges.RemoveAt(0);
				}
				this._pendingStoreChanges = remainingChanges;
				// The next pass waits another full delay even when some changes failed.
				this._uploadRetryTimer = StoreWrapper.kUploadRetryDelay;
				return;
			}
		}
		else
		{
			this._uploadRetryTimer = StoreWrapper.kUploadRetryDelay;
		}
	}

	private static Game.IGame game
	{
		get
		{
			return Game.Static.game;
		}
	}

	private static Game.Player.IPlayer player
	{
		get
		{
			// Null when no game exists, so player-based properties depend on a game being present.
			Game.IGame game = StoreWrapper.game;
			if (game == null)
			{
				return null;
			}
			return game.player;
		}
	}

	private static Utils.Store.IStore currentStore
	{
		get
		{
			return StoreWrapperHelper.currentStore;
		}
	}

	private StoreWrapperHelper storeWrapperHelper
	{
		get
		{
			// Created once and cached. It reuses the first StoreWrapperHelper found among
			// components; otherwise it creates a hidden GameObject that survives scene loads and
			// adds a helper to it.
			if (this._storeWrapperHelper == null)
			{
				StoreWrapperHelper[] array = Utils.GameObject.FindAllComponentsWhichImplement<StoreWrapperHelper>();
				if (array.Length > 0)
				{
					this._storeWrapperHelper = array[0];
				}
				if (this._storeWrapperHelper == null)
				{
					UnityEngine.GameObject gameObject = new UnityEngine.GameObject
					{
						name = "StoreWrapperHelper"
					};
					Object.DontDestroyOnLoad(gameObject);
					gameObject.hideFlags = HideFlags.HideInHierarchy;
					this._storeWrapperHelper = gameObject.AddComponent<StoreWrapperHelper>();
				}
			}
			return this._storeWrapperHelper;
		}
	}

	/// <summary>
	/// Each pending change is tried at most this many times from the queue; the first direct call
	/// in SetStat or GiveAchievement does not count.
	/// </summary>
	private const int kMaxUploadAttempts = 3;

	private StoreWrapperHelper _storeWrapperHelper;

	private IList<StoreWrapper.IPendingStoreDataChange> _pendingStoreChanges = new List<StoreWrapper.IPendingStoreDataChange>();

	/// <summary>
	/// Starts at the full delay, so the first queued retry waits one minute.
	/// </summary>
	private Utils.Time _uploadRetryTimer = StoreWrapper.kUploadRetryDelay;

	private static readonly Utils.Time kUploadRetryDelay = Utils.Time.ForMinutes(1L);

	private sealed class PendingIntStatChange : StoreWrapper.IPendingStoreDataChange
	{
		public PendingIntStatChange(string statName, int newValue)
		{
			this._statName = statName;
			this._newValue = newValue;
			this._numUploadAttemptsLeft = StoreWrapper.kMaxUploadAttempts;
		}

		/// <summary>
		/// Returns false without spending an attempt while the store is not ready. Otherwise it
		/// spends one attempt, and once the count drops below zero it returns true so the queue
		/// drops the change. Starting from 3, it tries on three passes and is dropped on the
		/// fourth.
		/// </summary>
		public bool ApplyChange()
		{
			Utils.Store.IStore currentStore = StoreWrapper.currentStore;
			if (currentStore == null || !currentStore.isInitialised)
			{
				return false;
			}
			this._numUploadAttemptsLeft--;
			return this._numUploadAttemptsLeft < 0 || currentStore.SetStat(this._statName, this._newValue);
		}

		private string _statName;

		private int _newValue;

		private int _numUploadAttemptsLeft;
	}

	private sealed class PendingFloatStatChange : StoreWrapper.IPendingStoreDataChange
	{
		public PendingFloatStatChange(string statName, float newValue)
		{
			this._statName = statName;
			this._newValue = newValue;
			this._numUploadAttemptsLeft = StoreWrapper.kMaxUploadAttempts;
		}

		/// <summary>
		/// Same attempt counting as PendingIntStatChange.ApplyChange.
		/// </summary>
		public bool ApplyChange()
		{
			Utils.Store.IStore currentStore = StoreWrapper.currentStore;
			if (currentStore == null || !currentStore.isInitialised)
			{
				return false;
			}
			this._numUploadAttemptsLeft--;
			return this._numUploadAttemptsLeft < 0 || currentStore.SetStat(this._statName, this._newValue);
		}

		private string _statName;

		private float _newValue;

		private int _numUploadAttemptsLeft;
	}

	private sealed class PendingAchievementStatChange : StoreWrapper.IPendingStoreDataChange
	{
		public PendingAchievementStatChange(string achievementName, bool newValue)
		{
			this._achievementName = achievementName;
			this._newValue = newValue;
			this._numUploadAttemptsLeft = StoreWrapper.kMaxUploadAttempts;
		}

		public bool ApplyChange()
		{
			Utils.Store.IStore currentStore = StoreWrapper.currentStore;
			if (currentStore == null || !currentStore.isInitialised)
			{
				return false;
			}
			this._numUploadAttemptsLeft--;
			// Same attempt counting as the stat changes; the stored flag chooses between granting
			// and clearing.
			if (this._numUploadAttemptsLeft >= 0)
			{
				return (!this._newValue) ? currentStore.ClearAchievement(this._achievementName) : currentStore.GiveAchievement(this._achievementName);
			}
			return true;
		}

		private string _achievementName;

		private bool _newValue;

		private int _numUploadAttemptsLeft;
	}

	/// <summary>
	/// Incomplete is the first member, so it is the default value of any field of this type.
	/// </summary>
	public enum ValidationResult
	{
		Incomplete,
		Passed,
		Uncertain,
		Failed
	}

	private interface IPendingStoreDataChange
	{
		/// <summary>
		/// True when the change is finished with, whether applied or abandoned after its attempts;
		/// false keeps it queued.
		/// </summary>
		bool ApplyChange();
	}
}
