using Utils;

namespace Game.Player {

	/// <summary>
	/// Names and timing rules shared by player-side code. Event names are plain strings, so a
	/// listener only fires if its string matches the raised one exactly.
	/// </summary>
	public static class Constants {
		
		// Events
		public const string kEvent_PlayerChangedState = "PlayerChangedState";
		
		/// <summary>
		/// City and travel events. Renaming any value here silently disconnects listeners that
		/// subscribe by the literal string rather than the constant.
		/// </summary>
		public const string kEvent_PlayerLeftCity = "PlayerLeftCity";
		public const string kEvent_PlayerBeganTravellingTo = "PlayerBeganTravellingTo";
		public const string kEvent_PlayerArrivedAtCity = "PlayerArrivedAtCity";
		
		/// <summary>
		/// Passing the night raises the first event; the second follows only when the night ended
		/// without sleeping rough.
		/// </summary>
		public const string kEvent_PlayerPassingNightInCity = "PlayerPassingNightInCity";
		public const string kEvent_PlayerFinishedNightInCity = "PlayerFinishedNightInCity"; // passing night didn't sleep rough
		
		public const string kEvent_PlayerFinishedCityStory = "PlayerFinishedCityStory";
		// The most appropriate of these to connect foggConversationUI functionality to, to allow player speech when in a city:
		// kEvent_PlayerArrivedAtCity, kEvent_PlayerPassingNightInCity, kEvent_PlayerFinishedNightInCity, kEvent_PlayerSleptRough
		// ... kEvent_PlayerFinishedCityStory is not a good fit as the cont and explore actions' "interactions" are not modelled as time passing.

		// Sleeping rough: Consider this as part of explore action, so we have time passing too. If it is a mistake and undesired, we can migrate it from here.
		public const string kEvent_PlayerSleptRough = "PlayerSleptRough";
		
		/// <summary>
		/// Journey time is passed in segments; these mark segment ends, continuations and story
		/// stops along the way.
		/// </summary>
		public const string kEvent_PlayerFinishedIntermediateJourneyTimeSegment = "PlayerFinishedIntermediateJourneyTimeSegment";
		public const string kEvent_PlayerJourneyTimeSegmentContinued = "PlayerJourneyTimeSegmentContinued";
		public const string kEvent_PlayerJourneyStoryPoint = "PlayerJourneyStoryPoint";
		public const string kEvent_PlayerReadyForStory = "PlayerReadyForStory";
		public const string kEvent_PlayerChangedCourse = "PlayerChangedCourse";

		
		public const string kEvent_PlayerFinishedJourneyStory = "PlayerFinishedJourneyStory"; // passing time after a journey story
		
		public const string kEvent_PlayerFinishedConversation = "PlayerFinishedConversation";


		public const string kEvent_PlayerChangedTransport = "PlayerChangedTransport";

		public const string kEvent_PlayerChangedAudioScape = "PlayerChangedAudioScape";

		public const string kEvent_StoryRequestedFoggPresenceChanged = "StoryRequestedFoggPresenceChanged";
		public const string kEvent_IncidentWorthyFoggPresenceChanged = "IncidentWorthyFoggPresenceChanged";

		/// <summary>
		/// The "ChangedTo" events are named for carrying the new value rather than a delta.
		/// </summary>
		public const string kEvent_PlayerHealthChangedTo = "PlayerHealthChangedTo";
		public const string kEvent_PlayerMoneyChangedTo = "PlayerMoneyChangedTo";

		public const string kEvent_PlayerGotFundsFromBank = "PlayerGotFundsFromBank"; // Banking success event
		public const string kEvent_PlayerWentBegging = "PlayerWentBegging";
		public const string kEvent_PlayerEnteredMarket = "PlayerEnteredMarket";
		public const string kEvent_PlayerLeftMarket = "PlayerLeftMarket";
		public const string kEvent_PlayerBoughtPreciousItem = "PlayerBoughtPreciousItem";
		public const string kEvent_PlayerReceivedClue = "PlayerReceivedClue";
		public const string kEvent_PlayerPlannedRoute = "PlayerPlannedRoute";
		public const string kEvent_PlayerDidBribe = "PlayerDidBribe";

		/// <summary>
		/// Several of these events are listened for through Incident.supportedGameEventNames, so
		/// they can also raise leaderboard incidents.
		/// </summary>
		public const string kEvent_PlayerJourneyAvailabilityChanged = "PlayerJourneyAvailabilityChanged";
		public const string kEvent_PlayerSkippedClock = "PlayerSkippedClock";
		public const string kEvent_VisitedFirstMarket = "VisitedFirstMarket";
		public const string kEvent_TappedClockAndSkipped = "TappedClockAndSkipped";
		public const string kEvent_PlayerExploredCurrentCity = "PlayerExploredCurrentCity";

		public const string kEvent_PlayerRouteHistoryChanged = "PlayerRouteHistoryChanged";

		public const string kEvent_PlayerDroppedItem = "PlayerDroppedItem";
		public const string kEvent_PlayerInventoryModified = "PlayerInventoryModified";

		public const string kEvent_PlayerDidLoseSuitcase = "PlayerDidLoseSuitcase";
		public const string kEvent_PlayerDidLoseAllSuitcases = "PlayerDidLoseAllSuitcases";
		public const string kEvent_PlayerDidSellForProfit = "PlayerDidSellForProfit";
		public const string kEvent_StoryReportedIncident = "StoryReportedIncident";
		public const string kEvent_StoryRequestedShowClockUI = "StoryRequestedShowClockUI";
		public const string kEvent_PlayerCrossedDateLine = "PlayerCrossedDateLine";

		// Game-time requirements for various in-city actions -->
		public static readonly Time kPlayerMorningTime = Time.ForHours(6); // Player wakes up in every city at this time
		
		/// <summary>
		/// Example: morning is at 6:00 and this is 2 hours, so staying awake from 4:00 onward
		/// without sleeping forces rough sleeping.
		/// </summary>
		public static readonly Time kTimeToForceRoughSleeping = Time.ForHours(2); // If you have passed this amount before kPlayerMorningTime, without sleeping, you get to sleep rough
		
		/// <summary>
		/// The three waits below are measured in game time passed in the current city, not in real
		/// seconds.
		/// </summary>
		public static readonly Time kTimeToPassForExploreContent = Time.ForHours(4); // Amount of time you have to pass before Explore content display
		public static readonly Time kTimeToPassForBegging = Time.ForHours(8); // Amount of time you have to pass before you're allowed to beg
		public static readonly Time kTimeToPassForBanking = Time.ForHours(2); // Amount of time you have to pass before you're allowed to bank
		
		/// <summary>
		/// Kept false so the London intro plays normally.
		/// </summary>
		public static readonly bool kSkipLondonIntro = false;
		// <-- Game-time requirements for various in-city actions
		

	}

}
