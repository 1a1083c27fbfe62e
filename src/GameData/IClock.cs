namespace GameData {
	/// <summary>
	/// Layers of the clock's time command stack. The order matters: the active layer declared
	/// first sets the clock's speed. Outside pauses come first and stop everything; the night and
	/// the short skips before a story run through a story pause; the story, journey, market and
	/// tutorial pauses hold back the skips and ticks below them; Default, the fallback of an empty
	/// stack, comes last.
	/// </summary>
	public enum ClockLayer {
		ExternalPause,
		FullScreenQuestionPause,
		ApplicationFocusPause,
		DebugPause,
		EpiloguePause,
		GlobeRoutePause,
		PreStorySkip,
		Night,
		StoryPause,
		JourneyPause,
		MarketPause,
		TutorialPause,
		SkipEntireDays,
		Skip,
		ClockTapSkip,
		Journey,
		ConversationTick,
		MarketTick,
		TutorialTick,
		SlowTick,
		UltraSlowTick,
		Default,
	}

	/// <summary>
	/// Read access to the game clock: the time, and the time commands on each layer.
	/// </summary>
	public interface IClock {
		Utils.Time currentTime { get; }
		Utils.Time currentTimeOfDay { get; }
		ClockLayer currentDominantLayer { get; }
		float realSecondsPerHour { get; }
		bool isPaused { get; }
		bool IsLayerActive(ClockLayer layer);
		float SpeedOnLayer(ClockLayer layer);
		Utils.Time LayerCompletionTime(ClockLayer layer);
	}

	/// <summary>
	/// The game clock with its time commands: one command per layer, each passing time at a speed
	/// until a target time or until cancelled.
	/// </summary>
	public interface IMutableClock : IClock {
		new Utils.Time currentTime { get; set; }
		void PauseTime(ClockLayer layer);
		void PassTimeAtSpeed(float realSecondsPerHour, ClockLayer layer);
		void PassTimeUntilGameTime(Utils.Time targetTime, float realSecondsPerHour, ClockLayer layer);
		void PassTimeUntilGameTime(Utils.Time targetTime, float maximumClockSecondsPerHour, Utils.Time minimumRealTimeToPass, Utils.Time maximumRealTimeToPass, ClockLayer layer);
		void PassTimeForPeriod(Utils.Time period, float realSecondsPerHour, ClockLayer layer);
		bool CancelTimeCommandForLayer(ClockLayer layer);
		void Reset();
	}
}
