/*
 * Drives the on-screen clock panel. Every frame it rebuilds the day, time, weekday and money
 * strings from the shared game data and the player, and writes each into its text field only when
 * the string changed. The clock button, or the space key, skips an hour through the player when
 * one exists. When there is no player, it advances the shared clock directly. Hovering the button
 * opens the time-fast-forward expander only when the player may skip.
 */
using GameData;
using GameViews;
using TMPro;
using UnityEngine;
using Utils;
using Input = UnityEngine.Input;


namespace GameViews {
	public class ClockUpdater : MonoBehaviour {
		public ClockView clockView;
		public TMP_Text dayNumberText;
		public TMP_Text timeText;
		public TMP_Text weekdayText;
		public TMP_Text moneyText;
		public UnityEngine.Time clockButtonPressedSkipTime;

		public TimeFastForwardShowHideController timeExpander;
		public void OnClockButtonHoverIn() {
			// The expander opens only when there is a player allowed to skip, while hover-out
			// hides it in every case.
			if (player != null && player.canSkipHour) {
				timeExpander.Show();
			}
		}
		public void OnClockButtonHoverOut() {
			timeExpander.Hide();
		}

		public void OnClockButtonClicked() {
			if (player != null) {
				// The sound plays only when the player accepted the skip.
				if (player.TrySkipHour()) {
					// play sound
					if (Game.Static.gameAudio != null) {
						Game.Static.gameAudio.sfxController.PlayClockAdvanceTime();
					}
				}
			} else {
				// passthrough mode
				if (mutableClock != null) {
					// With no player, one game hour passes directly on the shared clock at the
					// tap-skip rate, tagged with the ClockTapSkip layer.
					mutableClock.PassTimeForPeriod(Utils.Time.ForHours(1), GameData.Constants.Time.kTimeSkipClockTapSecondsPerGameHour, ClockLayer.ClockTapSkip);
				}
			}
		}

		


		// Access

		IMoney money {
			get {
				return GameData.Static.money;
			}
		}

		IClock clock {
			get {
				// This is the same object as mutableClock, seen through the read-only interface.
				return mutableClock;
			}
		}

		IMutableClock mutableClock {
			get {
				return GameData.Static.clock;
			}
		}

		// Strings

		string currentDayString {
			get {
				if (clock != null) {
					// Once the player has crossed the date line and it was reported, the player's
					// adjusted day number replaces the clock's day count.
					if (player != null && player.dateLineCrossedAndReported) {
						// show adjusted value
						return "DAY " + player.dayNumberAdjustedForDateLine.ToString();
					}
					else {
						// otherwise show array value
						return "DAY " + clock.currentTime.days.ToString();
					}
				} else {
					return "DAY ?";
				}
			}
		}

		string currentTimeString {
			get {
				if (clock != null) {
					Utils.Time t = clock.currentTime;
					long minutes = t.minutesPart.minutes;
					long hours = t.hoursPart.hours;

					string ampm = "AM";
					if (hours >= 12) {
						ampm = "PM";
					}

					// Converts 24-hour time to 12-hour time: 13:05 gives PM and then 1, so "1:05
					// PM". Hour 0 becomes 0 and is shown as 12 AM, and hour 12 is shown as 12 PM.
					hours = hours % 12;

					string hoursString = hours.ToString();
					if (hours <= 0) {
						hoursString = "12";
					}

					// pad single digit minutes into string
					string minutesString = string.Format("{0:00}", minutes);

					return hoursString + ":" + minutesString + " " + ampm;
				} else {
					return "?:?? ?M";
				}
			}
		}

		static GameData.Constants.Weekday GetWeekdayForDayNumber(long dayNumber) {
			int weekdayCount =  GameData.Constants.daysPerWeek;
			// Shifts the day count by the first day's weekday before wrapping by days per week.
			// For example, with 7 days and a first weekday of value 3, day 1 gives (1 + 2) % 7 =
			// 3.
			long adjustedDayNumber = (dayNumber + ((int)Constants.firstDayWeekday-1)) % weekdayCount;
			return (GameData.Constants.Weekday) adjustedDayNumber;
		}

		string currentWeekdayString {
			get {
				if (clock != null) {
					GameData.Constants.Weekday weekday = GameData.Constants.Weekday.Sunday;
					if (player != null && player.dateLineCrossedAndReported) {
						weekday = GetWeekdayForDayNumber(player.dayNumberAdjustedForDateLine);
					} else {
						weekday = GetWeekdayForDayNumber(clock.currentTime.days);
					}
					return System.Enum.GetName(typeof(GameData.Constants.Weekday), weekday).ToUpper();

				} else {
					return "?DAY";
				}
			}
		}

		string currentMoneyString {
			get {
				if (money != null) {
					// Cash reads as zero while the player is withoutFogg, otherwise it is the
					// available cash in pounds. It is formatted with group separators, so -1234
					// gives "-£1,234" in an English culture.
					long pounds = player != null && player.withoutFogg ? 0L : money.GetCurrentAvailableCash().pounds;

					if (pounds >= 0) {
						return "£" + string.Format("{0:n0}", pounds);
					}
					else {
						long positivePounds = -pounds;
						return "-£" + string.Format("{0:n0}", positivePounds);
					}
				} else {
					return "£?";
				}
			}
		}


		// Unity

		private void Update() {

			// hit space
			if (Input.GetKeyDown(KeyCode.Space)) {
				OnClockButtonClicked();
			}

			// text
			if (dayNumberText != null) {
				string dayString = currentDayString;
				// Each text is assigned only when the string differs, so unchanged fields are not
				// rewritten every frame.
				if (dayNumberText.text != dayString) {
					dayNumberText.text = dayString;
				}
			}

			if (timeText != null) {
				string timeString = currentTimeString;
				if (timeText.text != timeString) {
					timeText.text = timeString;
				}
			}

			if (weekdayText != null) {
				string weekdayString = currentWeekdayString;
				if (weekdayText.text != weekdayString) {
					weekdayText.text = weekdayString;
				}
			}

			if (moneyText != null) {
				string moneyString = currentMoneyString;
				if (moneyText.text != moneyString) {
					moneyText.text = moneyString;
				}
			}


		}

		// Accessors

		static Game.Player.IPlayer player {
			get {
				return Game.Static.player;
			}
		}
	}
}
