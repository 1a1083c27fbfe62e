/*
 * Game clock driven by a stack of time commands, one per ClockLayer, held in a SortedDictionary
 * whose first entry (the dominant layer) sets the speed in real seconds per game hour and an
 * optional completion time. Each frame, Update spends the frame's delta in pieces: UpdateForTime
 * advances currentTime, stopping at the dominant command's completion time and returning the
 * unused delta, and UpdateTimeStack then removes finished commands and raises a finish event, so
 * the next command spends the rest. Writing currentTime raises day, hour and minute change events.
 * Commands on ExternalPause or FullScreenQuestionPause also set Unity's Time.timeScale to 0 until
 * neither layer remains. OnSaveOrLoad persists the time and the whole stack.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace GameData {

	public class Clock: MonoBehaviour, IMutableClock, Utils.Save.ICustomSave {

		public float defaultProgressionRate;

		[SerializeField]
		public Utils.Time m_currentTime = Utils.Time.zero;

		#region Game time

		/// <summary>
		/// The setter compares old and new values and raises the day, hour and minute events in
		/// that order. The events fire synchronously inside the assignment, so listeners already
		/// see the new time.
		/// </summary>
		public Utils.Time currentTime {
			get {
				return m_currentTime;
			}
			set {
				Utils.Time lastTime = m_currentTime;
				m_currentTime = value;

				// Each event payload carries the new time and the layer dominant at the moment it
				// is raised.
				if(lastTime.days != value.days) {
					DynamicEvent.Raise(Constants.kEvent_ClockDayChanged, new Dictionary<string, object>() {
						{"time", currentTime},
						{"layer", currentDominantLayer}
					});
				}
				if(lastTime.hours != value.hours) {
					DynamicEvent.Raise(Constants.kEvent_ClockHourChanged, new Dictionary<string, object>() {
						{"time", currentTime},
						{"layer", currentDominantLayer}
					});
					if (value.minutes - lastTime.minutes == 1) {
						DynamicEvent.Raise(Constants.kEvent_ClockHourPassed, new Dictionary<string, object>() {
							{"time", currentTime},
							{"layer", currentDominantLayer}
						});
					}
				}
				if (lastTime.minutes != value.minutes) {
					DynamicEvent.Raise(Constants.kEvent_ClockMinuteChanged, new Dictionary<string, object>() {
						{"time", currentTime},
						{"layer", currentDominantLayer}
					});
				}
			}
		}

		public Utils.Time currentTimeOfDay {
			get {
				return currentTime.hoursPart;
			}
		}

		/// <summary>
		/// The dominant layer is the lowest key in the sorted stack. It is Default when the stack
		/// is empty.
		/// </summary>
		public ClockLayer currentDominantLayer {
			get {
				return currentStackElement.layer;
			}
		}

		public float realSecondsPerHour {
			get {
				return currentStackElement.realSecondsPerHour;
			}
		}

		/// <summary>
		/// A speed of zero or less counts as paused. This includes the empty stack, whose
		/// placeholder element has speed 0, so with no commands the clock does not move.
		/// </summary>
		public bool isPaused {
			get {
				return realSecondsPerHour <= 0;
			}
		}

		public bool IsLayerActive(ClockLayer layer) {
			return timeStack.ContainsKey(layer);
		}

		public float SpeedOnLayer(ClockLayer layer) {
			if(IsLayerActive(layer)) {
				return timeStack[layer].realSecondsPerHour;
			}
			return 0;
		}

		public Utils.Time LayerCompletionTime(ClockLayer layer) {
			if(IsLayerActive(layer)) {
				return timeStack[layer].completeAtTime;
			}
			// A value we can be sure is different to a live completion time.
			return Utils.Time.ForMinutes(-1);
		}

		/// <summary>
		/// A zero-speed command that never completes. Only the dominant layer's speed matters, so a
		/// pause on a low-sorting layer stops the clock whatever higher-sorting layers request,
		/// until the pause is cancelled.
		/// </summary>
		public void PauseTime(ClockLayer layer) {
			PassTimeAtSpeed(0, layer);
		}

		public void PassTimeAtSpeed(float realSecondsPerHour, ClockLayer layer) {
			TimeStackElement element;
			element.layer = layer;
			element.realSecondsPerHour = realSecondsPerHour;
			// kCompletionNever keeps the command on the stack until CancelTimeCommandForLayer
			// removes it.
			element.completeAtTime = kCompletionNever;
			AddTimeStackElement(element);
		}

		/// <summary>
		/// The target is today's date plus the time of day, moved to tomorrow if that moment has
		/// already passed. Example: now is day 3 at 20:00 and the target is 06:30; day 3 at 06:30
		/// is earlier, so the target becomes day 4 at 06:30. If the target equals now, it stays
		/// today and AddTimeStackElement finishes the command at once.
		/// </summary>
		public void PassTimeUntilTimeOfDay(Utils.Time targetTimeOfDay, float realSecondsPerHour, ClockLayer layer) {
			Utils.Time now = currentTime;
			Utils.Time targetTime = Utils.Time.ForDays(now.days) + targetTimeOfDay;
			if (targetTime < now) {
				targetTime += Utils.Time.ForDays(1);
			}
			PassTimeUntilGameTime(targetTime, realSecondsPerHour, layer);
		}

		public void PassTimeUntilGameTime(Utils.Time targetTime, float realSecondsPerHour, ClockLayer layer) {
			TimeStackElement element;
			element.layer = layer;
			element.realSecondsPerHour = realSecondsPerHour;
			element.completeAtTime = targetTime;
			AddTimeStackElement(element);
		}

		/// <summary>
		/// Chooses a speed so that passing the gap takes a bounded amount of real time.
		/// timePassRate is the slowest allowed pace: minimum real seconds divided by game hours.
		/// Example: 10 game hours ahead, minimum 2.1 s and maximum 3.5 s give 0.21 and 0.35 real
		/// seconds per hour, and the requested speed is clamped into that range. Gaps under one
		/// hour skip the clamp and use timePassRate directly.
		/// </summary>
		public void PassTimeUntilGameTime(Utils.Time targetTime, float maximumClockSecondsPerHour, Utils.Time minimumRealTimeToPass, Utils.Time maximumRealTimeToPass, ClockLayer layer) {
			Utils.Time timeDifference = targetTime - currentTime;

			float timePassRate = minimumRealTimeToPass.secondsFloat / timeDifference.hoursFloat;
			if(timeDifference >= Utils.Time.ForHours(1)) {
				float maximumTimeCompletionRate = maximumRealTimeToPass.secondsFloat / timeDifference.hoursFloat;
				float maximumTimePassRate = Mathf.Clamp(maximumClockSecondsPerHour, timePassRate, maximumTimeCompletionRate);
				PassTimeUntilGameTime(targetTime, maximumTimePassRate, layer);
			}
			else {
				PassTimeUntilGameTime(targetTime, timePassRate, layer);
			}
		}

		/// <summary>
		/// The completion time is fixed when the command is added, counted from the current time.
		/// </summary>
		public void PassTimeForPeriod(Utils.Time period, float realSecondsPerHour, ClockLayer layer) {
			TimeStackElement element;
			element.layer = layer;
			element.realSecondsPerHour = realSecondsPerHour;
			element.completeAtTime = currentTime + period;
			AddTimeStackElement(element);
		}

		/// <summary>
		/// Returns whether the layer had a command. Unity's timeScale returns to 1 only when
		/// neither pause layer remains. No finish event is raised on this path.
		/// </summary>
		public bool CancelTimeCommandForLayer(ClockLayer layer) {
			var result = timeStack.Remove(layer);
			if (!timeStack.ContainsKey(ClockLayer.ExternalPause) && !timeStack.ContainsKey(ClockLayer.FullScreenQuestionPause)) {
				Time.timeScale = 1;
			}
			return result;
		}

		private static readonly Utils.Time kCompletionNever = Utils.Time.maxValue;

		/// <summary>
		/// One queued time command. completeAtTime is kCompletionNever for open-ended commands.
		/// </summary>
		private struct TimeStackElement {
			public ClockLayer layer;
			public Utils.Time completeAtTime;
			public float realSecondsPerHour;
		}

		/// <summary>
		/// Sorting by ClockLayer decides which command is dominant. There is one command per layer,
		/// so adding to a layer replaces its previous command.
		/// </summary>
		private SortedDictionary<ClockLayer, TimeStackElement> timeStack = new SortedDictionary<ClockLayer, TimeStackElement>();

		/// <summary>
		/// Writes the backing field directly, so no clock events are raised.
		/// </summary>
		public void Reset() {
			m_currentTime = Utils.Time.zero;
			timeStack.Clear();
		}

		#endregion

		#region Saving and loading

		/// <summary>
		/// The same call serves both save and load. Afterwards, any entry whose stored layer
		/// disagrees with its dictionary key is fixed to match the key. Fixes are collected first
		/// and applied after the loop because a dictionary cannot be modified while it is being
		/// enumerated.
		/// </summary>
		public void OnSaveOrLoad(ref Newtonsoft.Json.Linq.JToken saveData, Utils.Save.Operation operation) {
			Utils.Save.DoSaveOrLoadFor(ref m_currentTime, saveData, "currentTime", operation);
			Utils.Save.DoSaveOrLoadFor(ref timeStack, saveData, "timeStack", operation);

			var corruptedTimeStackElements = new List<TimeStackElement>();
			foreach (var element in timeStack) {
				var timeStackElement = element.Value;
				var layer = element.Key;
				if(timeStackElement.layer != layer) {
					timeStackElement.layer = layer;
					corruptedTimeStackElements.Add(timeStackElement);
				}
			}
			foreach(var element in corruptedTimeStackElements) {
				timeStack[element.layer] = element;
			}
		}
		#endregion


		/// <summary>
		/// Each pass either uses the whole remaining delta or stops at a completion time and hands
		/// back the rest. A paused clock returns zero, which ends the loop.
		/// </summary>
		private void Update() {
			var unusedDeltaTime = Utils.Time.deltaTime;
			while(unusedDeltaTime > Utils.Time.zero) {
				unusedDeltaTime = UpdateForTime(unusedDeltaTime);
			}
		}

		/// <summary>
		/// Game time gained is game hours per real second multiplied by the delta. Example: at 0.5
		/// real seconds per hour, a 0.1 s frame moves the clock 0.2 game hours, or 12 minutes.
		/// </summary>
		private Utils.Time UpdateForTime(Utils.Time deltaTime) {
			var curStackElement = currentStackElement;
			if (curStackElement.realSecondsPerHour > 0) {
				float clockHoursPerRealSecond = curStackElement.realSecondsPerHour == 0 ? 0 : 1 / curStackElement.realSecondsPerHour;

				Utils.Time initialTime = currentTime;
				Utils.Time time = initialTime;
				time += Utils.Time.ForHours(clockHoursPerRealSecond).secondsFloat * deltaTime;
				float percentOfDeltaUsed = 1;
				// If the step overshoots the completion time, time is clamped to it, and the used
				// fraction is where the clamped time falls between the start and the overshoot.
				// Example: the start is 10:00, the overshoot 12:00 and the completion 11:00, so
				// 0.5 is used and half the delta is returned.
				if (curStackElement.completeAtTime != kCompletionNever) {
					Utils.Time oldTime = time;
					if (curStackElement.realSecondsPerHour > 0 && curStackElement.completeAtTime < oldTime) {
						time = curStackElement.completeAtTime;
					}
					else if(curStackElement.realSecondsPerHour < 0 && curStackElement.completeAtTime > oldTime) {
						time = curStackElement.completeAtTime;
					}

					if(oldTime.secondsFloat > initialTime.secondsFloat) {
						percentOfDeltaUsed = Utils.Maths.ConvertBetweenRanges(time.secondsFloat, initialTime.secondsFloat, oldTime.secondsFloat, 0, 1);
						percentOfDeltaUsed = Mathf.Clamp(percentOfDeltaUsed, 0, 1);
					}
					else {
						percentOfDeltaUsed = 1;
					}
				}

				// Assigning through the property raises the change events before finished commands
				// are removed.
				currentTime = time;

				UpdateTimeStack();

				// The real time left over is what the next dominant command spends.
				return deltaTime * (1 - percentOfDeltaUsed);
			}
			return Utils.Time.zero;
		}

		/// <summary>
		/// Every finished layer is removed before any finish event is raised, so listeners see a
		/// stack that no longer holds those layers. Layers are collected first because the
		/// dictionary cannot change during enumeration.
		/// </summary>
		private void UpdateTimeStack() {
			List<ClockLayer> layersToRemove = new List<ClockLayer>();
			foreach (KeyValuePair<ClockLayer, TimeStackElement> element in timeStack) {
				var timeStackElement = element.Value;
				var layer = element.Key;
				if(IsFinishedWithTimeStackElement(timeStackElement)) {
					layersToRemove.Add(layer);
				}
			}
			foreach(var layer in layersToRemove) {
				CancelTimeCommandForLayer(layer);
			}
			foreach(var layer in layersToRemove) {
				FinishedPassedTimeOnLayer(layer);
			}
		}

		/// <summary>
		/// A command is finished when it has a completion time, a non-negative speed, and the clock
		/// has reached that time.
		/// </summary>
		private bool IsFinishedWithTimeStackElement(TimeStackElement element) {
			if(element.completeAtTime != kCompletionNever && element.realSecondsPerHour >= 0 && currentTime >= element.completeAtTime) {
				if(currentTime >= element.completeAtTime || currentTime <= element.completeAtTime) {
					return true;
				}
			}
			return false;
		}

		private void FinishedPassedTimeOnLayer(ClockLayer layer) {
			DynamicEvent.Raise(Constants.kEvent_ClockFinishedTimeCommandOnLayer, new Dictionary<string, object>() {
				{"layer", layer}
			});
		}

		/// <summary>
		/// With an empty stack, a paused Default element stands in for the dominant command.
		/// </summary>
		private TimeStackElement currentStackElement {
			get {
				if(timeStack.Count > 0) {
					var kvp = timeStack.First();
					return kvp.Value;
				}
				else {
					return new TimeStackElement {
						layer = ClockLayer.Default,
						completeAtTime = kCompletionNever,
						realSecondsPerHour = 0
					};
				}
			}
		}
			
		/// <summary>
		/// A command that is already complete (for example, a target time in the past) is not
		/// stored. Any earlier command on that layer is removed and the finish event is raised
		/// immediately. Otherwise the command replaces the layer's entry, and a pause layer freezes
		/// Unity's timeScale.
		/// </summary>
		private void AddTimeStackElement(TimeStackElement element) {
			if(IsFinishedWithTimeStackElement(element)) {
				timeStack.Remove(element.layer);
				FinishedPassedTimeOnLayer(element.layer);
			}
			else {
				timeStack[element.layer] = element;
				ClockLayer layer = element.layer;
				if (layer == ClockLayer.ExternalPause || layer == ClockLayer.FullScreenQuestionPause) {
					Time.timeScale = 0;
				}
			}
		}
	}

	[System.Serializable]
	public class IClockContainer: IUnifiedContainer<IClock> { }
	
	[System.Serializable]
	public class IMutableClockContainer: IUnifiedContainer<IMutableClock> { }

}
