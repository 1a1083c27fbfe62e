using System;
using System.Collections.Generic;
using NUnit.Framework;
using Newtonsoft.Json.Linq;
using UnityEngine;
using GameData;
using Time = Utils.Time;

/// <summary>
/// The game clock's layers: the active layer first in ClockLayer's order sets the speed, pauses
/// stop it, a timed command ends at its target (at once when it has passed) and hands the clock
/// back, and the commands are kept in a save. The clock runs on a GameObject through engine frames.
/// </summary>
public class ClockTests
{
	Clock _clock;
	List<ClockLayer> _finished;
	EventHandler<DynamicEvent.Args> _onFinished;

	[SetUp]
	public void SetUp()
	{
		EngineLoop.Reset();
		_clock = new GameObject("GameData").AddComponent<Clock>();
		_finished = new List<ClockLayer>();
		_onFinished = (sender, args) => _finished.Add((ClockLayer)args.data["layer"]);
		DynamicEvent.AddListener(GameData.Constants.kEvent_ClockFinishedTimeCommandOnLayer, _onFinished);
	}

	[TearDown]
	public void TearDown()
	{
		DynamicEvent.RemoveListener(GameData.Constants.kEvent_ClockFinishedTimeCommandOnLayer, _onFinished);
		EngineLoop.Reset();
	}

	[Test]
	public void FirstLayerInOrderRulesTheClock()
	{
		Assert.IsTrue(_clock.isPaused, "no command: paused");
		_clock.PassTimeAtSpeed(1f, ClockLayer.SlowTick);
		EngineLoop.RunSeconds(2f);
		Assert.AreEqual(120f, _clock.currentTime.minutesFloat, 0.5f);

		_clock.PauseTime(ClockLayer.StoryPause);
		_clock.PassTimeAtSpeed(0.5f, ClockLayer.ConversationTick);
		Assert.AreEqual(ClockLayer.StoryPause, _clock.currentDominantLayer);
		Assert.IsTrue(_clock.isPaused);
		Time paused = _clock.currentTime;
		EngineLoop.RunSeconds(1f);
		Assert.AreEqual(paused, _clock.currentTime);

		_clock.CancelTimeCommandForLayer(ClockLayer.StoryPause);
		Assert.AreEqual(ClockLayer.ConversationTick, _clock.currentDominantLayer);
		EngineLoop.RunSeconds(1f);
		Assert.AreEqual(240f, _clock.currentTime.minutesFloat, 0.5f);
	}

	[Test]
	public void PassedTargetEndsAtOnceAndAGoneTimeOfDayIsTomorrows()
	{
		// A command whose target has already passed ends at once.
		_clock.PassTimeForPeriod(Time.zero, 1f, ClockLayer.Journey);
		Assert.IsFalse(_clock.IsLayerActive(ClockLayer.Journey));
		CollectionAssert.AreEqual(new[] { ClockLayer.Journey }, _finished);

		// A time of day already gone by today is tomorrow's.
		_clock.currentTime = Time.ForDays(3) + Time.ForHours(20);
		_clock.PassTimeUntilTimeOfDay(Time.ForHoursAndMinutes(6, 30), 1f, ClockLayer.Night);
		Assert.AreEqual(Time.ForDays(4) + Time.ForHoursAndMinutes(6, 30), _clock.LayerCompletionTime(ClockLayer.Night));
	}

	[Test]
	public void SkipEndingMidFrameHandsBackTheRestOfTheFrame()
	{
		// A minute a frame on the tick, ten on the skip: the skip's last frame uses half of itself
		// to reach 5:05, and the other half runs at the tick.
		_clock.PassTimeAtSpeed(1f, ClockLayer.SlowTick);
		_clock.PassTimeUntilGameTime(Time.ForHoursAndMinutes(5, 5), 0.1f, ClockLayer.Skip);
		for (int frame = 0; frame < 31; frame++)
			EngineLoop.RunFrame();
		Assert.AreEqual(305.5f, _clock.currentTime.minutesFloat, 0.1f);
	}

	[Test]
	public void PauseLayersHoldTheEngineTimeScale()
	{
		_clock.PauseTime(ClockLayer.ExternalPause);
		_clock.PauseTime(ClockLayer.FullScreenQuestionPause);
		Assert.AreEqual(0f, UnityEngine.Time.timeScale);
		_clock.CancelTimeCommandForLayer(ClockLayer.ExternalPause);
		Assert.AreEqual(0f, UnityEngine.Time.timeScale);
		_clock.CancelTimeCommandForLayer(ClockLayer.FullScreenQuestionPause);
		Assert.AreEqual(1f, UnityEngine.Time.timeScale);
	}

	[Test]
	public void SavedClockKeepsTimeAndCommands()
	{
		_clock.currentTime = Time.ForDays(2) + Time.ForHours(9);
		_clock.PassTimeUntilGameTime(Time.ForDays(3), 0.5f, ClockLayer.Journey);
		_clock.PauseTime(ClockLayer.StoryPause);
		JToken saveData = new JObject();
		Utils.Save.DoSaveOrLoadFor<IMutableClock>(_clock, saveData, "clock", Utils.Save.Operation.Save);

		var loaded = new GameObject("Loaded").AddComponent<Clock>();
		Utils.Save.DoSaveOrLoadFor<IMutableClock>(loaded, saveData, "clock", Utils.Save.Operation.Load);
		Assert.AreEqual(_clock.currentTime, loaded.currentTime);
		Assert.AreEqual(ClockLayer.StoryPause, loaded.currentDominantLayer);
		Assert.AreEqual(Time.ForDays(3), loaded.LayerCompletionTime(ClockLayer.Journey));
		Assert.AreEqual(0.5f, loaded.SpeedOnLayer(ClockLayer.Journey));
	}
}
