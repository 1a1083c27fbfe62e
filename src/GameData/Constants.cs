/*
 * Shared values for the game data code: event names raised and listened to through DynamicEvent,
 * the Weekday enum and its arithmetic, item and market tuning numbers, fixed times of day, and
 * clock speeds.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;


namespace GameData {
	public static class Constants {

		#region Events

		/// <summary>
		/// Listeners match events by these exact strings. Clock raises the first five, and Markets
		/// listens for kEvent_GameRandomSeedIndexChanged.
		/// </summary>
		public const string kEvent_ClockDayChanged = "ClockDayChanged";
		public const string kEvent_ClockHourChanged = "ClockHourChanged";
		public const string kEvent_ClockHourPassed = "ClockHourPassed";
		public const string kEvent_ClockMinuteChanged = "ClockMinuteChanged";
		public const string kEvent_ClockFinishedTimeCommandOnLayer = "ClockFinishedTimeCommandOnLayer";

		public const int kMaximumNumberOfSeeds = 8;

		#endregion

		#region Enums


		public enum Weekday {
			Sunday,
			Monday,
			Tuesday,
			Wednesday,
			Thursday,
			Friday,
			Saturday
		}

		/// <summary>
		/// Wraps by daysPerWeek. Example: Friday (5) plus 3 gives 8 % 7 = 1, which is Monday.
		/// </summary>
		public static Weekday OffsetWeekday(Weekday weekday, int offset) {
			return (Weekday)(((int)weekday + offset) % daysPerWeek);
		}

		/// <summary>
		/// Counts days forward from currentWeekday to desiredWeekday, wrapped into the range 0 to
		/// daysPerWeek. Example: Friday (5) to Monday (1) gives -4, which wraps to 3.
		/// </summary>
		public static int DaysBetweenWeekdays(Weekday currentWeekday, Weekday desiredWeekday) {
			return Utils.Maths.Wrap((int)desiredWeekday - (int)currentWeekday, 0, daysPerWeek);
		}

		public const int kMaxItemRefreshTime = 10;
		public const int kMaxItemPower = 15;

		#endregion

		#region Items

		public const float kMultiplierForIncompleteSet = 0.9f;
		#endregion

		#region Time

			#region Individual times

			public static readonly Utils.Time kSunriseTime = Utils.Time.ForHoursAndMinutes(6, 30);
			public static readonly Utils.Time kHotelOpeningTime = Utils.Time.ForHours(17);
			public static readonly Utils.Time kBankOpeningTime = Utils.Time.ForHours(11);
			public static readonly Utils.Time kBankClosingTime = Utils.Time.ForHours(15);
			public static readonly Utils.Time kMarketOpeningTime = Utils.Time.ForHours(7);
			public static readonly Utils.Time kMarketClosingTime = Utils.Time.ForHours(19);

			#endregion

		public static readonly Utils.Time kJourneyDefaultStoryTime = Utils.Time.ForHours(22);

		/// <summary>
		/// Inside Constants, the name Time resolves to this nested class rather than
		/// UnityEngine.Time.
		/// </summary>
		public static class Time {

			#region Journey times and speeds

			public const float kTimeJourneyMinimumMinutesPerDayWithUI = 2;
			public const float kTimeJourneyMinimumMinutesPerDayWithoutUI = 0.8f;

			#endregion

			#region Running speeds
			public const float kTimeConversationTickMinutesPerDay = 18;
			#endregion

			#region Waiting speeds

			/// <summary>
			/// These speeds are in real seconds per game hour, so larger values run slower. 30
			/// means one game hour lasts 30 real seconds, while 0.001 passes 1000 game hours per
			/// real second.
			/// </summary>
			public const float kTimeSlowTickSecondsPerGameHour = 30f;
			public const float kTimeNightSecondsPerGameHour = 0.35f;

			public const float kTimePreJourneySkipSecondsPerHour = 0.2f;
			public const float kTimeSlowSkipSecondsPerGameHour = 0.5f;
			public const float kTimeSuperFastSkipSecondsPerGameHour = 0.03f;
			public const float kTimeStupidlyFastSkipSecondsPerGameHour = 0.001f;

			public const float kTimeSkipClockTapSecondsPerGameHour = 0.15f;

			public const float kTimeMarketTickSecondsPerGameHour = 15;

			#endregion

			#region JourneyToNextEvent data
			public static readonly IList<Utils.Time> kTimeJourneyToNextEventWithUI = Utils.List.CreateReadOnly(new Utils.Time[] {
				Utils.Time.ForSeconds(30),
				Utils.Time.ForSeconds(20),
			});
			public static readonly IList<Utils.Time> kTimeJourneyToNextEventWithoutUI = Utils.List.CreateReadOnly(new Utils.Time[] {
				Utils.Time.ForSeconds(5),
				Utils.Time.ForSeconds(3),
			});

			public static readonly IList<Utils.Time> kTimeJourneyMinimumToNextEvent = Utils.List.CreateReadOnly(new Utils.Time[] {
				Utils.Time.ForSeconds(10),
				Utils.Time.ForSeconds(3),
			});

			public static readonly IList<Utils.Time> kTimeJourneyMinimumToNextEventWhenWaiting = Utils.List.CreateReadOnly(new Utils.Time[] {
				Utils.Time.ForSeconds(4),
				Utils.Time.ForSeconds(2),
			});

			public static readonly Utils.Time kMaximumRealTimeWhenPassingOneNight = Utils.Time.ForSeconds(3.5f);
			/// <summary>
			/// The minimum is 60% of the maximum: 3.5 × 0.6 = 2.1 real seconds.
			/// </summary>
			public static readonly Utils.Time kMinimumRealTimeWhenPassingOneNight = kMaximumRealTimeWhenPassingOneNight * 0.6f;
			#endregion
		}

		#endregion


		public const float kJonsMagicNumber = 0.479f;

		public const string kEvent_GameRandomSeedIndexChanged = "GameRandomSeedIndexChanged";

		public static readonly int[] kItemHealthEffects = {
			4,
			20
		};

		/// <summary>
		/// Derived from the number of Weekday names, which is 7, so adding an enum member changes
		/// every weekday calculation.
		/// </summary>
		public static readonly int daysPerWeek = System.Enum.GetNames(typeof(Weekday)).Length;
		public static Weekday firstDayWeekday => Weekday.Tuesday;

	}
}
