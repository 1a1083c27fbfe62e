using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using UnityEngine;
using GameResources.MapData;
using GameViews.Globe;
using GameData.Multiplayer;
using GameResources.Items;
using GameData.Clues;
using GameData.Journeys;
using GameResources.MapData.RouteFinder;
using GameData;
using GameResources;
using GameResources.Conversation;
using Game.Luggage;
using Game.Conversation;
using Teltedor;
using Utils;
using Time = Utils.Time;

namespace Game.Player
{
    /// <summary>
    /// Serves as the game's IPlayer, takes part in saving through OnSaveOrLoad, and observes story
    /// variables through OnVariableChanged, which turns health and money changes into events.
    /// </summary>
    public class Player : MonoBehaviour, IPlayer, Save.ICustomSave, IStoryVariableObserver
    {
        /// <summary>
        /// Story flag name; while the flag is true allowJourneyUI returns false, and BeginJourney
        /// clears it so each new journey starts with the journey UI permitted again.
        /// </summary>
        private const string kDisallowJourneyUI = "disallow_journey_UI";
        /// <summary>
        /// Heading returned by headingAngle when there is no active journey and fewer than two
        /// arrivals have been recorded.
        /// </summary>
        private const float kPlayerTransportVisualHeading = 0.7853982f;
        /// <summary>
        /// Exact health units taken for a rough night; on the 4000-unit scale below that is 10
        /// points of displayed health.
        /// </summary>
        private const int kHealthCostOfRoughNight = 400;
        /// <summary>
        /// Exact health units added by a hotel night; 150 of 4000 is 3.75 displayed points, so the
        /// shown figure moves by 3 or 4 depending on rounding.
        /// </summary>
        private const int kHealthBoostOfHotel = 150;
        /// <summary>
        /// Upper bound of the story's health counter; AlterHealthBy clamps to 0..4000 and the
        /// health property maps that range onto 0..100.
        /// </summary>
        private const int kMaxExactHealth = 4000;

        private ICityInfo _currentCity;
        /// <summary>
        /// Current activity. Code elsewhere writes it through the state property so clock pause
        /// layers and the PlayerChangedState event stay in step; OnSaveOrLoad writes the field
        /// directly.
        /// </summary>
        private PlayerState _state;
        /// <summary>
        /// Appended on every arrival, including teleports, so a city reached twice appears twice;
        /// numberOfCitiesVisited counts arrivals, and HaveVisitedCity and JourneyHasBeenUsedUp
        /// search it.
        /// </summary>
        private List<ICityInfo> _visitedCities;
        /// <summary>
        /// Completed and partial journeys in travel order; headingAngle, dateLineCrossed and
        /// mostRecentTransportType read its last entry or its flags.
        /// </summary>
        private RouteHistory _routeHistory;
        /// <summary>
        /// Kept in clock-time order: GameEventCausedIncident appends and then re-sorts the whole
        /// list.
        /// </summary>
        private List<IIncident> _historyOfIncidents;
        /// <summary>
        /// Recorded cost of each bought item, used by ItemsWorthSellingIn and
        /// NoteProfitIfProfitableSelling; BuyItemFromMarket averages repeat purchases into it.
        /// </summary>
        private Dictionary<IItem, MoneyValue> _pricesAtWhichItemsWerePurchased;
        private IActiveJourneyMutable _activeJourney;
        /// <summary>
        /// Transport graphic name that replaces the journey's own transport type while a journey is
        /// active; set to the journey's initial type on departure, changed by story actions and
        /// cleared on arrival.
        /// </summary>
        private string _transportOverride;
        private string _audioscapeNameOverride;
        private string _currentCharacter;
        private bool _travellingActive;
        /// <summary>
        /// Set once overnight content has played in the current city; a forced rough night does not
        /// set it, arrival clears it, and StoryTimePassComplete uses it to send later nights to the
        /// generic hotel knot.
        /// </summary>
        private bool _storyContentSeenForOvernight;
        private bool _storyContentSeenForExplore;
        private bool _foggGivenSalesAdvice;
        /// <summary>
        /// Items Fogg has already remarked on, so NoteGainOfItem speaks about each one at most once
        /// per run; saved by item name.
        /// </summary>
        private HashSet<IItem> _foggNotedGainOfItem;
        /// <summary>
        /// Wardrobe sets Fogg has already called complete, so the set remark in NoteGainOfItem is
        /// given once per set.
        /// </summary>
        private HashSet<IItemSet> _foggNotedGainOfItemSet;
        private bool _tutorialisedTimeSkip;
        private bool _allTravelDisabled;
        private bool _firstMarketVisit;
        /// <summary>
        /// Day on which a pending bank transfer can be collected, or the kBankReadyForTransfer
        /// sentinel at day -100 when no transfer is pending.
        /// </summary>
        private Time _bankTimer;
        private bool _cityBankDisabled;
        /// <summary>
        /// Set when the player is pushed into a rough night; it makes canStayInHotel false so
        /// StoryTimePassComplete takes the rough branch, and FinishStorySection clears it
        /// afterwards.
        /// </summary>
        private bool _forcedToSleepRough;
        private List<Suitcase> _suitcases;
        /// <summary>
        /// Every clue the player holds, grouped by the city it concerns; a city's list is created
        /// when its first clue arrives.
        /// </summary>
        private Dictionary<ICityInfo, IList<Clue>> _cluesByCity;
        /// <summary>
        /// Clues still marked new, kept until RemoveClueFromFreshList is called; on load it is
        /// rebuilt from each clue's isNew flag.
        /// </summary>
        private List<Clue> _freshClues;
        /// <summary>
        /// Days bribed off the wait, keyed by journey set name so one bribe shortens the wait of
        /// every journey in that set; cleared on arrival.
        /// </summary>
        private Dictionary<string, int> _bribes;
        /// <summary>
        /// Items bought in the current city; reset on arrival so HaveBoughtItemInCurrentCity and
        /// Fogg's after-market remarks cover only this visit.
        /// </summary>
        private List<IItem> _purchasesFromCurrentCity;
        /// <summary>
        /// Extra luggage capacity bought per route name, summed over purchases and cleared on
        /// arrival.
        /// </summary>
        private Dictionary<string, int> _extraLuggageForTransports;
        /// <summary>
        /// Route shown for the selected city; _hoverRouteFinder below is the one for the city under
        /// the pointer. Both are built by CreateRouteFinderTo.
        /// </summary>
        private RouteFinder _routeFinder;
        private RouteFinder _hoverRouteFinder;
        /// <summary>
        /// Per-character memory of topics, facts and items used in conversation; entries appear on
        /// first use through ConversationHistoryForCharacter.
        /// </summary>
        private Dictionary<ICastMember, ConversationHistory> _conversationHistories;
        /// <summary>
        /// Conversation links recorded as having no journey, exposed through
        /// ConversationLinksNotToUse and kept across saves.
        /// </summary>
        private HashSet<ConverseLink> _conversationLinksNotToBeReused;
        /// <summary>
        /// Outbound journeys split into those boardable today and those leaving later;
        /// RefreshJourneyAvailability replaces both sets together and raises an event only when
        /// either changes.
        /// </summary>
        private HashSet<IJourneyInfo> _journeysAvailableToLeaveNow;
        private HashSet<IJourneyInfo> _journeysAvailableToLeaveLater;
        /// <summary>
        /// Cities the player has explored; an explored start city makes its outbound journeys
        /// specifically visible in JourneyisSpecificallyVisible.
        /// </summary>
        private HashSet<ICityInfo> _exploredCities;

        /// <summary>
        /// Builds every collection before anything reads it, registers the story action handlers,
        /// rebuilds suitcase contents from the story's item counts without Fogg's remarks, then
        /// subscribes to incident events and clock notifications.
        /// </summary>
        void Awake()
        {
            _visitedCities = new List<ICityInfo>();
            _exploredCities = new HashSet<ICityInfo>();
            _routeHistory = new RouteHistory();
            _historyOfIncidents = new List<IIncident>();
            _journeysAvailableToLeaveNow = new HashSet<IJourneyInfo>();
            _journeysAvailableToLeaveLater = new HashSet<IJourneyInfo>();
            _pricesAtWhichItemsWerePurchased = new Dictionary<IItem, MoneyValue>();
            // Starts with no bank transfer pending; bankUnused compares against this sentinel.
            _bankTimer = kBankReadyForTransfer;

            // Registration reads the story from Static.game, so the game and its story must exist
            // when this component wakes.
            SetupInkActionObservers();

            _firstMarketVisit = false;
            _tutorialisedTimeSkip = false;
            _storyContentSeenForOvernight = false;
            _storyContentSeenForExplore = false;
            _allTravelDisabled = false;
            _cluesByCity = new Dictionary<ICityInfo, IList<Clue>>();
            _freshClues = new List<Clue>();
            _bribes = new Dictionary<string, int>();
            _purchasesFromCurrentCity = new List<IItem>();
            _foggNotedGainOfItem = new HashSet<IItem>();
            _foggNotedGainOfItemSet = new HashSet<IItemSet>();
            _extraLuggageForTransports = new Dictionary<string, int>();
            _conversationHistories = new Dictionary<ICastMember, ConversationHistory>();
            _conversationLinksNotToBeReused = new HashSet<ConverseLink>();
            amountSpentOnTrip = MoneyValue.zero;
            lastMoneyObserved = MoneyValue.zero;
            usedAHotel = false;
            // Needs the item and suitcase collections above; false rebuilds suitcases from the
            // story's counters without queuing any Fogg remarks.
            RefreshSuitcasesNotingAcquisitions(false);

            // Incident listeners are kept in _eventHandlers rather than in _eventHelper.
            SetupGameEvents();

            // Clock notifications are registered through _eventHelper so OnDestroy can drop them
            // together.
            _eventHelper.AddListener("ClockFinishedTimeCommandOnLayer", (object source, DynamicEvent.Args args) =>
            {
                // Finished-layer notices are ignored while this object is inactive in the
                // hierarchy; the hour and minute listeners below have no such check.
                if (gameObject.activeInHierarchy)
                {
                    OnFinishedPassedTimeOnLayer((ClockLayer)args.data["layer"]);
                }
            });
            _eventHelper.AddListener("ClockHourChanged", (object source, DynamicEvent.Args args) =>
            {
                OnClockHourChanged((Time)args.data["time"]);
            });
            _eventHelper.AddListener("ClockMinuteChanged", (object source, DynamicEvent.Args args) =>
            {
                OnClockMinuteChanged((Time)args.data["time"]);
            });
        }

        void OnDestroy()
        {
            // Removes only the listeners added through _eventHelper.
            _eventHelper.RemoveAllListeners();
        }

        void OnEnable()
        {
            // Links the globe's player dot to this component while enabled; playerDot is null when
            // no globe view exists, so the link is skipped then.
            if (playerDot != null)
            {
                playerDot.player = this;
            }
        }

        void OnDisable()
        {
            // Detaches the dot so it stops referring to a disabled player.
            if (playerDot != null)
            {
                playerDot.player = null;
            }
        }

        void Update()
        {
            // Journey progress is recomputed each frame; UpdateTravelling derives it from the
            // clock's current time.
            UpdateTravelling(Time.deltaTime);
        }

        #region convenience

        /// <summary>
        /// These accessors read the shared static instances on every use, so they follow any
        /// replacement of those statics.
        /// </summary>
        static IGameData gameData
        {
            get
            {
                return GameData.Static.gameData;
            }
        }

        static IMutableClock clock
        {
            get
            {
                // Returns null before game data exists, which callers must tolerate.
                if (gameData == null) return null;
                return gameData.clock;
            }
        }

        static IGame game
        {
            get
            {
                return Static.game;
            }
        }

        static IMapData mapData
        {
            get
            {
                return GameResources.Static.mapData;
            }
        }

        static IItemData itemData
        {
            get
            {
                return GameResources.Static.itemData;
            }
        }

        static IConversationData conversationData
        {
            get
            {
                return GameResources.Static.conversationData;
            }
        }

        static IAssetData assetData
        {
            get
            {
                return GameResources.Static.assetData;
            }
        }

        static GameData.Journeys.IJourneyData journeyData
        {
            get
            {
                return GameData.Static.journeyData;
            }
        }

        static ICustomJourneyInfos customJourneys
        {
            get
            {
                // Null when journey data has not been set up.
                if (journeyData == null) return null;
                return journeyData.customJourneys;
            }
        }

        static IJourneyManager journeyManager
        {
            get
            {
                // Unlike playerDot, this has no check for a missing globe view.
                return GameViews.Static.globeView.journeyManager;
            }
        }

        #endregion // convenience

        #region state

        /// <summary>
        /// Null while travelling: BeginJourney clears it and MarkArrivalIntoCity sets it again.
        /// </summary>
        public ICityInfo currentCity
        {
            get
            {
                return _currentCity;
            }

            private set
            {
                _currentCity = value;
            }
        }

        /// <summary>
        /// The city the player is in, or else the active journey's destination; valueForContinent
        /// and JourneySuitableForCluingGivenState rely on it.
        /// </summary>
        public ICityInfo nextScheduledCity
        {
            get
            {
                if (currentCity != null)
                {
                    return currentCity;
                }
                return activeJourney.destinationCity;
            }
        }

        public PlayerState state
        {
            get
            {
                return _state;
            }

            // Every assignment raises PlayerChangedState, even when the value is unchanged. Story
            // states hold the clock on StoryPause and cancel any clock-tap skip; any other state
            // releases StoryPause.
            set
            {
                _state = value;
                if (inAStoryState)
                {
                    clock.PauseTime(ClockLayer.StoryPause);
                    clock.CancelTimeCommandForLayer(ClockLayer.ClockTapSkip);
                }
                else
                {
                    clock.CancelTimeCommandForLayer(ClockLayer.StoryPause);
                }
                DynamicEvent.Raise("PlayerChangedState",
                    new Dictionary<string, object>{
                        { "state", _state }
                    }
                );
            }
        }

        /// <summary>
        /// Conversation is not a story state, so entering a conversation releases StoryPause and
        /// lets the conversation tick move the clock.
        /// </summary>
        private bool inAStoryState
        {
            get
            {
                switch (state)
                {
                    case PlayerState.ExploreCityStory:
                    case PlayerState.OvernightCityStory:
                    case PlayerState.BankStory:
                    case PlayerState.JourneyStory:
                    case PlayerState.JourneyReadNewspaper:
                        return true;

                    // Listed explicitly even though they return the same value as default.
                    case PlayerState.City:
                    case PlayerState.Travelling:
                    case PlayerState.Conversation:
                        return false;

                    default:
                        return false;
                }
            }
        }

        #endregion

        #region setup

        /// <summary>
        /// Places a new game in London. With the intro-skip constant set it also marks the intro
        /// seen, gives £4000, marks London explored and starts the clock. In every case the clock
        /// is then set to day 1, 12:30, the moment isInLondonAtStartOfGame looks for.
        /// </summary>
        public void SetupInLondon()
        {
            currentCity = mapData.cities["London"];

            if (Constants.kSkipLondonIntro)
            {
                EditInkFlag("seen_intro", true);
                money = MoneyValue.ForPounds(4000);
                storyContentSeenForExplore = true;
                // Marking London explored makes its outbound journeys visible without the intro
                // exploration.
                _exploredCities.Add(_currentCity);
                SetWithoutFoggTo(false);
                StartClock();
            }

            // London is not added to _visitedCities here, which is why backInLondon needs at least
            // two arrivals.
            state = PlayerState.City;
            activeJourney = null;
            _purchasesFromCurrentCity = new List<IItem>();

            clock.currentTime = Time.ForDaysHoursAndMinutes(1, 12, 30);
        }

        /// <summary>
        /// Starts the slow background tick and, on the tutorial layer, runs the clock toward the
        /// first London-to-Paris departure. When TutorialTick completes,
        /// OnFinishedPassedTimeOnLayer holds the clock on TutorialPause until BeginJourney or
        /// TeleportPlayerTo cancels it.
        /// </summary>
        public void StartClock()
        {
            // Begin the clock!
            clock.PassTimeAtSpeed(GameData.Constants.Time.kTimeSlowTickSecondsPerGameHour, ClockLayer.SlowTick);
            var london = mapData.cities["London"];
            var paris = mapData.cities["Paris"];
            var firstJourney = london.GetOutboundJourneyTo(paris);
            // Computed from the clock's current time, so the tutorial target depends on when
            // StartClock is called.
            var journeyStartTime = DepartureTimeIfLeavingNowForJourney(firstJourney);
            clock.PassTimeUntilGameTime(journeyStartTime, GameData.Constants.Time.kTimeSlowTickSecondsPerGameHour, ClockLayer.TutorialTick);
        }

        /// <summary>
        /// Layers that move game time at a normal pace give true. Skip and pause layers give false,
        /// and so does any layer not named in the switch, such as JourneyPause or Night... Night is
        /// listed, so only unnamed layers like JourneyPause fall back to the false default.
        /// </summary>
        public bool TimeLayerIsNormalGameTime(GameData.ClockLayer timeLayer)
        {
            var layerIsNormalTime = false;
            switch (timeLayer)
            {
                case ClockLayer.SlowTick:
                case ClockLayer.Journey:
                case ClockLayer.ClockTapSkip:
                case ClockLayer.ConversationTick:
                case ClockLayer.MarketTick:
                case ClockLayer.TutorialTick:
                case ClockLayer.Night:
                case ClockLayer.SkipEntireDays:
                case ClockLayer.UltraSlowTick:
                    layerIsNormalTime = true;
                    break;

                case ClockLayer.Skip:
                case ClockLayer.GlobeRoutePause:
                case ClockLayer.PreStorySkip:
                case ClockLayer.MarketPause:
                case ClockLayer.TutorialPause:
                case ClockLayer.EpiloguePause:
                case ClockLayer.StoryPause:
                    layerIsNormalTime = false;
                    break;
            }

            return layerIsNormalTime;
        }
        #endregion // setup

        #region incidents

        /// <summary>
        /// Adds one listener per supported incident event name and keeps each name with its handler
        /// in _eventHandlers, so UnregisterGameEvents can remove exactly these handlers.
        /// </summary>
        private void SetupGameEvents()
        {
            foreach (string gameEventName in Incident.supportedGameEventNames)
            {
                var eventHandler = DynamicEvent.AddListener(gameEventName, (object source, DynamicEvent.Args args) =>
                {
                    GameEventCausedIncident(args);
                });
                _eventHandlers.Add(new Pair<string, EventHandler<DynamicEvent.Args>>(gameEventName, eventHandler));
            }
        }

        /// <summary>
        /// Removes each stored handler by its event name and empties the list, so a later
        /// SetupGameEvents starts fresh.
        /// </summary>
        private void UnregisterGameEvents()
        {
            foreach (Pair<string, EventHandler<DynamicEvent.Args>> eventHandler in _eventHandlers)
            {
                DynamicEvent.RemoveListener(eventHandler.first, eventHandler.second);
            }
            _eventHandlers.Clear();
        }

        /// <summary>
        /// Turns the event data into an incident, appends it and re-sorts the whole history by
        /// clock time, so the list stays in time order whatever order events arrive in.
        /// </summary>
        private void GameEventCausedIncident(DynamicEvent.Args eventArgs)
        {
            IIncident incident = Incident.IncidentWithGameEvent(eventArgs);
            _historyOfIncidents.Add(incident);
            _historyOfIncidents.Sort((IIncident lhs, IIncident rhs) => lhs.clockTime.CompareTo(rhs.clockTime));
        }
        #endregion // incidents

        #region travelling

        /// <summary>
        /// Leaves the current city on the given journey. The departure and arrival times are taken
        /// from the clock before any skip, the bank and the journey UI flag are reset, the clock
        /// skips to departure on the Skip layer, and RefreshJourneyClock then schedules the Journey
        /// layer.
        /// </summary>
        public void BeginJourney(IJourneyInfo journey)
        {
            // Each journey starts with the default soundscape until the story changes it.
            _audioscapeNameOverride = null;

            // A transfer pending in the city being left is dropped.
            ResetBank();
            state = PlayerState.Travelling;
            EnableJourneyUIAtInkLevel();
            // Both times are computed while the clock still shows the moment of choosing, which
            // DepartureTimeIfLeavingNowForJourney depends on.
            activeJourney = new ActiveJourney(journey, DepartureTimeIfLeavingNowForJourney(journey), ArrivalTimeIfLeavingNowForJourney(journey));
            _transportOverride = journey.info.initialTransportType;

            // Cancelling both tutorial layers ends the opening hold once the first real journey
            // begins.
            clock.CancelTimeCommandForLayer(ClockLayer.TutorialTick);
            clock.CancelTimeCommandForLayer(ClockLayer.TutorialPause);
            // The skip to departure uses the pre-journey rate; the two Time values are passed to
            // the clock with it.
            clock.PassTimeUntilGameTime(activeJourney.startTime, GameData.Constants.Time.kTimePreJourneySkipSecondsPerHour, Time.ForSeconds(2), Time.ForSeconds(4), ClockLayer.Skip);
            RefreshJourneyClock();

            // From here UpdateTravelling starts mapping clock time onto journey progress.
            SetTravellingActive(true);

            // PlayerLeftCity is raised before currentCity is cleared so listeners receive the city
            // being left.
            DynamicEvent.Raise("PlayerLeftCity",
                new Dictionary<string, object>
                {
                    { "city", currentCity }
                });
            currentCity = null;

            DynamicEvent.Raise("PlayerBeganTravellingTo",
                new Dictionary<string, object>
                {
                    { "city", journey.destinationCity }
                });
        }
            
        /// <summary>
        /// Schedules the Journey clock layer to run to the next story chunk or to arrival,
        /// whichever comes first, with pacing chosen from the day number and whether the journey UI
        /// is shown. Call it after anything that changes journey timing; it re-issues the layer
        /// command only when the target differs or enough time remains, and with no active journey
        /// it only updates JourneyPause.
        /// </summary>
        public void RefreshJourneyClock()
        {
            Time remainingTime;
            // While the Journey layer runs and the UI is hidden, remainingTime is the layer's
            // outstanding game time scaled by its speed; otherwise a very large value makes the
            // comparison below favour re-issuing.
            if (clock.IsLayerActive(ClockLayer.Journey) && !allowJourneyUI)
            {
                float currentSpeed = clock.SpeedOnLayer(ClockLayer.Journey);
                remainingTime = (clock.LayerCompletionTime(ClockLayer.Journey) - clock.currentTime) * currentSpeed;
            }
            else
            {
                remainingTime = Time.ForSeconds(1000000);
            }

            // JourneyPause is released first so a pause lasts only while journeyTimePaused stays
            // true.
            clock.CancelTimeCommandForLayer(ClockLayer.JourneyPause);
            if (journeyTimePaused)
            {
                // This tricks the clock into pausing at the current point
                clock.PauseTime(ClockLayer.JourneyPause);
            }
            else if (activeJourney != null && activeJourney.timeOfNextStoryChunk > clock.currentTime)
            {
                float unitySecondsPerGameSecond;
                Time gameTimeToNextEvent;
                // With the UI visible after departure content, the clock runs at 5 instead of 2
                // for unitySecondsPerGameSecond and uses the with-UI event spacing.
                if (allowJourneyUI && activeJourney.seenDepartureContent)
                {
                    unitySecondsPerGameSecond = 5;
                    gameTimeToNextEvent = TimeToNextEventOnJourneyWithUI(true);
                }
                else
                {
                    unitySecondsPerGameSecond = 2;
                    gameTimeToNextEvent = TimeToNextEventOnJourneyWithUI(false);
                }

                Time timeOfNextEvent;
                // justWaiting holds once departure content has been seen but the UI is not
                // allowed; it selects the waiting minimums.
                bool justWaiting = !allowJourneyUI && activeJourney.seenDepartureContent;
                timeOfNextEvent = TimeToNextEventWhileWaiting(justWaiting);

                // The longer spacing wins; e.g. a 3-hour with-UI gap against a 4-hour waiting
                // minimum gives 4 hours.
                gameTimeToNextEvent = Time.Max(gameTimeToNextEvent, timeOfNextEvent);
                // The layer runs only as far as the next story chunk and never past arrival.
                Time nextJourneyTime = Time.Min(activeJourney.timeOfNextStoryChunk, activeJourney.arrivalTime);

                // Re-issuing only in these cases avoids cancelling and restarting a Journey
                // command that already targets nextJourneyTime with little time left.
                if (remainingTime > timeOfNextEvent || nextJourneyTime != clock.LayerCompletionTime(ClockLayer.Journey))
                {
                    clock.CancelTimeCommandForLayer(ClockLayer.Journey);
                    clock.PassTimeUntilGameTime(
                        nextJourneyTime,
                        unitySecondsPerGameSecond,
                        timeOfNextEvent,
                        gameTimeToNextEvent,
                        ClockLayer.Journey
                    );
                }
            }
        }

        /// <summary>
        /// Interpolates between the two configured minimum gaps by game progress: factor is day/80
        /// capped at 1, so day 20 is a quarter of the way and day 80 onward gives the second value.
        /// </summary>
        private Time TimeToNextEventWhileWaiting(bool justWaiting)
        {
            float factor = Mathf.Min(((float)dayNumber) / 80f, 1f);
            Time timeOfNextEvent;
            if (justWaiting)
            {
                timeOfNextEvent = Time.Lerp(GameData.Constants.Time.kTimeJourneyMinimumToNextEventWhenWaiting[0], GameData.Constants.Time.kTimeJourneyMinimumToNextEventWhenWaiting[1], factor);
            }
            else
            {
                timeOfNextEvent = Time.Lerp(GameData.Constants.Time.kTimeJourneyMinimumToNextEvent[0], GameData.Constants.Time.kTimeJourneyMinimumToNextEvent[1], factor);
            }

            return timeOfNextEvent;
        }

        /// <summary>
        /// Same day/80 interpolation, over the with-UI or without-UI pair; day 40 lands halfway
        /// between the pair's two values.
        /// </summary>
        private Time TimeToNextEventOnJourneyWithUI(bool UIIsVisible)
        {
            float factor = System.Math.Min(((float)dayNumber) / 80, 1f);
            if (UIIsVisible)
            {
                return Time.Lerp(GameData.Constants.Time.kTimeJourneyToNextEventWithUI[0], GameData.Constants.Time.kTimeJourneyToNextEventWithUI[1], factor);
            }
            else
            {
                return Time.Lerp(GameData.Constants.Time.kTimeJourneyToNextEventWithoutUI[0], GameData.Constants.Time.kTimeJourneyToNextEventWithoutUI[1], factor);
            }
        }

        /// <summary>
        /// The earlier of the next midnight and arrival; e.g. at day 4 15:00 with arrival on day 6
        /// this is day 5 00:00, while an arrival at day 4 20:00 gives that arrival.
        /// </summary>
        private Time journeyDayEndTime
        {
            get
            {
                Time arrivalTime = activeJourney.arrivalTime;
                return Time.Min(Time.ForDays(clock.currentTime.days + 1), arrivalTime);
            }
        }

        public bool journeyTimePaused { get; set; }

        /// <summary>
        /// Only a real change reschedules the journey clock; PlayerJourneyTimeSegmentContinued is
        /// raised only when unpausing.
        /// </summary>
        public void SetJourneyTimePaused(bool journeyTimePaused)
        {
            if (this.journeyTimePaused != journeyTimePaused)
            {
                this.journeyTimePaused = journeyTimePaused;
                RefreshJourneyClock();
                if (!this.journeyTimePaused)
                {
                    DynamicEvent.Raise("PlayerJourneyTimeSegmentContinued");
                }
            }
        }

        /// <summary>
        /// Gates UpdateTravelling; story sections switch it off so progress checks and arrival wait
        /// until FinishStorySection switches it back on.
        /// </summary>
        void SetTravellingActive(bool active)
        {
            _travellingActive = active;
        }
        #endregion


        #region active journey
        /// <summary>
        /// Progress comes from the clock's current time clamped into the journey's start-to-arrival
        /// window, not from the frame delta passed in. A zero-distance journey, or one whose
        /// arrival is not after its start, arrives at once.
        /// </summary>
        void UpdateTravelling(Time deltaTime)
        {
            if (_activeJourney != null && _travellingActive)
            {
                float distance = activeJourney.distance;
                Time startTime = activeJourney.startTime;
                Time arrivalTime = activeJourney.arrivalTime;

                if (distance == 0 || arrivalTime <= startTime)
                {
                    ArriveAtCity(activeJourney.destinationCity);
                    return;
                }

                // Clamping keeps progress within 0..1 even while the clock is still skipping
                // toward departure.
                Time now = Time.Clamp(clock.currentTime, startTime, arrivalTime);
                activeJourney.overallProgress = activeJourney.journeyWithTiming.ProgressAtTime(now);
                // Crossing the next section threshold opens the pending departure content if any,
                // otherwise the next mid-journey section; both switch travelling off.
                if (activeJourney.overallProgress >= activeJourney.nextStorySectionProgress)
                {
                    if (activeJourney.departureContentPending)
                    {
                        BeginJourneyDepartureStorySection();
                    }
                    else
                    {
                        BeginMidJourneyStorySection();
                    }

                }
                // _travellingActive is read again because a section begun just above switches it
                // off, which defers arrival to FinishStorySection.
                if (_travellingActive && activeJourney.overallProgress >= 1)
                {
                    ArriveAtCity(activeJourney.destinationCity);
                }
            }
        }

        /// <summary>
        /// Completes the active journey: applies the journey's health change, keeps it as
        /// previousJourney, appends its timing to route history with the transport in use, then
        /// makes the city current. mostRecentTransportType is read before _transportOverride is
        /// cleared because it depends on that override.
        /// </summary>
        public void ArriveAtCity(ICityInfo city)
        {
            SetTravellingActive(false);
            // Must run while activeJourney is still set; MarkArrivalIntoCity clears it further
            // down.
            UpdateHealthOnJourney();

            previousJourney = activeJourney.journey;

            if (activeJourney.journeyWithTiming != null)
            {
                var historyItem = _routeHistory.AddItemWithJourneyWithTimeScale(activeJourney.journeyWithTiming);
                DynamicEvent.Raise("PlayerRouteHistoryChanged");
                
                historyItem.transportType = mostRecentTransportType;
            }

            _transportOverride = null;

            MarkArrivalIntoCity(city);
            // Reaching London after at least two arrivals holds the clock on EpiloguePause.
            if (backInLondon)
            {
                clock.PauseTime(ClockLayer.EpiloguePause);
            }

            // Fogg's arrival remarks run after the city state is reset, so they see this city's
            // fresh market and journeys.
            PollFoggWithContext(FogginatorContext.ArrivingInCity);
        }

        /// <summary>
        /// Applies the journey data's health change for the number of sections told so far; skipped
        /// when Fogg is absent. Called on arrival and when a night passes during a journey.
        /// </summary>
        void UpdateHealthOnJourney()
        {
            if (activeJourney != null && !withoutFogg)
            {
                int healthDelta = gameData.journeyData.HealthChangeOfJourneyOnDay(activeJourney.journey, activeJourney.journeyStorySectionsTold);
                AlterHealthBy(healthDelta);
            }
        }

        /// <summary>
        /// Stops progress and cancels any running night so the night skip does not run on past the
        /// story section.
        /// </summary>
        void SetupForJourneyStorySection()
        {
            SetTravellingActive(false);
            if (clock.IsLayerActive(ClockLayer.Night))
            {
                clock.CancelTimeCommandForLayer(ClockLayer.Night);
            }
        }

        void BeginJourneyDepartureStorySection()
        {
            // Marked seen before the state change, so journey clock refreshes from now on use the
            // seen-departure pacing.
            activeJourney.seenDepartureContent = true;
            SetupForJourneyStorySection();
            state = PlayerState.JourneyStory;
            DynamicEvent.Raise("PlayerJourneyStoryPoint");
        }

        void BeginMidJourneyStorySection()
        {
            SetupForJourneyStorySection();
            // Counted before the state change; the count feeds UpdateHealthOnJourney and the
            // sections-left check in SetInkVariablesForStoryType.
            activeJourney.journeyStorySectionsTold++;
            state = PlayerState.JourneyStory;
            DynamicEvent.Raise("PlayerJourneyStoryPoint");
        }

        /// <summary>
        /// Called when a story section ends. On a journey it sets the travel menu, then either
        /// arrives or resumes travelling and reschedules the clock; in a city it records which
        /// content was seen and returns to the City state. Afterwards suitcases are reconciled with
        /// story inventory, Fogg may comment, and journey availability is recomputed.
        /// </summary>
        public void FinishStorySection()
        {
            // Speakers are filled in for clues the story added without one before anything else
            // reads the fresh list.
            GenerateSpeakersForNewNullSpeakerClues();
            currentCharacter = TextMarkup.Parse(game.TextFromInkAt("character_string"));

            if (activeJourney != null)
            {
                switch (_state)
                {
                    // After the newspaper the travel menu is disabled; otherwise it is disabled
                    // only from 22:00 onward.
                    case PlayerState.JourneyReadNewspaper:
                        activeJourney.DisableTravelMenu(true);
                        break;

                    default:
                        if (clock.currentTimeOfDay.hours >= 22)
                        {
                            activeJourney.DisableTravelMenu(true);
                        }
                        else
                        {
                            activeJourney.DisableTravelMenu(false);
                        }
                        break;
                }

                // Progress may have reached 1 during the section, in which case UpdateTravelling
                // left arrival to this point.
                if (activeJourney.overallProgress >= 1)
                {
                    ArriveAtCity(activeJourney.destinationCity);
                }
                else
                {
                    SetTravellingActive(true);
                    state = PlayerState.Travelling;
                    DynamicEvent.Raise("PlayerFinishedJourneyStory");
                }
                // Also runs after ArriveAtCity has cleared the journey, when it only updates
                // JourneyPause.
                RefreshJourneyClock();
                PollFoggWithContext(FogginatorContext.OnJourney);
            }
            else
            {
                switch (_state)
                {
                    case PlayerState.ExploreCityStory:
                        storyContentSeenForExplore = true;
                        break;
                    case PlayerState.OvernightCityStory:
                        // A forced rough night does not count as seeing the city's overnight
                        // content, so a later hotel night can still show it.
                        if (!_forcedToSleepRough)
                        {
                            _storyContentSeenForOvernight = true;
                        }
                        break;
                    default:
                        break;
                }

                DynamicEvent.Raise("PlayerFinishedCityStory",
                    new Dictionary<string, object>
                    {
                        { "city", currentCity }
                    });
                state = PlayerState.City;

                // Restarts the background tick when it is not running, e.g. after the opening
                // London story.
                if (!clock.IsLayerActive(ClockLayer.SlowTick))
                {
                    StartClock();
                }

                // Cleared only after the overnight branch above has read it.
                _forcedToSleepRough = false;
            }
            // Story content may have changed item counters directly; this rebuilds suitcases to
            // match and lets Fogg note new items.
            RefreshSuitcasesNotingAcquisitions(true);
            PollFoggWithContext(FogginatorContext.AfterStory);
            RefreshJourneyAvailability();
        }

        #endregion

        #region city

        /// <summary>
        /// Makes the city current and resets everything that belongs to one city visit: purchases,
        /// bank timer, story flags, journey data, bribes, extra luggage and Fogg's conversation
        /// history. Normal arrivals and teleports both come through here.
        /// </summary>
        void MarkArrivalIntoCity(ICityInfo city)
        {
            currentCity = city;
            state = PlayerState.City;

            // Added even when the city was visited before, so repeat visits count in
            // numberOfCitiesVisited.
            _visitedCities.Add(city);
            ResetMarketInfo();
            ResetBank();
            ResetCityStoryFlags();
            ResetJourneyInfo();

            // Carries both the city and the arrival time.
            DynamicEvent.Raise("PlayerArrivedAtCity",
                new Dictionary<string, object>
                {
                    { "city", city },
                    { "time", clock.currentTime }
                });
            audioscapeNameOverride = null;

            // Reports the arrival by city name to the analytics service without waiting for it.
            Parse.ParseAnalytics.TrackEventAsync("ArrivedInCity",
                new Dictionary<string, string>
                {
                    { "City name", city.name }
                });
        }

        bool foggGivenSalesAdvice
        {
            get { return _foggGivenSalesAdvice; }
        }

        /// <summary>
        /// Also clears the story's midjourney flag so city content does not inherit the previous
        /// journey's setting.
        /// </summary>
        void ResetCityStoryFlags()
        {
            _storyContentSeenForOvernight = false;
            storyContentSeenForExplore = false;
            _cityBankDisabled = false;
            _foggGivenSalesAdvice = false;
            EditInkFlag("midjourney", false);
        }

        void ResetMarketInfo()
        {
            _purchasesFromCurrentCity = new List<IItem>();
        }

        /// <summary>
        /// Clears the active journey and everything tied to planning the next departure;
        /// PlayerPlannedRoute is raised so route displays redraw without the old route.
        /// </summary>
        void ResetJourneyInfo()
        {
            activeJourney = null;
            _bribes = new Dictionary<string, int>();
            _extraLuggageForTransports = new Dictionary<string, int>();
            RemoveConversationHistoryForFogg();
            routeFinder = null;

            DynamicEvent.Raise("PlayerPlannedRoute");
        }
        #endregion // city

        #region coordinates

        /// <summary>
        /// A city's location, else the active journey's current point, else Vector2.zero when
        /// neither exists.
        /// </summary>
        public Vector2 coordinates
        {
            get
            {
                ICityInfo city = currentCity;
                if (city != null)
                {
                    return city.location;
                }
                else if (activeJourney != null)
                {
                    return activeJourney.coordinates;
                }
                else
                {
                    return Vector2.zero;
                }
            }
        }

        /// <summary>
        /// While travelling, the active journey's heading; after two or more arrivals, the heading
        /// at the end of the last recorded journey; otherwise the fixed fallback.
        /// </summary>
        public float headingAngle
        {
            get
            {
                if (activeJourney != null)
                {
                    return activeJourney.headingDirection;
                }
                else if (_visitedCities.Count >= 2)
                {
                    IJourneyInfo journey = routeHistory.lastHistoryItem.journey;
                    return journey.HeadingDirectionAtDistance(journey.surfaceDistance);
                }
                else
                {
                    return kPlayerTransportVisualHeading;
                }
            }
        }
        #endregion

        #region active journey

        public IActiveJourneyMutable activeJourney
        {
            get
            {
                return _activeJourney;
            }

            set
            {
                _activeJourney = value;
            }
        }

        /// <summary>
        /// Splits the current city's available journeys into those that can leave today, meaning no
        /// days to wait and a time of day at or after 06:00, and those that leave later. It runs on
        /// every clock minute, so the event is raised only when either set actually changes.
        /// </summary>
        void RefreshJourneyAvailability()
        {
            var journeysAvailableNow = new HashSet<IJourneyInfo>();
            var journeysAvailableLater = new HashSet<IJourneyInfo>();
            foreach (var journey in currentAvailableJourneys)
            {
                if (DaysUntilNextSailingOf(journey) == 0 && clock.currentTimeOfDay >= kPlayerMorningHour)
                {
                    journeysAvailableNow.Add(journey);
                }
                else
                {
                    journeysAvailableLater.Add(journey);
                }
            }

            if (!journeysAvailableNow.SetEquals(journeysAvailableToLeaveNow) ||
                !journeysAvailableLater.SetEquals(journeysAvailableToLeaveLater))
            {
                _journeysAvailableToLeaveLater = journeysAvailableLater;
                _journeysAvailableToLeaveNow = journeysAvailableNow;
                DynamicEvent.Raise("PlayerJourneyAvailabilityChanged");
            }
        }
        #endregion // journeys

        #region teleport
        /// <summary>
        /// Moves the player straight into a city for a story action: restores Fogg, makes sure the
        /// clock is running, ends any tutorial hold, raises cash to at least £4000, closes the
        /// story view and performs a normal arrival.
        /// </summary>
        public void TeleportPlayerTo(ICityInfo city)
        {
            SetWithoutFoggTo(false);
            if (!clock.IsLayerActive(ClockLayer.SlowTick))
            {
                StartClock();
            }

            clock.CancelTimeCommandForLayer(ClockLayer.TutorialTick);
            clock.CancelTimeCommandForLayer(ClockLayer.TutorialPause);
            var gameController = game.gameController;

            var newMoney = MoneyValue.ForPounds(4000);
            // Cash is only raised, never lowered; e.g. £2500 becomes £4000 while £6000 stays.
            if (money < newMoney)
            {
                money = newMoney;
            }

            gameController.ShowClockView();
            gameController.StoryViewDidComplete();

            // The arrival also clears any active journey through ResetJourneyInfo.
            MarkArrivalIntoCity(city);
        }
        #endregion // teleport

        #region Game status

        /// <summary>
        /// Matches the day 1, 12:xx moment that SetupInLondon sets, so it stops holding once the
        /// clock reaches 13:00.
        /// </summary>
        public bool isInLondonAtStartOfGame
        {
            get
            {
                return currentCity != null && currentCity.isLondon && clock.currentTime.days == 1 && clock.currentTime.hoursPart.hours == 12;
            }
        }

        public bool backInLondon
        {
            // Needs at least two recorded arrivals; the opening London stay is not recorded, so it
            // never counts.
            get { return (currentCity != null && currentCity.isLondon && !(numberOfCitiesVisited < 2)); }
        }

        /// <summary>
        /// A win is being back in London by day 80 after the date-line correction; e.g. reaching
        /// London on clock day 81 after crossing the date line gives adjusted day 80 and counts.
        /// </summary>
        public bool won
        {
            get
            {
                var adjustedDayNumber = dayNumberAdjustedForDateLine;
                var ended = adjustedDayNumber > 80;
                var win = backInLondon && !ended;
                return win;
            }
        }

        public bool completedRunthrough
        {
            get
            {
                // A run is complete either by returning to London, whatever the day, or by the
                // story's death flag.
                return backInLondon || haveDied;
            }
        }
        #endregion fail state

        #region exploring
        /// <summary>
        /// Starts explore content. Back in London the story is requested at once with no time
        /// passing; elsewhere the clock skips on PreStorySkip to a target time, and when that layer
        /// finishes StoryTimePassComplete picks the knot.
        /// </summary>
        public void ExploreInCity()
        {
            state = PlayerState.ExploreCityStory;
            Time time;

            if (backInLondon)
            {
                var city = currentCity;
                var knot = city.daytimeContentKnot;

                // Uses the all-context knot when the city has no daytime knot.
                if (string.IsNullOrEmpty(knot))
                {
                    knot = city.allContextKnot;
                }

                DynamicEvent.Raise("PlayerReadyForStory",
                    new Dictionary<string, object>
                    {
                        { "knot", knot },
                        { "context", StoryType.Explore }
                    });
                return;
            }
            else if (currentCity.isLondon)
            {
                // The opening London exploration runs until 19:00 on day 1.
                time = Time.ForDaysHoursAndMinutes(1, 19, 0);
            }
            else
            {
                // Elsewhere exploring takes four hours; e.g. starting at 10:00 targets 14:00.
                time = clock.currentTime + kTimeToPassForExploreContent;
            }

            var dayEndTime = Time.ForDaysHoursAndMinutes((int)clock.currentTime.days, 23, 0);
            time = Time.ForDays(time.days) + Time.Min(time.hoursPart, dayEndTime);
            // Keeps the target from moving the clock backwards.
            time = Time.Max(time, clock.currentTime);

            // During the tutorial hold no time passes; during the tutorial tick the target stops
            // at that tick's end.
            if (clock.IsLayerActive(ClockLayer.TutorialPause))
            {
                time = clock.currentTime;
            }
            else if (clock.IsLayerActive(ClockLayer.TutorialTick))
            {
                var tutorialEnd = clock.LayerCompletionTime(ClockLayer.TutorialTick);
                if (time > tutorialEnd) time = tutorialEnd;
            }

            // Recording the city as explored makes its outbound journeys specifically visible.
            _exploredCities.Add(currentCity);
            clock.PassTimeUntilGameTime(time, 0.5f, ClockLayer.PreStorySkip);
            // Raised right after the skip is requested, before the story is chosen.
            DynamicEvent.Raise("PlayerExploredCurrentCity");
        }

        #endregion

        #region activity
        /// <summary>
        /// Records hotel use for the run; payment and the health gain come later in
        /// StoryTimePassComplete, after the night has passed.
        /// </summary>
        public void PassNightInHotel()
        {
            usedAHotel = true;
            PassNight(true);
        }

        /// <summary>
        /// Setting _forcedToSleepRough first makes canStayInHotel false, which sends
        /// StoryTimePassComplete into the rough-sleeping branch.
        /// </summary>
        void PassNightSleepingRough()
        {
            _forcedToSleepRough = true;
            PassNight(false);
        }

        /// <summary>
        /// Enters the overnight state and runs the night on the clock; Fogg speaks only when
        /// present and while travel is not disabled.
        /// </summary>
        void PassNight(bool inHotel)
        {
            state = PlayerState.OvernightCityStory;

            if (!withoutFogg && !_allTravelDisabled)
            {
                if (inHotel)
                {
                    DynamicEvent.Raise("AddFoggSpeechBubbleToQueue",
                        new Dictionary<string, object>{
                            { "string", "We'll pass the night here." }
                        });
                }
                else
                {
                    DynamicEvent.Raise("AddFoggSpeechBubbleToQueue",
                        new Dictionary<string, object>{
                            { "string", "Looks like we'll be sleeping with the rats tonight." }
                        });
                }
            }

            PassNightOnClock();
        }
        #endregion // activity

        #region luggage adjustments

        /// <summary>
        /// Adds the journey's extra capacity to the running total for its route; e.g. two purchases
        /// with capacity 2 store 4. The total lasts until arrival clears it.
        /// </summary>
        public void AddExtraLuggageToJourney(IJourneyInfo journey)
        {
            var storedValue = _extraLuggageForTransports.GetOrDefault(journey.routeName, 0);
            _extraLuggageForTransports[journey.routeName] = storedValue + journey.info.luggage.extraLuggage.extraCapacity;
        }

        public int ExtraLuggageForJourney(IJourneyInfo journey)
        {
            // Zero when nothing has been bought for the route.
            return _extraLuggageForTransports.GetOrDefault(journey.routeName, 0);
        }

        #endregion // luggage adjustments

        #region globe view

        /// <summary>
        /// Holds or releases the clock while the globe route view asks for it, using its own layer
        /// so other pauses are unaffected.
        /// </summary>
        public void SetClockPaused(bool paused)
        {
            if (paused)
            {
                clock.PauseTime(ClockLayer.GlobeRoutePause);
            }
            else
            {
                clock.CancelTimeCommandForLayer(ClockLayer.GlobeRoutePause);
            }
        }
        #endregion

        #region clock

        /// <summary>
        /// Reacts to a clock layer reaching its target. Night and PreStorySkip lead into story
        /// selection; a Journey layer ending before arrival marks the end of a time segment;
        /// TutorialTick becomes a hold; MarketTick holds at closing time until MarketExit.
        /// </summary>
        void OnFinishedPassedTimeOnLayer(ClockLayer layer)
        {
            if (layer == ClockLayer.Night)
            {
                // Story selection runs before the night-finished event is raised.
                StoryTimePassComplete();
            	DynamicEvent.Raise("PlayerFinishedNightInCity");
            }
            else if (layer == ClockLayer.Journey)
            {
                // A Journey layer that ends at or after arrival raises nothing here;
                // UpdateTravelling handles the arrival.
                if (activeJourney != null && clock.currentTime < activeJourney.arrivalTime)
                {
                    DynamicEvent.Raise("PlayerFinishedIntermediateJourneyTimeSegment");
                }
            }
            else if (layer == ClockLayer.PreStorySkip)
            {
                StoryTimePassComplete();
            }
            else if (layer == ClockLayer.TutorialTick)
            {
                clock.CancelTimeCommandForLayer(ClockLayer.ClockTapSkip);
                clock.CancelTimeCommandForLayer(ClockLayer.Skip);
                // This hold lasts until BeginJourney or TeleportPlayerTo cancels TutorialPause.
                clock.PauseTime(ClockLayer.TutorialPause);
            }
            else if (layer == ClockLayer.ClockTapSkip)
            {
                DynamicEvent.Raise("PlayerSkippedClock");
            }
            else if (layer == ClockLayer.MarketTick)
            {
                // The clock halts at market closing time while the market stays open on screen.
                clock.PauseTime(ClockLayer.MarketPause);
            }
        }

        void OnClockMinuteChanged(Time time)
        {
            // Minute ticks keep the leave-now and leave-later sets current as departure times
            // pass.
            RefreshJourneyAvailability();
        }

        /// <summary>
        /// Hourly checks for night handling. Between 02:00 and 06:00 with no night running, a
        /// player idle in a city is sent to sleep rough, and a traveller whose last journey content
        /// is from an earlier day gets a night skip. At 01:00 in a city Fogg warns while a hotel is
        /// still affordable.
        /// </summary>
        void OnClockHourChanged(Time time)
        {
            var currentTimeOfDay = clock.currentTimeOfDay;

            // e.g. 03:00 with no Night layer gives true; 06:00 or later, or 01:00, gives false.
            bool forceRoughSleeping = currentTimeOfDay >= kTimeToForceRoughSleeping && currentTimeOfDay < kPlayerMorningHour && !clock.IsLayerActive(ClockLayer.Night);

            // Skipped while whole days are being skipped and once back in London.
            if (state == PlayerState.City && clock.currentDominantLayer != ClockLayer.SkipEntireDays && !backInLondon)
            {
                // kTimeToForceRoughSleeping.hours - 1 is 1, so the warning comes at 01:00.
                if (currentTimeOfDay.hours == kTimeToForceRoughSleeping.hours - 1 && canStayInHotel)
                {
                    DynamicEvent.Raise("AddFoggSpeechBubbleToQueue",
                        new Dictionary<string, object>{
                            { "string", "It'll be a rotten night if you don't find a hotel soon, Passepartout." }
                        });
                }

                if (forceRoughSleeping)
                {
                    PassNightSleepingRough();
                }
            }
            else if (activeJourney != null & forceRoughSleeping && activeJourney.dayOfContentLastSeen < dayNumber)
            {
                PassNightOnClock();
            }

            if (currentTimeOfDay.hours == 0 && currentCity != null)
            {
                // At midnight while in a city, the route history's end time moves to now.
                _routeHistory.endTime = clock.currentTime;
            }
        }

        /// <summary>
        /// Chooses the story knot and context once a pre-story or night skip ends, applies the
        /// chosen activity's side effects, and raises PlayerReadyForStory. States with no timed
        /// content return without raising anything.
        /// </summary>
        void StoryTimePassComplete()
        {
            string knot = null;
            StoryType context = StoryType.Explore;
            switch (_state)
            {
                case PlayerState.BankStory:
                    {
                        // Funds that are ready come before begging, and begging before the city's
                        // ordinary bank content.
                        if (bankFundsReady)
                        {
                            // Collecting resets the timer and sets the used-bank flag before the
                            // story runs.
                            BankFundsCollected();
                            knot = "bank_earned_out";
                        }
                        else if (canBeg)
                        {
                            knot = "begging";
                            DynamicEvent.Raise("PlayerWentBegging",
                                new Dictionary<string, object>
                                {
                                    { "city", currentCity }
                                });
                        }
                        else
                        {
                            knot = currentCity.bankKnot;
                        }

                        context = StoryType.Bank;
                        break;
                    }
                case PlayerState.ExploreCityStory:
                    {
                        var city = currentCity;
                        knot = city?.daytimeContentKnot;
                        var allContextKnot = city?.allContextKnot;
                        // The all-context knot is shared with overnight content, so exploring uses
                        // it only if the night has not already shown it.
                        if (string.IsNullOrEmpty(knot) && !string.IsNullOrEmpty(allContextKnot) && !_storyContentSeenForOvernight)
                        {
                            knot = city.allContextKnot;
                        }
                        if (string.IsNullOrEmpty(knot))
                        {
                            // Used when the city has neither a daytime nor a usable all-context
                            // knot.
                            knot = "generic_explore_content";
                        }
                        context = StoryType.Explore;
                        break;
                    }
                case PlayerState.OvernightCityStory:
                    {
                        var city = currentCity;
                        knot = city.overnightContentKnot;

                        var haveNotSeenOvernightContent = !_storyContentSeenForOvernight;
                        // The hotel's health gain and cost are applied here, after the night, not
                        // when the night began.
                        if (canStayInHotel)
                        {
                            AlterHealthBy(kHealthBoostOfHotel);
                            SpendMoney(gameData.journeyData.CostOfHotelInCity(city));
                            if (haveNotSeenOvernightContent)
                            {
                                if (
                                    string.IsNullOrEmpty(knot) &&
                                    !string.IsNullOrEmpty(city.allContextKnot) &&
                                    !storyContentSeenForExplore
                                )
                                {
                                    knot = city.allContextKnot;
                                }
                                context = StoryType.Overnight;
                            }

                            // Already-seen overnight content, or nothing to show, falls back to
                            // the generic hotel knot; so a second hotel night in one city gets
                            // genericOvernightKnot.
                            if (string.IsNullOrEmpty(knot) || !haveNotSeenOvernightContent)
                            {
                                knot = city.genericOvernightKnot;
                                context = StoryType.OvernightGenericHotel;
                            }
                        }
                        else
                        {
                            // A rough night costs 400 exact health, about 10 displayed points.
                            AlterHealthBy(-kHealthCostOfRoughNight);
                            _forcedToSleepRough = true;
                            // The city's own overnight knot is used for a rough night only when
                            // the city has no hotel; otherwise the sleeping-rough knot plays.
                            if (string.IsNullOrEmpty(knot) || city.hasHotel)
                            {
                                knot = city.sleepingRoughKnot;
                            }
                            context = StoryType.SleepingRough;

                            DynamicEvent.Raise("PlayerSleptRough",
                                new Dictionary<string, object>
                                {
                                    { "city", city }
                                });
                        }
                        break;
                    }
                case PlayerState.City:
                case PlayerState.Travelling:
                case PlayerState.Conversation:
                case PlayerState.JourneyStory:
                    // These states have no timed content to start.
                    return;

                // Any other state, such as the newspaper state, reaches the event below with knot
                // still null and the Explore context.
                default:
                    break;
            }

            DynamicEvent.Raise("PlayerReadyForStory",
                new Dictionary<string, object>
                {
                    { "knot", knot },
                    { "context", context }
                });
        }
        #endregion // clock

        #region skip hour

        public bool readyForStory
        {
            get
            {
                // A story may start once the player is in a story state and neither the night nor
                // the pre-story skip is still running.
                return inAStoryState && !clock.IsLayerActive(ClockLayer.Night) && !clock.IsLayerActive(ClockLayer.PreStorySkip);
            }
        }

        public bool canSkipHour
        {
            get
            {
                // The dominant layer is compared by ClockLayer's enum order; tapping is refused
                // during the tutorial tick, a night or while the clock is paused.
                return clock.currentDominantLayer >= ClockLayer.Skip &&
                    !clock.IsLayerActive(ClockLayer.TutorialTick) &&
                    !clock.IsLayerActive(ClockLayer.Night) &&
                    !clock.isPaused;
            }
        }

        /// <summary>
        /// Each tap adds an hour to whatever target a running clock-tap skip already has, so taps
        /// accumulate; e.g. at 09:00 two quick taps aim for 11:00. Returns false without touching
        /// the clock when skipping is not allowed.
        /// </summary>
        public bool TrySkipHour()
        {
            if (!canSkipHour) return false;

            int hoursToSkip = 1;
            var skipAmount = Time.ForHours(hoursToSkip);
            Time newTime;
            if (clock.IsLayerActive(ClockLayer.ClockTapSkip))
            {
                newTime = clock.LayerCompletionTime(ClockLayer.ClockTapSkip);
                newTime += skipAmount;
            }
            else
            {
                newTime = clock.currentTime + skipAmount;
            }
            // The tap event is raised before the skip is requested.
            DynamicEvent.Raise("TappedClockAndSkipped");
            clock.PassTimeUntilGameTime(newTime, GameData.Constants.Time.kTimeSkipClockTapSecondsPerGameHour, ClockLayer.ClockTapSkip);
            return true;
        }
        #endregion

        #region night
        /// <summary>
        /// Runs the night on the Night layer up to sunrise: the same day if it is before 06:00,
        /// otherwise the next day. On a journey the night stops early at the next story chunk. The
        /// real-time length of a night shrinks as the run goes on.
        /// </summary>
        void PassNightOnClock()
        {
            int day;
            if (clock.currentTimeOfDay < kPlayerMorningHour)
            {
                day = (int)clock.currentTime.days;
            }
            else
            {
                day = (int)clock.currentTime.days + 1;
            }

            // The day's journey health change is applied before the clock jumps.
            UpdateHealthOnJourney();

            Time newTime = Time.ForDays(day) + GameData.Constants.kSunriseTime;
            var activeJourney = this.activeJourney;
            if (activeJourney != null)
            {
                newTime = Time.Min(newTime, activeJourney.timeOfNextStoryChunk);
                // Re-enables the travel menu for the morning.
                activeJourney.DisableTravelMenu(false);
            }

            // Goes from the maximum real duration toward the minimum by day/80; day 40 sits
            // halfway and day 80 onward uses the minimum.
            Time overallDuration = Time.Lerp(
                GameData.Constants.Time.kMaximumRealTimeWhenPassingOneNight,
                GameData.Constants.Time.kMinimumRealTimeWhenPassingOneNight,
                Mathf.Min(((float)dayNumber) / 80f, 1f)
            );
            clock.PassTimeUntilGameTime(newTime, GameData.Constants.Time.kTimeNightSecondsPerGameHour, overallDuration, overallDuration, ClockLayer.Night);

            // If the Journey layer already runs and the night would be faster than 4 and more than
            // twice the journey speed, the night is dropped and journey pacing continues; e.g.
            // night 8 against journey 3 cancels, night 5 against journey 3 does not.
            if (clock.IsLayerActive(ClockLayer.Journey))
            {
                var journeySpeed = clock.SpeedOnLayer(ClockLayer.Journey);
                var nightSpeed = clock.SpeedOnLayer(ClockLayer.Night);

                if (nightSpeed > 4 && nightSpeed > journeySpeed * 2)
                {
                    clock.CancelTimeCommandForLayer(ClockLayer.Night);
                }
            }
        }

        public bool nightActive
        {
            get
            {
                // True while the Night layer still has time to pass.
                return clock.IsLayerActive(ClockLayer.Night);
            }
        }

        public int dayNumber
        {
            get
            {
                // Raw clock day, which starts at 1 in SetupInLondon; see
                // dayNumberAdjustedForDateLine for the corrected day.
                return (int)clock.currentTime.days;
            }
        }

        /// <summary>
        /// Skips at super-fast speed to 06:30 on the day numberOfDays ahead; e.g. on day 10 losing
        /// 2 days targets day 12 06:30. OnClockHourChanged does not force rough sleeping in a city
        /// while this layer dominates.
        /// </summary>
        public void LoseDaysInCity(int numberOfDays)
        {
            Time currentTime = clock.currentTime;
            Time passTime = Time.ForDaysHoursAndMinutes((int)currentTime.days + numberOfDays, 6, 30);
            clock.PassTimeUntilGameTime(passTime, GameData.Constants.Time.kTimeSuperFastSkipSecondsPerGameHour, ClockLayer.SkipEntireDays);
        }
        #endregion // night

        #region days

        public bool dateLineCrossed
        {
            get
            {
                // True once a recorded journey has crossed the date line, or while on a crossing
                // journey whose map x coordinate is below 0.5.
                return _routeHistory.crossesDateLine || (activeJourney != null &&
                    activeJourney.journey.crossesDateLine &&
                    activeJourney.coordinates.x < 0.5f);
            }
        }

        public bool dateLineCrossedAndReported
        {
            get
            {
                // Read from a story flag, so the story decides when the crossing counts as
                // reported.
                return ValueOfInkFlag("date_line_reported");
            }
        }

        /// <summary>
        /// One day less once the date line is crossed; e.g. clock day 60 reads 60 before crossing
        /// and 59 after.
        /// </summary>
        public int dayNumberAdjustedForDateLine
        {
            get
            {
                int day = (int)clock.currentTime.days;
                if (dateLineCrossed)
                {
                    day--;
                }
                return day;
            }
        }
        #endregion // days

        #region travel disabled

        public bool allTravelDisabled
        {
            get
            {
                return _allTravelDisabled;
            }

            private set
            {
                _allTravelDisabled = value;
            }
        }

        public GameData.Constants.Weekday dayOfWeek
        {
            get
            {
                // Uses the adjusted day, so the weekday follows the date-line correction.
                return gameData.DayOfWeekFromDayNumber(dayNumberAdjustedForDateLine);
            }
        }

        public string dayOfWeekName
        {
            get
            {
                return dayOfWeek.ToString();
            }
        }
        #endregion // days

        #region market

        public bool currentCityHasMarket
        {
            get
            {
                var city = currentCity;
                if (city == null)
                {
                    // No city while travelling, so no market.
                    return false;
                }
                return city.hasMarket;
            }
        }

        public IMarket marketForCurrentCity
        {
            get
            {
                var city = currentCity;
                if (city == null)
                {
                    return null;
                }
                return gameData.markets.MarketForCity(city);
            }
        }

        public bool marketIsAvailableInCurrentCity
        {
            get
            {
                // London's market is unavailable once the run is back there.
                return currentCity != null && currentCity.hasMarket && !backInLondon;
            }
        }

        /// <summary>
        /// Needs cash strictly above the price; if no owned suitcase has room for the item, it also
        /// needs the market to sell suitcases and cash covering price plus one suitcase. E.g. with
        /// £100 an item at £100 is refused, while one at £99 that fits is allowed.
        /// </summary>
        public bool CanBuyItemAtPrice(IItem item, MoneyValue price)
        {
            MoneyValue cashBalance = money;

            bool canAffordPrice = cashBalance > price;
            bool canAffordSuitcaseExpense = cashBalance >= gameData.markets.PriceOfSuitcaseInMarket(currentCity) + price;

            bool extraSuitcaseEncumbrance = RequireExtraSuitcaseWhenBuyingItem(item);
            bool marketSellsSuitcases = gameData.markets.SuitcasesForSaleInMarket(currentCity);

            return canAffordPrice && (!extraSuitcaseEncumbrance || (canAffordSuitcaseExpense && marketSellsSuitcases));
        }

        /// <summary>
        /// Buys an item into the given suitcase at the given position; a suitcase not yet owned is
        /// bought along with it. On success the base quantity goes into the story inventory and the
        /// suitcase and the cost is recorded for later profit checks; each failure queues a Fogg
        /// line and returns false without spending.
        /// </summary>
        public bool BuyItemFromMarket(IItem item, MoneyValue price, Suitcase suitcase, SuitcasePosition suitcasePosition)
        {
            bool isNewSuitcase = !suitcases.Contains(suitcase);
            if (isNewSuitcase)
            {
                if (!gameData.markets.SuitcasesForSaleInMarket(currentCity))
                {
                    DynamicEvent.Raise("AddFoggSpeechBubbleToQueue",
                        new Dictionary<string, object>{
                            { "string", "We have no more room in our cases." }
                        });
                    Debug.Log("We have no more room in our cases. Num suitcases: " + (suitcases.Count));
                    return false;
                }

                // Checked before any money moves, so a purchase needing an unaffordable suitcase
                // is refused whole.
                if (money < price + gameData.markets.PriceOfSuitcaseInMarket(currentCity))
                {
                    Debug.Log("We cannot afford the extra suitcase");
                    DynamicEvent.Raise("AddFoggSpeechBubbleToQueue",
                        new Dictionary<string, object>{
                            { "string", "We cannot afford the extra suitcase we'd need to carry the " + item.displayName }
                        });
                    return false;
                }
            }

            if (money >= price)
            {
                SpendMoney(price);
                if (isNewSuitcase)
                {
                    DynamicEvent.Raise("AddFoggSpeechBubbleToQueue",
                        new Dictionary<string, object>{
                            { "string", "We'll need another case as well." }
                        });
                    SpendMoney(gameData.markets.PriceOfSuitcaseInMarket(currentCity));
                }

                // ObtainItem also adds the suitcase to the list when it is new.
                ObtainItem(item, item.stats.baseQuantity, suitcase, suitcasePosition);
                if (item.type == ItemType.Precious)
                {
                    DynamicEvent.Raise("PlayerBoughtPreciousItem",
                        new Dictionary<string, object>{
                            { "item", item },
                            { "price", price }
                        });
                }
                _purchasesFromCurrentCity.Add(item);
                MoneyValue purchasePrice;
                // A free item records its base price instead, so later profit checks compare
                // against a real cost.
                if (price == MoneyValue.zero)
                {
                    purchasePrice = item.stats.basePrice;
                }
                else
                {
                    purchasePrice = price;
                }

                // A repeat purchase stores the average of this price and the stored one; e.g. £40
                // stored and £60 paid stores £50.
                if (pricesAtWhichItemsWerePurchased.ContainsKey(item))
                {
                    purchasePrice = (price + pricesAtWhichItemsWerePurchased[item]) / 2;
                }
                _pricesAtWhichItemsWerePurchased[item] = purchasePrice;
                return true;
            }
            else
            {
                DynamicEvent.Raise("AddFoggSpeechBubbleToQueue",
                    new Dictionary<string, object>{
                        { "string", string.Format("The {0} is too expensive.", item.displayName) }
                    });
                Debug.Log("The item is too expensive");


                return false;
            }
        }

        public bool HaveBoughtItemInCurrentCity(IItem item)
        {
            // Only purchases from the current visit count, since arrival resets the list.
            return _purchasesFromCurrentCity.Contains(item);
        }

        public void ReturnItemToMarket(IItem item)
        {
            // Forgets the current-city purchase only; money and inventory are untouched here.
            _purchasesFromCurrentCity.Remove(item);
        }

        /// <summary>
        /// Outside London, runs the market tick until today's closing time; when it ends,
        /// OnFinishedPassedTimeOnLayer holds the clock on MarketPause until MarketExit.
        /// </summary>
        public void MarketEnter()
        {
            if (currentCity.name != "London") // London is the terminus, the player isn't going to a market!
            {
                clock.PassTimeUntilGameTime(Time.ForDays(clock.currentTime.days) + GameData.Constants.kMarketClosingTime, GameData.Constants.Time.kTimeMarketTickSecondsPerGameHour, ClockLayer.MarketTick);
            }

            DynamicEvent.Raise("PlayerEnteredMarket");
        }

        /// <summary>
        /// Cancels the market tick and pause; the first exit in a run also raises
        /// VisitedFirstMarket.
        /// </summary>
        public void MarketExit()
        {
            if (!_firstMarketVisit)
            {
                _firstMarketVisit = true;
                DynamicEvent.Raise("VisitedFirstMarket");
            }

            if (currentCity != null && currentCity.name != "London") // London is the terminus, the player isn't going to a market!
            {
                clock.CancelTimeCommandForLayer(ClockLayer.MarketTick);
            }

            // The pause is cancelled even in London, where no tick was started.
            clock.CancelTimeCommandForLayer(ClockLayer.MarketPause);
            DynamicEvent.Raise("PlayerLeftMarket");
        }

        public bool marketIsShut
        {
            get
            {
                var time = clock.currentTimeOfDay;
                // Open from the opening time up to, but not including, the closing time.
                return time >= GameData.Constants.kMarketClosingTime || time < GameData.Constants.kMarketOpeningTime;
            }
        }

        /// <summary>
        /// Returns carried items whose sale value for the whole carried quantity in the city passes
        /// the market's profitability test against the recorded purchase price, with leniency set
        /// by generousCriteria; items with no recorded price are tested against the dictionary's
        /// default value.
        /// </summary>
        public ICollection<IItem> ItemsWorthSellingIn(ICityInfo city, GenerousCriteria generousCriteria)
        {
            var items = new List<IItem>();
            foreach (IItem item in gameData.resources.itemData.items.Values)
            {
                int quantity = CarriedQuantityOfItem(item);
                if (quantity > 0)
                {
                    var marketPrice = gameData.markets.SalePriceOfItemInCity(item, city) * quantity;
                    var purchasePrice = PriceAtWhichItemWasPurchased(item);
                    if (gameData.markets.IsConsideredProfitableBuyingAndSellingItemAtPrice(item, purchasePrice, marketPrice, generousCriteria))
                    {
                        items.Add(item);
                    }
                }
            }
            return items.AsReadOnly();
        }
        #endregion // market

        #region journey availability

        /// <summary>
        /// Disabling travel also marks the current city explored.
        /// </summary>
        public void SetTravelDisabledStatus(bool disabled)
        {
            allTravelDisabled = disabled;
            if (disabled)
            {
                _exploredCities.Add(currentCity);
            }
        }

        /// <returns>When you would depart if you left now.</returns>
        public Time DepartureTimeIfLeavingNowForJourney(IJourneyInfo journey, bool ignoreFlexibleTimings = false)
        {
            // Next scheduled departure: midnight of the day the wait ends, plus the journey's
            // departure time of day. A flexibly timed journey leaves no later than the start of
            // the next hour; e.g. at day 3 14:20 with a scheduled 18:00 departure it leaves at
            // 15:00.
            Time nextDepartureTime = Time.ForDays(clock.currentTime.days + DaysUntilNextSailingOf(journey)) + journey.info.departureTime;

            if (journey.info.isFlexiblyTimed && !ignoreFlexibleTimings)
            {
                // Cannot be after an hour from now
                return  Time.Min(clock.currentTime.wholeHours + Time.ForHours(1), nextDepartureTime);
            }
            else
            {
                return nextDepartureTime;
            }
        }

        /// <returns>How long till you would depart if you left now.</returns>
        public Time TimeUntilNextDepartureOf(IJourneyInfo journey, bool ignoreFlexibleTimings = false)
        {
            // Negative only if the departure computed above lies before the current time.
            Time departureTime = DepartureTimeIfLeavingNowForJourney(journey, ignoreFlexibleTimings);
            return departureTime - clock.currentTime;
        }

        /// <returns>When the journey would arrive if you left now.</returns>
        Time ArrivalTimeIfLeavingNowForJourney(IJourneyInfo journey)
        {
            // A flexible journey arrives after its duration, or after 8 hours when none is set;
            // e.g. leaving at 15:00 with no duration arrives at 23:00.
            if (journey.info.isFlexiblyTimed)
            {
                var duration = journey.info.duration;
                if (duration <= Time.zero)
                {
                    duration = Time.ForHours(8); // Fallback
                }

                return DepartureTimeIfLeavingNowForJourney(journey) + duration;
            }
            else
            {
                // numberOfDays counts the departure day. For example, a 3-day journey departing on
                // day 5 arrives on day 7 at its arrival time.
                return Time.ForDays(DepartureTimeIfLeavingNowForJourney(journey).days + (journey.info.numberOfDays - 1)) + journey.info.arrivalTime;
            }
        }

        /// <summary>
        /// Days to wait for the journey, less any bribed days for its set, floored at 0 if it can
        /// still leave today and at 1 otherwise; e.g. 3 days with a 2-day bribe gives 1, and with a
        /// 5-day bribe gives 0 or 1 depending on today's departure.
        /// </summary>
        public int DaysUntilNextSailingOf(IJourneyInfo journey)
        {
            int bribe = CurrentBribeForJourney(journey);

            Time now = clock.currentTime;
            return Math.Max(gameData.journeyData.DaysUntilNextSailingOfJourneyAfter(journey, now.wholeHours) - bribe, gameData.journeyData.CanJourneyStillDepartAfterTime(journey, now.hoursPart) ? 0 : 1);
        }

        public string DescriptionOfDaysUntilNextSailingOf(IJourneyInfo journey)
        {
            // The wait, departure hour and flexibility are turned into text and upper-cased for
            // display.
            return TextGen.Calendar.DescribeTimeToDeparture(
                DaysUntilNextSailingOf(journey),
                (int)journey.info.departureTime.hours,
                journey.info.isFlexiblyTimed,
                false).ToUpper();
        }

        #endregion journey availability

        #region suitcases and clues

        public IList<Suitcase> suitcases
        {
            get
            {
                // Created on first read so callers never see null; the private setter copies the
                // given sequence into a new list.
                if (_suitcases == null)
                {
                    _suitcases = new List<Suitcase>();
                }
                return _suitcases;
            }
            private set
            {
                _suitcases = new List<Suitcase>(value);
            }
        }

        public IDictionary<ICityInfo, IList<Clue>> cluesByCity
        {
            get
            {
                // A new dictionary with read-only list views is built on each read, so callers
                // cannot change stored clues; CreateRouteFinderTo hands this to the route finder.
                var clues = new Dictionary<ICityInfo, IList<Clue>>();
                foreach (var pair in _cluesByCity)
                {
                    clues[pair.Key] = pair.Value.AsReadOnly();
                }
                return clues.AsReadOnly();
            }
        }

        public IList<Clue> freshClues { get { return _freshClues.AsReadOnly(); } }

        /// <summary>
        /// Marks the clue new, adds it to the fresh list and to its city's list, creating that list
        /// on first use, then announces it.
        /// </summary>
        public void AddClue(Clue clue)
        {
            clue.isNew = true;
            _freshClues.Add(clue);

            var city = clue.city;
            var storedCluesForCity = _cluesByCity.GetOrDefault(city);
            if (storedCluesForCity == null)
            {
                storedCluesForCity = new List<Clue>();
                _cluesByCity[city] = storedCluesForCity;
            }
            storedCluesForCity.Add(clue);
            DynamicEvent.Raise("PlayerReceivedClue",
                new Dictionary<string, object>{
                    { "clue", clue }
                });
        }

        public void RemoveClueFromFreshList(Clue clue)
        {
            // Only leaves the fresh list; the clue stays in its city's list.
            _freshClues.Remove(clue);
        }

        /// <summary>
        /// Returns a sorted shallow copy so the stored order is untouched, or null when the city
        /// has no clues; callers must check for null.
        /// </summary>
        public IList<Clue> CluesForCity(ICityInfo city)
        {
            var cluesForCity = _cluesByCity.GetOrDefault(city);
            if (!cluesForCity.IsNullOrEmpty())
            {
                var result = cluesForCity.CopyShallow();

                result.Sort((Clue clue1, Clue clue2) =>
                {
                    // Equal types are equal, no matter how you slice it
                    if (clue1.clueType == clue2.clueType)
                    {
                        return 0;
                    }

                    // General clues
                    if (clue1.clueType == Clue.ClueType.Story)
                    {
                        return -1;
                    }
                    else if (clue2.clueType == Clue.ClueType.Story)
                    {
                        return -1;
                    }
                    else
                    {
                        return clue1.clueType.CompareTo(clue2.clueType);
                    }
                });

                return result;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Unlike CluesForCity, this never returns null.
        /// </summary>
        public bool HaveClueAboutCity(ICityInfo city)
        {
            var clues = _cluesByCity.GetOrDefault(city);
            return clues != null && clues.Count > 0;
        }

        public bool HaveClueAboutJourney(IJourneyInfo journey)
        {
            return ClueAboutJourney(journey) != null;
        }

        /// <summary>
        /// Looks first at departure-city clues that apply to the journey, then at arrival-city
        /// clues naming it as their incoming journey; null when neither matches.
        /// </summary>
        public Clue ClueAboutJourney(IJourneyInfo journey)
        {
            var cluesForDepartureCity = CluesForCity(journey.startCity);
            if (cluesForDepartureCity != null)
            {
                foreach (Clue clue in cluesForDepartureCity)
                {
                    if (clue.AppliesToJourney(journey)) return clue;
                }
            }

            var cluesForArrivalCity = CluesForCity(journey.destinationCity);
            if (cluesForArrivalCity != null)
            {
                foreach (Clue clue in cluesForArrivalCity)
                {
                    if (clue.incomingJourney == journey) return clue;
                }
            }
            return null;
        }
        #endregion // suitcases and clues

        #region journey clueing

        /// <summary>
        /// Decides whether a journey may receive a new clue; each test below rejects it outright,
        /// and only a journey passing all four qualifies.
        /// </summary>
        public bool JourneySuitableForCluingGivenState(IJourneyInfo journey, bool excludeTimetabled)
        {
            if (journey.notClued) // never give a clue to an unclueable journey
            {
                return false;
            }
            if (excludeTimetabled && JourneyIsInTimetable(journey)) // ditto for those listed in timetables if not in a timetable-only context
            {
                return false;
            }
            if (JourneyHasBeenUsedUp(journey)) // Due to plot contigencies or to the player's itinerary
            {
                return false;
            }
            if (nextScheduledCity == journey.destinationCity) // Don't clue a ticket for a same-day ongoing journey
            {
                return false;
            }

            return true;
        }
        #endregion

        #region fogg and story commentary

        /// <summary>
        /// Changes the story's Fogg flag and tells listeners; the incident event is raised only
        /// from day 3 onward.
        /// </summary>
        public void ChangeLostFoggStatusTo(bool loseFogg)
        {
            SetWithoutFoggTo(loseFogg);
            DynamicEvent.Raise("StoryRequestedFoggPresenceChanged");

            if (dayNumber > 2)
            {
                DynamicEvent.Raise("IncidentWorthyFoggPresenceChanged",
                    new Dictionary<string, object>{
                        { "withoutFogg", loseFogg }
                    });
            }
        }

        /// <summary>
        /// Queues Fogg remarks for the given context: market remarks after shopping or on arrival,
        /// and one general line chosen by context, time and bank state, with the story's
        /// fogg_ticker text as fallback. Nothing is said without Fogg or once back in London.
        /// </summary>
        public void PollFoggWithContext(FogginatorContext context)
        {
            if (!withoutFogg && !backInLondon)
            {
                string fogString = null;
                // After shopping, each item bought here goes to NoteGainOfItem, which remarks on
                // any item only once.
                if (currentCity != null && context == FogginatorContext.FromMarket)
                {
                    // Fogg comments on gains from market
                    foreach (var item in _purchasesFromCurrentCity)
                    {
                        NoteGainOfItem(item);
                    }
                }
                else if (currentCity != null && context == FogginatorContext.ArrivingInCity)
                {
                    // Setting _foggGivenSalesAdvice records that advice was offered in this city
                    // even when the advice text turns out empty.
                    if (currentCity.hasMarket)
                    {
                        // Fogg comments on valuable items in market
                        _foggGivenSalesAdvice = true;
                        string valuableItemDescription = TextGen.FoggSalesAdviceForItems(ItemsWorthSellingIn(currentCity, GenerousCriteria.Generous));
                        if (!string.IsNullOrEmpty(valuableItemDescription))
                        {
                            DynamicEvent.Raise("AddFoggSpeechBubbleToQueue",
                                new Dictionary<string, object>{
                                    { "string", valuableItemDescription }
                                });
                        }

                        // Fogg comments on sets nearing completion...
                        string setFindRecommendation = FoggRecommendsPurchaseOfSetItem();
                        if (!string.IsNullOrEmpty(setFindRecommendation))
                        {
                            DynamicEvent.Raise("AddFoggSpeechBubbleToQueue",
                                new Dictionary<string, object>{
                                    { "string", setFindRecommendation }
                                });
                        }
                    }

                    // With no onward journeys, from 02:00 until the hotel opening time Fogg
                    // suggests exploring; at other times he suggests sleeping first.
                    if (AvailableJourneysFromCity(currentCity).Count == 0)
                    {
                        var now = clock.currentTimeOfDay;
                        if (now < GameData.Constants.kHotelOpeningTime && now >= kTimeToForceRoughSleeping)
                        {
                            fogString = string.Format("We will have to <t>explore</t> {0} to find an onward journey.", currentCity.displayName);
                        }
                        else
                        {
                            fogString = "We will have to sleep here and <t>explore</t> in the morning.";
                        }
                    }
                    else
                    {
                        // timeUntilNextDeparture is one day when nothing leaves today, which the
                        // one-day test below reads as no departures today.
                        var timeUntilDeparture = timeUntilNextDeparture;
                        if (timeUntilDeparture >= Time.ForHours(5) &&
                            clock.currentTimeOfDay < GameData.Constants.kHotelOpeningTime &&
                            !storyContentSeenForExplore &&
                            availableDestinationCities.Count > 0)
                        {
                            // e.g. a 7-hour wait gives the hours line, while a full day gives the
                            // no-departures line.
                            if (timeUntilDeparture >= Time.ForDays(1))
                            {
                                fogString = "There seem to be no departures today. We should <t>explore</t> a little.";
                            }
                            else
                            {
                                fogString =
                                    string.Format("We have {0} hours until the next departure: enough time to <t>explore</t> a little.", timeUntilDeparture.hours);
                            }
                        }
                    }
                }
                else if (bankFundsReady)
                {
                    // Reached for contexts other than the two city ones, such as journeys and
                    // after stories, when bank funds are waiting.
                    if (bankIsAboutToOpen)
                    {
                        fogString = "Our funds will be ready to collect when the bank opens. Tapping the clock will skip time fowards.";
                    }
                    else if (!bankIsShut)
                    {
                        fogString = "We must visit the bank to collect our funds, and then we must depart!";
                    }
                    else
                    {
                        fogString = "Our funds will be ready once the bank opens.";
                    }
                }

                // The story's ticker text is used only when no context line was chosen.
                if (string.IsNullOrEmpty(fogString))
                {
                    fogString = game.TextFromInkAt("fogg_ticker");
                }

                if (fogString != null)
                {
                    DynamicEvent.Raise("AddFoggSpeechBubbleToQueue",
                        new Dictionary<string, object>{
                            { "string", fogString }
                        });
                }
            }
        }

        /// <summary>
        /// Gives two independent remarks. A story item with a positive base price gets a one-time
        /// selling tip if its premium market pays over £100. A suit gets a one-time set remark when
        /// exactly one is carried and its set's available power reaches 1.
        /// </summary>
        public void NoteGainOfItem(IItem item)
        {
            if (item.type == ItemType.Story && item.stats.basePrice > MoneyValue.zero && !_foggNotedGainOfItem.Contains(item))
            {
                _foggNotedGainOfItem.Add(item);

                string pluralItOrThem = item.isPlural ? "them" : "it";
                ICityInfo market = gameData.markets.PremiumMarketForItemFromCity(item, null);
                if (market != null && gameData.markets.SalePriceOfItemInCity(item, market) > MoneyValue.ForPounds(100))
                {
                    // One of two connecting phrases is picked at random, then "it" or "them" by
                    // plurality.
                    string marketText = string.Format("The {0} should fetch a good price in {1}{2} {3}.", item.displayName, market.displayName, ifWeDontFindAUseForTextOptions.GetRandomItem(), pluralItOrThem);
                    DynamicEvent.Raise("AddFoggSpeechBubbleToQueue",
                        new Dictionary<string, object>{
                            { "string", marketText }
                        });
                }
            }

            IItemSet itemSet = item.set;
            if (item.type == ItemType.Suit && CarriedQuantityOfItem(item) == 1 && !_foggNotedGainOfItemSet.Contains(itemSet) && gameData.items.AvailablePowerOfItemSet(itemSet) >= 1f)
            {
                _foggNotedGainOfItemSet.Add(itemSet);
                string completeSetText = TextGen.DescribeCompletedWardrobeSet(itemSet);
                DynamicEvent.Raise("AddFoggSpeechBubbleToQueue",
                    new Dictionary<string, object>{
                            { "string", completeSetText }
                        });
            }
        }

        /// <summary>
        /// Finds the first suit on sale that is not carried and would leave its set one item short
        /// of complete; e.g. holding 3 of a 4-piece set makes the missing piece qualify. Needs a
        /// market in the current city.
        /// </summary>
        string FoggRecommendsPurchaseOfSetItem()
        {
            string foggText = null;
            foreach (GameData.MarketItem marketItem in marketForCurrentCity.items)
            {
                var item = marketItem.item;
                if (item.type == ItemType.Suit && CarriedQuantityOfItem(item) == 0)
                {
                    var itemSet = item.set;
                    if (itemSet != null)
                    {
                        if (HeldItemsInItemSet(itemSet).Count + 1 == itemSet.items.Count)
                        {
                            foggText = TextGen.FoggAdvisesCompletingOfSetByBuying(item);
                            break;
                        }
                    }
                }
            }

            return foggText;
        }

        #endregion // fogg and story commentary

        #region tensions in ink 2.0

        public bool canAttendToFogg
        {
            get
            {
                // e.g. health 60 on day 8 (8 mod 5 is 3) gives false and on day 9 gives true; at
                // 25 or below the day does not matter.
                return !withoutFogg && health < 100 && (health <= 25 || dayNumber % 5 != 3);
            }
        }

        /// <summary>
        /// Uses the story's attend_to_fogg text or a default thanks, then disables the travel menu
        /// and reschedules the journey clock; needs an active journey.
        /// </summary>
        public void AttendToFogg()
        {
            string fogString = game.TextFromInkAt("attend_to_fogg");
            if (string.IsNullOrEmpty(fogString))
            {
                fogString = "Thank you, Passepartout.";
            }

            DynamicEvent.Raise("AddFoggSpeechBubbleToQueue",
                new Dictionary<string, object>{
                    { "string", fogString }
                });
            activeJourney.DisableTravelMenu(true);
            RefreshJourneyClock();
        }
        #endregion convenience

        #region tutorial

        /// <summary>
        /// Shows the clock-skip hint once per run, after 06:00 and either before the market opens
        /// or when a bank visit is worth waiting for.
        /// </summary>
        public void TutorialiseTimeSkip()
        {
            if (!_tutorialisedTimeSkip && clock.currentTimeOfDay >= kPlayerMorningHour &&
                (clock.currentTimeOfDay < GameData.Constants.kMarketOpeningTime || bankYouMightWantToVisit))
            {
                _tutorialisedTimeSkip = true;

                DynamicEvent.Raise("AddFoggSpeechBubbleToQueue",
                    new Dictionary<string, object>{
                            { "string", "Click the clock to skip an hour if you're waiting for the market or bank to open." }
                        });
            }
        }
        #endregion tutorial

        #region bribery

        /// <summary>
        /// Pays for the days and adds them to the total for the journey's set;
        /// DaysUntilNextSailingOf subtracts that total, and arrival clears it.
        /// </summary>
        public void BribeJourneyNumberOfDays(IJourneyInfo journey, int days)
        {
            var bribeCost = gameData.journeyData.BribeCostAfterItemsForJourney(journey, days);
            SpendMoney(bribeCost);
            gameData.journeyData.DaysUntilNextSailingOf(journey);

            // Repeat bribes accumulate; e.g. 1 day then 2 days stores 3.
            if (_bribes.ContainsKey(journey.info.journeySet))
            {
                int storedDays = _bribes[journey.info.journeySet];
                storedDays += days;
                _bribes[journey.info.journeySet] = storedDays;
            }
            else
            {
                _bribes.Add(journey.info.journeySet, days);
            }

            DynamicEvent.Raise("PlayerDidBribe",
                new Dictionary<string, object>{
                            { "journey", journey }
                        });
            RefreshJourneyAvailability();
        }

        /// <summary>
        /// Same result as a lookup with 0 as the default.
        /// </summary>
        private int CurrentBribeForJourney(IJourneyInfo journey)
        {
            int bribe = 0;
            foreach (var journeySet in _bribes.Keys)
            {
                if (journeySet == journey.info.journeySet)
                {
                    bribe = _bribes[journeySet];
                    break;
                }
            }
            return bribe;
        }

        /// <summary>
        /// Offers bribes of one and two days. A choice qualifies when it still leaves at least a
        /// day to wait, or when it makes the journey leave today and today's departure time has not
        /// passed. The first qualifying choice is listed even if unaffordable so at least one
        /// appears; the second only if affordable. E.g. with 3 days to wait both qualify; with 1
        /// day only the one-day choice can, and only before departure time. Null when none qualify.
        /// </summary>
        public IList<BribeChoice> BribeChoicesForJourney(IJourneyInfo journey)
        {
            var gameData = GameData.Static.gameData;
            var daysUntilSailing = DaysUntilNextSailingOf(journey);

            var bribeChoices = new List<BribeChoice>();
            foreach (var i in System.Linq.Enumerable.Range(1, 2))
            {
                var futureDeparture = daysUntilSailing - i;
                var becauseCourtesyFleetTimesNotObserved = futureDeparture == 0 && clock.currentTimeOfDay < journey.info.departureTime;
                if (becauseCourtesyFleetTimesNotObserved || futureDeparture >= 1)
                {
                    var choice = new BribeChoice();
                    choice.price = gameData.journeyData.BribeCostAfterItemsForJourney(journey, i);
                    choice.departureDayString = TextGen.Calendar.DescribeTimeToDeparture(futureDeparture, (int)journey.info.departureTime.hours, journey.info.isFlexiblyTimed, false);
                    if (CheckFreeBribesFor(journey))
                    {
                        // A free-bribe story flag makes each choice cost nothing.
                        choice.price = MoneyValue.zero;
                    }

                    // Make sure we actually show at least one choice
                    if (bribeChoices.Count == 0 || choice.price <= money)
                    {
                        choice.labelText = TextGen.SpeechDescribingBribeChoice(choice.price);
                        bribeChoices.Add(choice);
                    }
                }
            }

            if (bribeChoices.Count > 0)
            {
                return bribeChoices;
            }
            else
            {
                return null;
            }
        }

        public bool CheckFreeBribesFor(IJourneyInfo journey)
        {
            var variable = journey.bribeFreeVariable;
            // Needs the journey to name a variable and that story flag to be true.
            return !string.IsNullOrEmpty(variable) && ValueOfInkFlag(variable);
        }
        #endregion // bribery

        #region route finding

        /// <summary>
        /// PlayerPlannedRoute is raised only when a route was actually built.
        /// </summary>
        public void CreateRouteTo(ICityInfo city)
        {
            routeFinder = CreateRouteFinderTo(city);
            if (routeFinder != null)
            {
                DynamicEvent.Raise("PlayerPlannedRoute");
            }
        }

        /// <summary>
        /// Built without raising any event.
        /// </summary>
        public void CreateHoverRouteTo(ICityInfo city)
        {
            hoverRouteFinder = CreateRouteFinderTo(city);
        }

        /// <summary>
        /// In a city the route starts there today; mid-journey it starts at the destination on the
        /// day after arrival. Returns null when the target is the start city.
        /// </summary>
        private RouteFinder CreateRouteFinderTo(ICityInfo city)
        {
            ICityInfo startCity = currentCity;
            int startDayNumber = (int)clock.currentTime.days;

            if (startCity == null)
            {
                startCity = activeJourney.journey.destinationCity;
                startDayNumber = activeJourney.arrivalDayNumber + 1;
            }

            if (startCity != city)
            {
                return new RouteFinder(new RouteFinder.InitData()
                {
                    startCity = startCity,
                    endCity = city,
                    knownClues = cluesByCity,
                    startDayNumber = startDayNumber,
                    visibleJourneys = availableJourneysWorldwide,
                    daysUntilNextSailingAboardStartJourneyCallback = GetDaysUntilNextSailingAboardStartJourney,
                    daysUntilNextSailingAfterCallback = GetDaysUntilNextSailingAfter,
                    haveVisitedCityCallback = HaveVisitedCity,
                    isSpecificInformationAvailableForJourneyCallback = IsThereSpecificInformationAvailableForJourney
                });
            }

            return null;
        }

        IList<IItem> TimetablesOwned()
        {
            // Collects held items of the timetable type into a new list.
            IList<IItem> timetables = new List<IItem>();
            foreach (var item in gameData.items.heldItems)
            {
                if (item.type == ItemType.Timetable)
                {
                    timetables.Add(item);
                }
            }

            return timetables;
        }

        /// <summary>
        /// A journey counts as specifically known when a timetable flag lists it or it is named
        /// specifically.
        /// </summary>
        bool IsThereSpecificInformationAvailableForJourney(IJourneyInfo journey)
        {
            if (JourneyIsInTimetable(journey))
            {
                return true;
            }
            else
            {
                return !journey.unspecificallyNamed;
            }
        }

        /// <summary>
        /// The first leg uses the player's own wait, which includes bribes and the same-day rule.
        /// </summary>
        int GetDaysUntilNextSailingAboardStartJourney(IJourneyInfo journey)
        {
            return DaysUntilNextSailingOf(journey);
        }

        /// <summary>
        /// Later legs use the journey data's wait after the given time, without bribes.
        /// </summary>
        int GetDaysUntilNextSailingAfter(Time afterTime, IJourneyInfo journey)
        {
            return GameData.Static.journeyData.DaysUntilNextSailingOfJourneyAfter(journey, afterTime);
        }

        #endregion route finding

        #region save and load

        /// <summary>
        /// Saves to or loads from one JSON token. Plain fields go through the shared
        /// DoSaveOrLoadFor calls; references to cities, items, journeys and characters are stored
        /// by name through the observer properties below and looked up again on load. After a load,
        /// the journey clock, newspaper state and journey availability are brought back in line
        /// with what was loaded.
        /// </summary>
        public void OnSaveOrLoad(ref JToken saveData, Save.Operation operation)
        {
            Save.DoSaveOrLoadFor<bool>(ref _firstMarketVisit, saveData, "firstMarketVisit", operation);
            Save.DoSaveOrLoadFor<PlayerState>(ref _state, saveData, "_state", operation);
            Save.DoSaveOrLoadFor<bool>(ref _travellingActive, saveData, "travellingActive", operation);
            Save.DoSaveOrLoadFor<bool>(ref _foggGivenSalesAdvice, saveData, "foggGivenSalesAdvice", operation);
            Save.DoSaveOrLoadFor<bool>(ref _tutorialisedTimeSkip, saveData, "tutorialisedTimeSkip", operation);
            Save.DoSaveOrLoadFor<bool>(ref _storyContentSeenForOvernight, saveData, "storyContentSeenForOvernight", operation);
            Save.DoSaveOrLoadFor<Time>(ref _bankTimer, saveData, "bankTimer", operation);
            Save.DoSaveOrLoadFor<string>(ref _transportOverride, saveData, "transportOverride", operation);
            Save.DoSaveOrLoadFor<bool>(ref _cityBankDisabled, saveData, "cityBankDisabled", operation);
            Save.DoSaveOrLoadFor<bool>(ref _allTravelDisabled, saveData, "_allTravelDisabled", operation);
            Save.DoSaveOrLoadFor<string>(ref _audioscapeNameOverride, saveData, "_audioScapeOverride", operation);
            Save.DoSaveOrLoadFor<HashSet<ConverseLink>>(ref _conversationLinksNotToBeReused, saveData, "_conversationLinksNotToBeReused", operation);
            Save.DoSaveOrLoadFor<List<Suitcase>>(ref _suitcases, saveData, "suitcases", operation);
            Save.DoSaveOrLoadFor<RouteHistory>(ref _routeHistory, saveData, "_routeHistory", operation);
            Save.DoSaveOrLoadFor<List<IIncident>>(ref _historyOfIncidents, saveData, "_historyOfIncidents", operation);

            Save.DoSaveOrLoadFor<Dictionary<string, int>>(ref _bribes, saveData, "bribes", operation);
            // The clock is saved and restored through the same call as the fields.
            Save.DoSaveOrLoadFor<IMutableClock>(clock, saveData, "clock", operation);
            Save.DoSaveOrLoadFor<IActiveJourneyMutable>(ref _activeJourney, saveData, "activeJourney", operation);
            Save.DoSaveOrLoadFor<bool>(ref _forcedToSleepRough, saveData, "_forcedToSleepRough", operation);

            if (operation == Save.Operation.Save)
            {
                Save.DoSaveFor<string>(currentCityName, saveData, "currentCityName");

                Save.DoSaveFor<bool>(usedAHotel, saveData, "usedAHotel");

                Save.DoSaveFor<bool>(storyContentSeenForExplore, saveData, "storyContentSeenForExplore");
                // Clues are written as one flat array built by allCluesToken.
                saveData["allClues"] = allCluesToken;
                Save.DoSaveFor<IList<string>>(purchaseItemNamesFromCurrentCity, saveData, "purchasesFromCurrentCity");
                Save.DoSaveFor<MoneyValue>(money, saveData, "money");
                Save.DoSaveFor<MoneyValue>(lastMoneyObserved, saveData, "lastMoneyObserved");
                Save.DoSaveFor<MoneyValue>(amountSpentOnTrip, saveData, "amountSpentOnTrip");

                Save.DoSaveFor<IList<string>>(visitedCityNames, saveData, "visitedCities");
                Save.DoSaveFor<IDictionary<string, MoneyValue>>(purchasePriceForItemNames, saveData, "pricesAtWhichItemsWerePurchased");
                Save.DoSaveFor<IList<string>>(purcaseNamesFromCurrentCity, saveData, "purchasesFromCurrentCity");
                Save.DoSaveFor<IList<string>>(purcaseNamesFromCurrentCity, saveData, "extraLuggageForTransports");
                Save.DoSaveFor<string>(previousJourneyName, saveData, "previousJourneyName");

                Save.DoSaveFor<IDictionary<string, ConversationHistory>>(conversationHistoryData, saveData, "_conversationHistories");

                Save.DoSaveFor<ICollection<string>>(exploredCityNames, saveData, "exploredCityNames");
                Save.DoSaveFor<ICollection<string>>(foggNotedGainOfItemNames, saveData, "foggNotedGainOfItems");
                Save.DoSaveFor<ICollection<string>>(foggNotedGainOfItemSetNames, saveData, "foggNotedGainOfItemSets");
            }
            else
            {
                // A null name means the save was made while travelling.
                currentCityName = Save.DoLoadFor<string>(saveData, "currentCityName");

                usedAHotel = Save.DoLoadFor<bool>(saveData, "usedAHotel");

                storyContentSeenForExplore = Save.DoLoadFor<bool>(saveData, "storyContentSeenForExplore");
                allCluesToken = saveData["allClues"];
                purchaseItemNamesFromCurrentCity = Save.DoLoadFor<IList<string>>(saveData, "purchasesFromCurrentCity");
                money = Save.DoLoadFor<MoneyValue>(saveData, "money");
                lastMoneyObserved = Save.DoLoadFor<MoneyValue>(saveData, "lastMoneyObserved");
                amountSpentOnTrip = Save.DoLoadFor<MoneyValue>(saveData, "amountSpentOnTrip");


                visitedCityNames = Save.DoLoadFor<IList<string>>(saveData, "visitedCities");
                purchasePriceForItemNames = Save.DoLoadFor<IDictionary<string, MoneyValue>>(saveData, "pricesAtWhichItemsWerePurchased");
                purcaseNamesFromCurrentCity = Save.DoLoadFor<IList<string>>(saveData, "purchasesFromCurrentCity");
                purcaseNamesFromCurrentCity = Save.DoLoadFor<IList<string>>(saveData, "extraLuggageForTransports");

                previousJourneyName = Save.DoLoadFor<string>(saveData, "previousJourneyName");

                conversationHistoryData = Save.DoLoadFor<IDictionary<string, ConversationHistory>>(saveData, "_conversationHistories");

                exploredCityNames = Save.DoLoadFor<ICollection<string>>(saveData, "exploredCityNames");
                foggNotedGainOfItemNames = Save.DoLoadFor<ICollection<string>>(saveData, "foggNotedGainOfItems");
                foggNotedGainOfItemSetNames = Save.DoLoadFor<ICollection<string>>(saveData, "foggNotedGainOfItemSets");

                // The Journey layer is rescheduled from the loaded journey.
                if (activeJourney != null)
                {
                    RefreshJourneyClock();
                }

                // A newspaper state saved during a night resumes as plain travelling.
                if (nightActive && state == PlayerState.JourneyReadNewspaper)
                {
                    state = PlayerState.Travelling;
                }

                if (state == PlayerState.City)
                {
                    RefreshJourneyAvailability();
                }

                // Game time could've been loaded in the middle of a time command, particularly a particular tick layer like market pausing
                clock.CancelTimeCommandForLayer(ClockLayer.MarketTick);
                clock.CancelTimeCommandForLayer(ClockLayer.ConversationTick);
                clock.CancelTimeCommandForLayer(ClockLayer.JourneyPause);
                clock.CancelTimeCommandForLayer(ClockLayer.GlobeRoutePause);
                clock.CancelTimeCommandForLayer(ClockLayer.MarketPause);
            }
        }
        #endregion save and load

        #region observer values

        string currentCityName
        {
            get
            {
                // Saved by name so the city can be found again in the map data on load.
                return currentCity == null ? null : currentCity.name;
            }

            set
            {
                currentCity = (value == null) ? null : mapData.cities[value];
            }
        }

        /// <summary>
        /// Converts the current-city purchases to item names for saving and back to items on load,
        /// clearing the list first.
        /// </summary>
        IList<string> purchaseItemNamesFromCurrentCity
        {
            get
            {
                List<string> nameList = new List<string>();
                foreach (var item in _purchasesFromCurrentCity)
                {
                    nameList.Add(item.name);
                }

                return nameList;
            }

            set
            {
                _purchasesFromCurrentCity.Clear();
                foreach (string itemName in value)
                {
                    IItem item = itemData.items[itemName];
                    _purchasesFromCurrentCity.Add(item);
                }
            }
        }

        /// <summary>
        /// Keeps order and duplicates, so numberOfCitiesVisited and backInLondon give the same
        /// answers after a reload.
        /// </summary>
        IList<string> visitedCityNames
        {
            get
            {
                List<string> nameList = new List<string>();
                foreach (var city in visitedCities)
                {
                    nameList.Add(city.name);
                }

                return nameList;
            }

            set
            {
                _visitedCities.Clear();
                foreach (string cityName in value)
                {
                    var city = mapData.cities[cityName];
                    _visitedCities.Add(city);
                }
            }
        }

        /// <summary>
        /// Re-keys recorded prices by item name for saving and back to items on load.
        /// </summary>
        IDictionary<string, MoneyValue> purchasePriceForItemNames
        {
            get
            {
                var pricesForItemNames = new Dictionary<string, MoneyValue>();
                foreach (var purchasePriceForItem in _pricesAtWhichItemsWerePurchased)
                {
                    var item = purchasePriceForItem.Key;
                    var price = purchasePriceForItem.Value;
                    pricesForItemNames[item.name] = price;
                }
                return pricesForItemNames;
            }

            set
            {
                _pricesAtWhichItemsWerePurchased.Clear();
                foreach (var pair in value)
                {
                    string itemName = pair.Key;
                    MoneyValue price = pair.Value;
                    IItem item = itemData.items[itemName];
                    _pricesAtWhichItemsWerePurchased[item] = price;
                }
            }
        }

        /// <summary>
        /// Same conversion as purchaseItemNamesFromCurrentCity, over the same list.
        /// </summary>
        IList<string> purcaseNamesFromCurrentCity
        {
            get
            {
                List<string> nameList = new List<string>();
                foreach (var item in _purchasesFromCurrentCity)
                {
                    nameList.Add(item.name);
                }

                return nameList;
            }

            set
            {
                _purchasesFromCurrentCity.Clear();
                foreach (string itemName in value)
                {
                    IItem item = itemData.items[itemName];
                    _purchasesFromCurrentCity.Add(item);
                }
            }
        }

        /// <summary>
        /// On load the name is looked up in the map's journeys first, then in the story-created
        /// custom journeys.
        /// </summary>
        string previousJourneyName
        {
            get
            {
                return (previousJourney == null) ? null : previousJourney.name;
            }

            set
            {
                if (value != null)
                {
                    previousJourney = mapData.journeys.GetOrDefault(value);
                    if (previousJourney == null)
                    {
                        previousJourney = customJourneys.GetJourneyWithName(value);
                    }
                }
                else
                {
                    previousJourney = null;
                }
            }
        }

        /// <summary>
        /// Re-keys histories by character name for saving and looks each character up again on
        /// load.
        /// </summary>
        IDictionary<string, ConversationHistory> conversationHistoryData
        {
            get
            {
                var historyDataForCharactersNamed = new Dictionary<string, ConversationHistory>();
                foreach (var pair in _conversationHistories)
                {
                    historyDataForCharactersNamed[pair.Key.name] = pair.Value;
                }
                return historyDataForCharactersNamed;
            }

            set
            {
                _conversationHistories.Clear();
                foreach (var pair in value)
                {
                    var character = conversationData.GetCastMember(pair.Key);
                    _conversationHistories[character] = pair.Value;
                }
            }
        }

        /// <summary>
        /// Explored cities by name; setting it clears the set and looks each name up in the map
        /// data.
        /// </summary>
        public ICollection<string> exploredCityNames
        {
            get
            {
                var result = new HashSet<string>();
                foreach (var city in _exploredCities)
                {
                    result.Add(city.name);
                }
                return result;
            }

            set
            {
                _exploredCities.Clear();
                foreach (var name in value)
                {
                    var city = mapData.cities[name];
                    _exploredCities.Add(city);
                }
            }
        }

        /// <summary>
        /// Item names Fogg has remarked on; setting it rebuilds the set from the item data.
        /// </summary>
        ICollection<string> foggNotedGainOfItemNames
        {
            get
            {
                var result = new HashSet<string>();
                foreach (var item in _foggNotedGainOfItem)
                {
                    result.Add(item.name);
                }
                return result;
            }

            set
            {
                _foggNotedGainOfItem.Clear();
                foreach (var name in value)
                {
                    var item = itemData.items[name];
                    _foggNotedGainOfItem.Add(item);
                }
            }
        }

        /// <summary>
        /// Set names Fogg has completed; setting it rebuilds the set from the item data.
        /// </summary>
        ICollection<string> foggNotedGainOfItemSetNames
        {
            get
            {
                var result = new HashSet<string>();
                foreach (var itemSet in _foggNotedGainOfItemSet)
                {
                    result.Add(itemSet.name);
                }
                return result;
            }

            set
            {
                _foggNotedGainOfItemSet.Clear();
                foreach (var name in value)
                {
                    var itemSet = itemData.itemSets[name];
                    _foggNotedGainOfItemSet.Add(itemSet);
                }
            }
        }

        /// <summary>
        /// Flattens clues into one JSON array; on load each clue is rebuilt, grouped again by its
        /// city, and put back on the fresh list if it is still new.
        /// </summary>
        JToken allCluesToken
        {
            get
            {
                var array = new JArray();
                foreach (var cityAndClues in _cluesByCity)
                {
                    foreach (Clue clue in cityAndClues.Value)
                    {
                        array.Add(clue.tokenOfData);
                    }
                }
                return array;
            }

            set
            {
                _cluesByCity.Clear();
                _freshClues.Clear();
                var array = value;
                foreach (var token in array)
                {
                    var clue = new Clue(token);
                    var cluesForCity = _cluesByCity.GetOrDefault(clue.city);
                    if (cluesForCity == null)
                    {
                        cluesForCity = new List<Clue>();
                        _cluesByCity[clue.city] = cluesForCity;
                    }
                    cluesForCity.Add(clue);

                    if (clue.isNew)
                    {
                        _freshClues.Add(clue);
                    }
                }
            }
        }

        /// <summary>
        /// The last completed journey; ArriveAtCity sets it and mostRecentTransportType falls back
        /// to its final transport.
        /// </summary>
        public IJourneyInfo previousJourney { get; set; }

        #endregion

        #region generated speakers

        /// <summary>
        /// Gives a generated speaker name to each fresh clue that still has none; a null name
        /// leaves the clue unchanged.
        /// </summary>
        public void GenerateSpeakersForNewNullSpeakerClues()
        {
            IList<Clue> clues = freshClues;
            if (clues.Count > 0)
            {
                foreach (var clue in clues)
                {
                    if (clue.isNew && clue.sourcePersonName == null)
                    {
                        var speakerName = TextMarkup.Parse(GenerateSpeakerUsingAutoGenerationBlocks());
                        if (speakerName != null)
                        {
                            clue.sourcePersonName = speakerName;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Peeks at the first content of a name-making knot, passenger names when the
        /// generic_opponent flag is set and official names otherwise; null when that content is not
        /// a string.
        /// </summary>
        public string GenerateSpeakerUsingAutoGenerationBlocks()
        {
            string knot;
            if (ValueOfInkFlag("generic_opponent"))
            {
                knot = "create_passenger_name";
            }
            else
            {
                knot = "create_official_name";
            }
            return Static.story.PeekAheadFrom(knot).Content.FirstOrDefault() as string;
        }
        #endregion // generated clue speakers

        #region ink solutions

        /// <summary>
        /// Copies the player's situation into story variables before content of the given type
        /// runs: region, journey and overnight flags, money, weekday, run counters, hotel data,
        /// time, day and date line.
        /// </summary>
        public void SetInkVariablesForStoryType(StoryType storyType)
        {
            bool midJourney = storyType == StoryType.JourneyDepart || storyType == StoryType.JourneyEnRoute || storyType == StoryType.EnRouteNewspaper;
            // EnRouteNewspaper counts as both mid-journey and overnight.
            bool isOvernight = storyType == StoryType.OvernightGenericHotel || storyType == StoryType.SleepingRough || storyType == StoryType.EnRouteNewspaper;

            EditInkCounter("generic_region", valueForContinent);

            EditInkFlag("midjourney", midJourney);
            // last_money holds the money before the story runs, so the story can compare against
            // it.
            EditInkCounter("last_money", ValueOfInkCounter("money"));
            EditInkCounter("dayOfWeek", (int)dayOfWeek);

            EditInkCounter("game_number", gameData.random.seedIndex + 1);
            EditInkCounter("suitcases", numberOfNonEmptySuitcases);
            EditInkCounter("completions_number", game.numberOfCompletions);
            EditInkCounter("win_number", game.numberOfWins);

            // seednum is random for overnight content and otherwise derived from the route or city
            // name; the overnight test comes first, so the newspaper uses the random seed.
            if (isOvernight)
            {
                EditInkCounter("seednum", Utils.Random.RandomInt(1000, 30000));
            }
            else if (midJourney)
            {
                EditInkCounter("seednum", (int)(10000 * gameData.random.TweakValueForString(activeJourney.journey.routeName)));
            }
            else
            {
                // This branch needs a current city.
                EditInkCounter("seednum", (int)(10000 * gameData.random.TweakValueForString(currentCity.name)));
            }

            if (currentCity != null)
            {
                EditInkFlag("city_has_hotel", currentCity.hasHotel);
                // Hotel cost is passed in pence.
                EditInkCounter("costOfHotel", (int)gameData.journeyData.CostOfHotelInCity(currentCity).pence);
            }

            EditInkCounter("time", (int)clock.currentTime.minutes);
            bool overnight = state == PlayerState.OvernightCityStory;

            // During a journey, overnight is true only for en-route content with sections still
            // left; e.g. 3 sections with 2 told leaves 1, so it is true.
            if (midJourney)
            {
                int storiesLeft = (activeJourney != null) ? activeJourney.numberOfStorySections - activeJourney.journeyStorySectionsTold : 0;
                overnight = storyType == StoryType.JourneyEnRoute && storiesLeft > 0;
            }

            EditInkFlag("overnight", overnight);

            // The story sees the adjusted day only after the crossing has been reported.
            if (dateLineCrossedAndReported)
            {
                EditInkCounter("day", dayNumberAdjustedForDateLine);
            }
            else
            {
                EditInkCounter("day", dayNumber);
            }

            EditInkFlag("crossed_date_line", dateLineCrossed);
            EditInkFlag("completed_trip", backInLondon);

            // Reset to false before each piece of content.
            EditInkFlag("suppress_generic_additions", false);
        }

        /// <summary>
        /// Groups the next scheduled city's continent into a region number for the story;
        /// continents not listed give 0.
        /// </summary>
        private int valueForContinent
        {
            get
            {
                switch (nextScheduledCity.continent)
                {
                    case "Europe":
                    case "Austro-Hungary":
                    case "the Ottoman Empire":
                    case "Arctic":
                        return 10;

                    case "the Middle East":
                        return 2;

                    case "Russia":
                        return 3;

                    case "India":
                        return 4;

                    case "the Orient":
                    case "Australia":
                        return 5;

                    case "North America":
                        return 6;

                    case "South America":
                        return 7;

                    case "the Zulu Federation":
                    case "Africa":
                        return 11;
                }

                return 0;
            }
        }
        #endregion

        #region Teltedor

        /// <summary>
        /// The story comes from the global game on each access.
        /// </summary>
        private Teltedor.Story story
        {
            get
            {
                return Static.game.story;
            }
        }

        /// <summary>
        /// Maps each story action name to its handler; each handler reads its parameters from the
        /// action's dictionary by key.
        /// </summary>
        public void SetupInkActionObservers()
        {
            story.RegisterForAction("Incident", StoryReportedInterestingIncident);
            story.RegisterForAction("ChangeTransportGraphic", StoryRequestedChangeTransportGraphic);
            story.RegisterForAction("ChangeAudioScape", StoryRequestedChangeAudioScape);
            story.RegisterForAction("StartBankTimer", StoryRequestedBeginBankTimerAt);
            story.RegisterForAction("ChangeArrivalTime", StoryRequestedChangeArrivalTime);
            story.RegisterForAction("AbandonJourney", StoryRequestedStopJourneyAt);
            story.RegisterForAction("ForceArrival", StoryRequestedForceArrival);
            story.RegisterForAction("ExtendJourneyLengthBy", StoryRequestedJourneyLengthIncrement);
            story.RegisterForAction("DecreaseJourneyLengthBy", StoryRequestedJourneyLengthDecrement);
            story.RegisterForAction("ChangeJourneyLength", StoryRequestedJourneyLengthChange);
            story.RegisterForAction("ChangeDestination", StoryRequestedJourneyDestinationChange);
            story.RegisterForAction("LoseDaysInCity", StoryRequestedMissDaysInCity);
            story.RegisterForAction("SetClue", StoryProvidedClue);
            story.RegisterForAction("LoseASuitcase", StoryRequestedLoseSuitcase);
            story.RegisterForAction("LoseAllSuitcases", StoryRequestedLoseAllSuitcases);
            story.RegisterForAction("LostFogg", StoryRequestedLossOfFogg);
            story.RegisterForAction("DisableAllTravel", StoryRequestedDisableAllTravel);
            story.RegisterForAction("CrossDateLine", StoryReportedCrossingDateLine);
            story.RegisterForAction("Teleport", StoryRequestedTeleportFromCurrentCityToCity);
            story.RegisterForAction("DisableLocalBank", StoryRequestedDisableLocalBank);
            story.RegisterForAction("ShowClockUI", StoryRequestedShowClockUI);
            story.RegisterForAction("ChangeTransportTitle", StoryRequestedTransportTitleChange);
            story.RegisterForAction("GiveAchievement", StoryRequestedGiveAchievement);
        }

        /// <summary>
        /// The to key names the target city in the map data.
        /// </summary>
        private void StoryRequestedTeleportFromCurrentCityToCity(IDictionary<string, object> userInfo)
        {
            string linkedCityName = (string)userInfo["to"];
            ICityInfo linkedCity = GameResources.Static.mapData.cities[linkedCityName];
            TeleportPlayerTo(linkedCity);
        }

        /// <summary>
        /// Passes the story's text on as a StoryReportedIncident event.
        /// </summary>
        private void StoryReportedInterestingIncident(IDictionary<string, object> userInfo)
        {
            DynamicEvent.Raise("StoryReportedIncident",
                new Dictionary<string, object>
                {
                    { "text", userInfo["text"] }
                }
            );
        }

        void StoryRequestedChangeTransportGraphic(IDictionary<string, object> userInfo)
        {
            ChangeTransportGraphicTo((string)userInfo["to"]);
        }

        /// <summary>
        /// An empty name or DEFAULT clears the override, restoring the default soundscape.
        /// </summary>
        void StoryRequestedChangeAudioScape(IDictionary<string, object> userInfo)
        {
            string audioScapeName = (string)userInfo["to"];
            if (audioScapeName.Length == 0 || audioScapeName == "DEFAULT")
            {
                audioScapeName = null;
            }
            ChangeAudioScapeTo(audioScapeName);
        }

        /// <summary>
        /// Ignored when no journey is active.
        /// </summary>
        void StoryRequestedTransportTitleChange(IDictionary<string, object> userInfo)
        {
            string title = (string)userInfo["title"];
            if (activeJourney != null)
            {
                activeJourney.transportTitle = title;
            }
        }

        /// <summary>
        /// Ignored when the name is missing or empty.
        /// </summary>
        void StoryRequestedGiveAchievement(IDictionary<string, object> userInfo)
        {
            var name = userInfo["name"] as string;
            if (!string.IsNullOrEmpty(name))
            {
                game.store.GiveAchievement(name);
            }
        }

        /// <summary>
        /// at is a number of days; e.g. 2 on day 5 makes funds ready on day 7.
        /// </summary>
        void StoryRequestedBeginBankTimerAt(IDictionary<string, object> userInfo)
        {
            BeginBankTimer(System.Convert.ToInt32(userInfo["at"]));
        }

        /// <summary>
        /// by is in hours; the journey clock is rescheduled for the new arrival.
        /// </summary>
        void StoryRequestedChangeArrivalTime(IDictionary<string, object> userInfo)
        {
            Time timeChange = Time.ForHours(Utils.Convert.ChangeType<int>(userInfo["by"]));

            activeJourney.ChangeArrivalTimeBy(timeChange, clock.currentTime);
            RefreshJourneyClock();
        }

        void StoryRequestedForceArrival(IDictionary<string, object> userInfo)
        {
            ForceArrivalInto(activeJourney.destinationCity);
        }

        void StoryRequestedStopJourneyAt(IDictionary<string, object> userInfo)
        {
            string cityName = (string)userInfo["at"];
            ICityInfo cityToArriveIn = GameResources.Static.mapData.cities[cityName];
            ForceArrivalInto(cityToArriveIn);
        }

        /// <summary>
        /// Ends or redirects the journey at the given city: the travelled part goes into route
        /// history first, then the journey is changed to reach that city with zero duration from
        /// now. The clock is rescheduled only if the journey had not already completed.
        /// </summary>
        void ForceArrivalInto(ICityInfo cityToArriveIn)
        {
            AddPartialJourneyToHistory();
            bool timingLostIfEndJourney = activeJourney.overallProgress < 1;
            activeJourney.ChangeJourneyTo(cityToArriveIn, 0, clock.currentTime, null);
            if (timingLostIfEndJourney) RefreshJourneyClock();

            DynamicEvent.Raise("PlayerChangedCourse");
        }

        void StoryRequestedJourneyLengthIncrement(IDictionary<string, object> userInfo)
        {
            activeJourney.ChangeJourneyLengthBy(Utils.Convert.ChangeType<int>(userInfo["by"]));
            RefreshJourneyClock();
        }

        void StoryRequestedJourneyLengthDecrement(IDictionary<string, object> userInfo)
        {
            activeJourney.ChangeJourneyLengthBy(-1 * Utils.Convert.ChangeType<int>(userInfo["by"]));
            RefreshJourneyClock();
        }

        void StoryRequestedJourneyLengthChange(IDictionary<string, object> userInfo)
        {
            activeJourney.ChangeJourneyLengthRemainingTo(Utils.Convert.ChangeType<int>(userInfo["to"]));
            RefreshJourneyClock();
        }

        /// <summary>
        /// Records the travelled part, then sends the journey to a new city with the given
        /// duration, optionally copying another journey's details; an empty to gives a null
        /// destination.
        /// </summary>
        void StoryRequestedJourneyDestinationChange(IDictionary<string, object> userInfo)
        {
            AddPartialJourneyToHistory();
            var mapData = GameResources.Static.mapData;
            var journeyName = userInfo.GetOrDefault("copyingJourney") as string;
            IJourneyInfo copyJourney = (string.IsNullOrEmpty(journeyName)) ? null : mapData.journeys[journeyName];

            var newCityName = (string)userInfo["to"];
            ICityInfo newDestinationCity = (string.IsNullOrEmpty(newCityName)) ? null : mapData.cities[newCityName];
            var duration = Utils.Convert.ChangeType<int>(userInfo["duration"]);
            activeJourney.ChangeJourneyTo(newDestinationCity, duration, clock.currentTime, copyJourney);
            RefreshJourneyClock();

            DynamicEvent.Raise("PlayerChangedCourse");
        }

        /// <summary>
        /// number is the count of days to skip.
        /// </summary>
        void StoryRequestedMissDaysInCity(IDictionary<string, object> userInfo)
        {
            LoseDaysInCity(Utils.Convert.ChangeType<int>(userInfo["number"]));
        }

        void StoryRequestedDisableLocalBank(IDictionary<string, object> userInfo)
        {
            DisableBankInCurrentCity();
        }

        void StoryRequestedShowClockUI(IDictionary<string, object> userInfo)
        {
            DynamicEvent.Raise("StoryRequestedShowClockUI");
        }

        /// <summary>
        /// Builds a story clue from the action's city, optional journey, text and retelling. When
        /// generateSpeaker is true the speaker stays null, and
        /// GenerateSpeakersForNewNullSpeakerClues fills it in when the section finishes.
        /// </summary>
        void StoryProvidedClue(IDictionary<string, object> userInfo)
        {
            var mapData = GameResources.Static.mapData;
            var cityName = (string)userInfo["city"];
            var journeyName = userInfo.GetOrDefault("journey") as string;
            var text = (string)userInfo["text"];
            var retellingString = userInfo.GetOrDefault("retelling");
            var retelling = (string)retellingString;

            string speaker = null;
            if (!Utils.Object.AsOrDefault<bool>(userInfo.GetOrDefault("generateSpeaker")))
            {
                speaker = (string)userInfo["speaker"];
            }

            ICityInfo city = mapData.cities[cityName];
            IJourneyInfo journey = (journeyName != null) ? mapData.journeys[journeyName] : null;

            var clue = Clue.CreateStoryClueWithCityName(city, journey, text, speaker, retelling);
            AddClue(clue);
        }

        void StoryRequestedLoseSuitcase(IDictionary<string, object> userInfo)
        {
            LoseRandomSuitcase();
        }

        void StoryRequestedLoseAllSuitcases(IDictionary<string, object> userInfo)
        {
            LoseAllSuitcases();
        }

        void StoryRequestedLossOfFogg(IDictionary<string, object> userInfo)
        {
            ChangeLostFoggStatusTo((bool)userInfo["now"]);
        }

        void StoryRequestedDisableAllTravel(IDictionary<string, object> userInfo)
        {
            SetTravelDisabledStatus((bool)userInfo["disable"]);
        }

        void StoryReportedCrossingDateLine(IDictionary<string, object> userInfo)
        {
            DynamicEvent.Raise("PlayerCrossedDateLine",
                new Dictionary<string, object>
                {
                    { "day", dayNumberAdjustedForDateLine }
                });
        }

        /// <summary>
        /// Records the journey up to its current progress, with the transport in use; skipped when
        /// the journey has no timing.
        /// </summary>
        void AddPartialJourneyToHistory()
        {
            if (activeJourney.journeyWithTiming != null)
            {
                _routeHistory.AddItemWithJourneyWithTimeScale(activeJourney.journeyWithTiming, activeJourney.overallProgress).transportType = mostRecentTransportType;
                DynamicEvent.Raise("PlayerRouteHistoryChanged");
            }
        }
        #endregion

        #region Ink 2.0 care

        #region In-jokes

        /// <summary>
        /// Falls back from the active transport to the previous journey's final transport, then to
        /// the last history item's transport, then to null.
        /// </summary>
        public string mostRecentTransportType
        {
            get
            {
                var type = currentTransportType;
                
                if (!string.IsNullOrEmpty(type)) return type;
                
                if (previousJourney != null)
                {
                    var type2 = previousJourney.info.finalTransportType;
                    if (!string.IsNullOrEmpty(type2)) return type2;
                }
                
                if (routeHistory.historyItems.Count > 0)
                {
                    return routeHistory.lastHistoryItem.transportType;
                }
                
                return null;
            }
        }

        /// <summary>
        /// The story's override when set, else the journey's own transport type; null in a city.
        /// </summary>
        public string currentTransportType
        {
            get
            {
                var activeJourney = this.activeJourney;
                if (activeJourney != null)
                {
                    var transportOverride = _transportOverride;
                    if (!string.IsNullOrEmpty(transportOverride))
                    {
                        return transportOverride;
                    }

                    return activeJourney.journey.info.transportType;
                }
                return null;
            }
        }

        /// <summary>
        /// Only the override changes; the journey's own transport type stays as it was.
        /// </summary>
        public void ChangeTransportGraphicTo(string newGraphic)
        {
            _transportOverride = newGraphic;
            DynamicEvent.Raise("PlayerChangedTransport");
        }

        public string audioscapeNameOverride
        {
            get
            {
                return _audioscapeNameOverride;
            }
            private set
            {
                _audioscapeNameOverride = value;
            }
        }

        public IAudioscape audioscapeOverride
        {
            get
            {
                // Looks the audioscape up by the override name, which may be null.
                return assetData.AudioscapeWithName(audioscapeNameOverride);
            }
        }

        public void ChangeAudioScapeTo(string audioScapeName)
        {
            _audioscapeNameOverride = audioScapeName;
            DynamicEvent.Raise("PlayerChangedAudioScape");
        }

        /// <summary>
        /// Exposes the sets RefreshJourneyAvailability keeps; it replaces them rather than changing
        /// them.
        /// </summary>
        public ICollection<IJourneyInfo> journeysAvailableToLeaveNow
        {
            get
            {
                return _journeysAvailableToLeaveNow.AsReadOnly();
            }
        }

        public ICollection<IJourneyInfo> journeysAvailableToLeaveLater
        {
            get
            {
                return _journeysAvailableToLeaveLater.AsReadOnly();
            }
        }

        public RouteFinder routeFinder
        {
            get
            {
                return _routeFinder;
            }
            set
            {
                _routeFinder = value;
            }
        }

        public RouteFinder hoverRouteFinder
        {
            get
            {
                return _hoverRouteFinder;
            }
            set
            {
                _hoverRouteFinder = value;
            }
        }

        /// <summary>
        /// Rebuilds both routes for the globe's current selection and hover, e.g. after time or
        /// clues change what is reachable.
        /// </summary>
        public void RefreshCalculatedRoutes()
        {
            ICityInfo selectedCity = game.globeController.selectedCity != null ? game.globeController.selectedCity.cityInfo : null;
            if (selectedCity != null)
            {
                CreateRouteTo(selectedCity);
            }

            ICityInfo hoverCity = game.globeController.hoverCity != null ? game.globeController.hoverCity.cityInfo : null;
            if (hoverCity != null)
            {
                CreateHoverRouteTo(hoverCity);
            }
        }
        #endregion // in-jokes

        #region journeys

        /// <summary>
        /// One entry per journey, so a city reachable by two journeys appears twice.
        /// </summary>
        public ICollection<ICityInfo> availableDestinationCities
        {
            get
            {
                List<ICityInfo> cityList = new List<ICityInfo>();
                foreach (var journey in currentAvailableJourneys)
                {
                    cityList.Add(journey.destinationCity);
                }
                return cityList;
            }
        }

        public IJourneyInfo CurrentAvailableJourneyFor(ICityInfo city)
        {
            foreach (var journey in currentAvailableJourneys)
            {
                if (journey.destinationCity == city)
                {
                    return journey;
                }
            }
            return null;
        }

        /// <summary>
        /// Empty while travelling.
        /// </summary>
        public ICollection<IJourneyInfo> currentAvailableJourneys
        {
            get
            {
                if (currentCity != null)
                {
                    return AvailableJourneysFromCity(currentCity);
                }
                else
                {
                    return new HashSet<IJourneyInfo>();
                }
            }
        }

        /// <summary>
        /// Searches only journeys that can leave today, as last computed by
        /// RefreshJourneyAvailability.
        /// </summary>
        public IJourneyInfo CurrentAvailableJourneyLeavingTodayFor(ICityInfo city)
        {
            foreach (var journey in journeysAvailableToLeaveNow)
            {
                if (journey.destinationCity == city)
                {
                    return journey;
                }
            }
            return null;
        }

        /// <summary>
        /// Outbound journeys that are visible and not used up; none at all while travel is
        /// disabled.
        /// </summary>
        public ICollection<IJourneyInfo> AvailableJourneysFromCity(ICityInfo city)
        {
            var availableJourneys = new HashSet<IJourneyInfo>();
            if (!allTravelDisabled)
            {
                var visibleJourneys = visibleJourneysWorldwide;
                foreach (var journey in city.outboundJourneys)
                {
                    if (visibleJourneys.Contains(journey) && !JourneyHasBeenUsedUp(journey))
                    {
                        availableJourneys.Add(journey);
                    }
                }
            }
            return availableJourneys;
        }

        /// <summary>
        /// Same filter as AvailableJourneysFromCity, over every visible journey.
        /// </summary>
        ICollection<IJourneyInfo> availableJourneysWorldwide
        {
            get
            {
                var journeys = new HashSet<IJourneyInfo>();
                if (!allTravelDisabled)
                {
                    foreach (var journey in visibleJourneysWorldwide)
                    {
                        if (!JourneyHasBeenUsedUp(journey))
                        {
                            journeys.Add(journey);
                        }
                    }
                }
                return journeys;
            }
        }

        /// <summary>
        /// A journey is used up if any stop after its origin has been visited, its story lock flag
        /// is set, or the run is back in London; e.g. for a London–Paris–Rome journey, having
        /// visited Paris or Rome uses it up.
        /// </summary>
        public bool JourneyHasBeenUsedUp(IJourneyInfo journey)
        {
            if (GlobalDefines.debugDontUseUpJourneys)
            {
                return false;
            }

            var citiesExceptStationOfOrigin = new List<ICityInfo>(journey.citiesOnJourney);
            citiesExceptStationOfOrigin.RemoveAt(0); // let same-day circulars work
            foreach (var city in citiesExceptStationOfOrigin)
            {
                if (HaveVisitedCity(city))
                {
                    return true;
                }
            }

            var lockVariable = journey.lockVariable;
            if (lockVariable != null && ValueOfInkFlag(lockVariable))
            {
                return true;
            }

            if (backInLondon)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Intersects the city's outbound journeys with the worldwide visible set.
        /// </summary>
        public ICollection<IJourneyInfo> VisibleJourneysFromCity(ICityInfo city)
        {
            HashSet<IJourneyInfo> journeys = new HashSet<IJourneyInfo>(city.outboundJourneys);
            journeys.IntersectWith(visibleJourneysWorldwide);
            List<IJourneyInfo> visibleJourneys = new List<IJourneyInfo>(journeys);
            return visibleJourneys;
        }

        /// <summary>
        /// Builds visibility in two passes: journeys specifically visible, then every other member
        /// of those journeys' sets unless locked by story flags. The working collections are fields
        /// cleared and refilled on each read.
        /// </summary>
        public ICollection<IJourneyInfo> visibleJourneysWorldwide
        {
            get
            {
                var allJourneys = GameResources.Static.mapData.allJourneys;
                var journeys = _cachedVisibleJourneysWorldwide;
                journeys.Clear();
                var journeySetsVisited = _knownJourneySets;
                journeySetsVisited.Clear();
                foreach (IJourneyInfo journey in allJourneys)
                {
                    if (JourneyisSpecificallyVisible(journey))
                    {
                        journeys.Add(journey);
                        if (!string.IsNullOrEmpty(journey.info.journeySet))
                        {
                            journeySetsVisited.Add(journey.info.journeySet);
                        }
                    }
                }

                // Bring in unvisited journey sets where we've seen a specific journey.
                var journeysForJourneySets = GameResources.Static.mapData.journeysForJourneySets;
                foreach (var journeySet in journeySetsVisited)
                {
                    ReadOnlyCollection<IJourneyInfo> journeysInSet;
                    if (journeysForJourneySets.TryGetValue(journeySet, out journeysInSet))
                    {
                        foreach (var journey in journeysInSet)
                        {
                            if (!journeys.Contains(journey) && !JourneyIsLockedByStoryFlag(journey))
                            {
                                journeys.Add(journey);
                            }
                        }
                    }
                }

                return journeys.AsReadOnly();
            }
        }

        /// <summary>
        /// Once the lock test passes, a journey with an unlock variable is visible because its flag
        /// is set; otherwise it needs an explored start city, a clue or a timetable listing.
        /// </summary>
        private bool JourneyisSpecificallyVisible(IJourneyInfo journey)
        {
            if (JourneyIsLockedByStoryFlag(journey))
            {
                return false;
            }
            
            if (journey.unlockVariable != null)
            {
                return true;
            }

            if (_exploredCities.Contains(journey.startCity))
            {
                return true;
            }

            if (HaveClueAboutJourney(journey) || JourneyIsInTimetable(journey))
            {
                return true;
            }
            
            return false;
        }

        /// <summary>
        /// True only when the journey names a timetable variable and that story flag is set.
        /// </summary>
        public bool JourneyIsInTimetable(IJourneyInfo journey)
        {
            var variable = journey.listedInTimetableVariable;
            if (variable != null && ValueOfInkFlag(variable))
            {
                return true;
            }
            return false;
        }
        

        /// <summary>
        /// Locked when its unlock flag is still false, when it does not exist in this playthrough,
        /// or when back in London with the completion count equal to its unlock requirement.
        /// </summary>
        private bool JourneyIsLockedByStoryFlag(IJourneyInfo journey)
        {
            var variable = journey.unlockVariable;
            if (variable != null && !ValueOfInkFlag(variable))
            {
                return true;
            }

            if (!journey.existsInPlaythrough)
            {
                return true;
            }

            if (journey.numCompletionsNeededToUnlock == Static.game.numberOfCompletions && backInLondon)
            {
                return true;
            }

            return false;
        }

        public bool HaveVisitedCity(ICityInfo city)
        {
            // A linear search over the arrival list.
            return visitedCities.Contains(city);
        }

        public ICollection<ICityInfo> visitedCities
        {
            get
            {
                return _visitedCities.AsReadOnly();
            }
        }

        public int numberOfCitiesVisited
        {
            get
            {
                return _visitedCities.Count;
            }
        }

        public IRouteHistory routeHistory
        {
            get
            {
                return _routeHistory;
            }
        }

        public IList<IIncident> historyOfIncidents
        {
            get
            {
                return _historyOfIncidents.AsReadOnly();
            }
        }

        public IDictionary<IItem, MoneyValue> pricesAtWhichItemsWerePurchased
        {
            get
            {
                return _pricesAtWhichItemsWerePurchased.AsReadOnly();
            }
        }

        /// <summary>
        /// Falls back to the dictionary's default when the item was never bought.
        /// </summary>
        public MoneyValue PriceAtWhichItemWasPurchased(IItem item)
        {
            return pricesAtWhichItemsWerePurchased.GetOrDefault(item);
        }

        #endregion // journeys

        #region clue listing

        public string currentCharacter
        {
            get { return _currentCharacter; }

            private set { _currentCharacter = value; }
        }

        public bool firstMarketVisit
        {
            get
            {
                return _firstMarketVisit;
            }
        }

        public bool storyContentSeenForExplore
        {
            get
            {
                return _storyContentSeenForExplore;
            }

            set
            {
                _storyContentSeenForExplore = value;
            }
        }

        /// <summary>
        /// Shortest wait among available journeys that the journey data says leave today, without
        /// bribes; one day when there are none.
        /// </summary>
        Time timeUntilNextDeparture
        {
            get
            {
                var journeys = AvailableJourneysFromCity(currentCity);
                var result = Time.ForDays(1);

                var journeyData = gameData.journeyData;
                foreach (var journey in journeys)
                {
                    if (journeyData.DaysUntilNextSailingOf(journey) == 0)
                    {
                        var timeUntilNextDeparture = TimeUntilNextDepartureOf(journey);
                        if (timeUntilNextDeparture < result)
                        {
                            result = timeUntilNextDeparture;
                        }
                    }
                }

                return result;
            }
        }
        #endregion // clue listing

        #region in-game messaging

        void EnableJourneyUIAtInkLevel()
        {
            EditInkFlag(kDisallowJourneyUI, false);
        }

        /// <summary>
        /// Journey UI shows only between the first and last journey content, with no pass-day
        /// activity and no story flag forbidding it, outside 02:00–06:00, and when the next story
        /// chunk is not today at 10:00 or earlier; even then there must be someone to talk to, a
        /// newspaper or Fogg to attend.
        /// </summary>
        public bool allowJourneyUI
        {
            get
            {
                if (ValueOfInkFlag(kDisallowJourneyUI)) return false;
                if (activeJourney == null) return false;

                bool showAtStart = activeJourney.firstContentShown;
                if (!showAtStart) return false;
                bool showAtEnd = activeJourney.lastContentShown;
                if (showAtEnd) return false;
                bool performedPassDay = activeJourney.performedPassDayActivity;
                if (performedPassDay) return false;

                // Certain hours
                var time = clock.currentTime;
                Time hoursPart = time.hoursPart;
                // e.g. 03:00 falls in this window and hides the UI.
                if (hoursPart < kPlayerMorningHour && hoursPart >= kTimeToForceRoughSleeping)
                {
                    return false;
                }
                else
                {
                    Time timeOfNextStoryChunk = activeJourney.timeOfNextStoryChunk;
                    if (timeOfNextStoryChunk.hoursPart.hours <= 10 && timeOfNextStoryChunk.days == time.days)
                    {
                        return false;
                    }
                }

                // Any one of the three offers is enough.
                return canConverseToday || activeJourney.journey.providesNewspaper || canAttendToFogg;
            }
        }

        #endregion

        #region conversation
        /// <summary>
        /// Talking to Fogg clears the spoken-to mark on every character history. The conversation
        /// tick runs the clock at 45 while talking.
        /// </summary>
        public void ConversationEnterWithFogg(bool talkingToFogg)
        {
            if (talkingToFogg)
            {
                ConversationHistorySpokenToResetRequested();
                activeJourney.haveTalkedToFogg = true;
            }
            else
            {
                activeJourney.haveTalkedToFogg = false;
            }

            state = PlayerState.Conversation;
            clock.PassTimeAtSpeed(45f, ClockLayer.ConversationTick);
        }

        /// <summary>
        /// Cancels the conversation tick, disables the travel menu unless a global override keeps
        /// conversation open, and reschedules the journey clock. The state returns to Travelling
        /// only if it is still Conversation, leaving alone any state the story set meanwhile.
        /// </summary>
        public void ConversationExit()
        {
            clock.CancelTimeCommandForLayer(ClockLayer.ConversationTick);

            if (!GlobalDefines.forceConverseAlwaysAvailable)
            {
                activeJourney.DisableTravelMenu(true);
            }

            RefreshJourneyClock();

            if (state == PlayerState.Conversation)
            {
                state = PlayerState.Travelling;
            }
            DynamicEvent.Raise("PlayerFinishedConversation");
        }

        /// <summary>
        /// Creates and stores an empty history on first request, which is why the read helpers
        /// check HasConversationHistoryWith first.
        /// </summary>
        ConversationHistory ConversationHistoryForCharacter(ICastMember character)
        {
            var history = _conversationHistories.GetOrDefault(character);
            if (history == null)
            {
                history = new ConversationHistory();
                _conversationHistories[character] = history;
            }

            return history;
        }

        bool HasConversationHistoryWith(ICastMember character)
        {
            return _conversationHistories.ContainsKey(character);
        }

        /// <summary>
        /// Returns an empty list rather than creating a history for a character never spoken to.
        /// </summary>
        public ICollection<ConversationTopic> ConversationTopicsUsedWithCharacter(ICastMember character)
        {
            if (HasConversationHistoryWith(character))
            {
                return ConversationHistoryForCharacter(character).usedTopics;
            }
            else
            {
                return new List<ConversationTopic>();
            }
        }

        ICollection<string> ConversationFactsUsedWithCharacter(ICastMember character)
        {
            if (HasConversationHistoryWith(character))
            {
                return ConversationHistoryForCharacter(character).usedFacts;
            }
            else
            {
                return new List<string>();
            }
        }

        public void ConversationPlayedTopicWithCharacter(ConversationTopic topic, ICastMember character)
        {
            ConversationHistoryForCharacter(character).AddUsedTopic(topic);
        }

        public bool ConversationHasPlayedTopicWithCharacter(ConversationTopic topic, ICastMember character)
        {
            return ConversationTopicsUsedWithCharacter(character).Contains(topic);
        }

        public void ConversationPlayedFactWithCharacter(string fact, ICastMember character)
        {
            ConversationHistoryForCharacter(character).AddUsedFact(fact);
        }

        public bool ConversationHasPlayedFactWithCharacter(string fact, ICastMember character)
        {
            return ConversationFactsUsedWithCharacter(character).Contains(fact);
        }

        public void ReenableConversationTopicForCharacter(ConversationTopic topic, ICastMember character)
        {
            ConversationHistoryForCharacter(character).RemoveUsedTopic(topic);
        }

        /// <summary>
        /// Checks existence first so asking does not create an entry.
        /// </summary>
        bool HasSpokenToCharacterAlready(ICastMember character)
        {
            return HasConversationHistoryWith(character) && ConversationHistoryForCharacter(character).hasSpokenTo;
        }

        public void RecordHaveSpokenToCharacter(ICastMember character)
        {
            ConversationHistoryForCharacter(character).hasSpokenTo = true;
        }

        /// <summary>
        /// Clears the marks but keeps used topics, facts and items.
        /// </summary>
        void ConversationHistorySpokenToResetRequested()
        {
            foreach (var history in _conversationHistories.Values)
            {
                history.hasSpokenTo = false;
            }
        }

        public ICollection<ConverseLink> ConversationLinksNotToUse()
        {
            return _conversationLinksNotToBeReused.AsReadOnly();
        }

        public void RecordConversationLinkDoesNotHaveJourney(ConverseLink link)
        {
            _conversationLinksNotToBeReused.Add(link);
        }

        /// <summary>
        /// True for a character with no history.
        /// </summary>
        public bool ItemIsAvailableForUseByNPC(IItem item, ICastMember character)
        {
            return !HasConversationHistoryWith(character) || !ConversationHistoryForCharacter(character).usedItems.Contains(item);
        }

        public void ItemUsedByNPC(IItem item, ICastMember character)
        {
            ConversationHistoryForCharacter(character).AddUsedItem(item);
        }

        void RemoveConversationHistoryForCharacter(ICastMember character)
        {
            _conversationHistories.Remove(character);
        }

        /// <summary>
        /// Arrival drops Fogg's history so his topics can be used again on the next leg.
        /// </summary>
        void RemoveConversationHistoryForFogg()
        {
            _conversationHistories.Remove(conversationData.fogg);
        }

        /// <summary>
        /// On journeys with more than two story sections, days where exactly one of "divisible by
        /// 3" and "divisible by 4" holds are blocked; e.g. days 8 and 9 are blocked, days 10 and 12
        /// are not. Otherwise conversation needs a character not yet spoken to, or Fogg present and
        /// not yet talked to.
        /// </summary>
        public bool canConverseToday
        {
            get
            {
                // Special circumstances: To stop two converse days max on chaotic journeys
                var activeJourney = this.activeJourney;
                if (activeJourney != null && activeJourney.numberOfStorySections > 2)
                {
                    if (dayNumber % 3 == 0 != (dayNumber % 4 == 0))
                    {
                        return false;
                    }
                }

                return converseCharacterData.Count > 0 || !withoutFogg && !activeJourney.haveTalkedToFogg;
            }
        }

        /// <summary>
        /// Characters scheduled for today's clock day that have not been spoken to yet, keyed by
        /// name; null without a journey.
        /// </summary>
        public IDictionary<string, ICastMember> converseCharacterData
        {
            get
            {
                if (activeJourney == null) return null;

                var availableForNewConversation = new Dictionary<string, ICastMember>();
                var castMembersToday = activeJourney.ConverseCharacterDataOnDay((int)clock.currentTime.days);
                if (castMembersToday != null)
                {
                    foreach (var character in castMembersToday.Values)
                    {
                        if (!HasSpokenToCharacterAlready(character))
                        {
                            availableForNewConversation[character.name] = character;
                        }
                    }
                }

                return availableForNewConversation;
            }
        }
        #endregion // conversation

        #region banks

        public bool cityBankDisabled
        {
            get { return _cityBankDisabled; }
        }

        /// <summary>
        /// Last money seen by OnVariableChanged, in whole pounds; used to measure spending.
        /// </summary>
        public MoneyValue lastMoneyObserved { get; set; }

        /// <summary>
        /// Running total of money drops, grown by OnVariableChanged.
        /// </summary>
        public MoneyValue amountSpentOnTrip { get; set; }

        public void DisableBankInCurrentCity()
        {
            _cityBankDisabled = true;
        }

        /// <summary>
        /// Begging is possible only without a working bank and where the city allows it. With no
        /// journeys out it needs less than £500; otherwise it needs that no available ticket costs
        /// less than current money.
        /// </summary>
        public bool canBeg
        {
            get
            {
                if ((currentCity.hasBank && !_cityBankDisabled) || currentCity.cantBeg)
                {
                    return false;
                }

                ICollection<IJourneyInfo> availableJourneys = AvailableJourneysFromCity(currentCity);
                if (availableJourneys.Count == 0)
                {
                    return (money < MoneyValue.ForPounds(500));
                }

                bool haveEnoughMoney = false;
                foreach (var journey in availableJourneys)
                {
                    if (gameData.journeyData.CostOfTicketForJourney(journey) < money)
                    {
                        haveEnoughMoney = true;
                        break;
                    }
                }

                return !haveEnoughMoney;
            }
        }

        /// <summary>
        /// Begging takes 8 hours and banking 2, both on PreStorySkip; StoryTimePassComplete then
        /// picks the bank knot.
        /// </summary>
        public void VisitBank()
        {
            state = PlayerState.BankStory;
            if (canBeg)
            {
                clock.PassTimeForPeriod(kTimeToPassForBegging, 0.5f, ClockLayer.PreStorySkip);
            }
            else
            {
                clock.PassTimeForPeriod(kTimeToPassForBanking, 0.5f, ClockLayer.PreStorySkip);
            }
        }

        /// <summary>
        /// Drops any pending transfer and clears the story's used-bank flag; called both when
        /// leaving and when arriving.
        /// </summary>
        private void ResetBank()
        {
            _bankTimer = kBankReadyForTransfer;
            EditInkFlag("used_bank_at_least_once", false);
        }

        /// <summary>
        /// Funds become ready from midnight of day now plus daysToWait.
        /// </summary>
        public void BeginBankTimer(int daysToWait)
        {
            _bankTimer = Time.ForDays(clock.currentTime.days + daysToWait);
        }

        public bool bankUnused
        {
            get
            {
                return _bankTimer == kBankReadyForTransfer;
            }
        }

        /// <summary>
        /// Ready from the timer's day onward; the negative sentinel never counts. E.g. a timer of
        /// day 7 is ready on day 7 and after.
        /// </summary>
        public bool bankFundsReady
        {
            get
            {
                return _bankTimer.days <= clock.currentTime.days && _bankTimer >= Time.zero;
            }
        }

        bool bankYouMightWantToVisit
        {
            get
            {
                // Worth waiting for when the bank is about to open and either it is unused with
                // under £250 or funds are ready.
                return ((this.bankUnused && money < MoneyValue.ForPounds(250)) || bankFundsReady) && bankIsAboutToOpen;
            }
        }

        private bool isWeekend
        {
            get
            {
                return dayOfWeek == GameData.Constants.Weekday.Saturday ||
                                dayOfWeek == GameData.Constants.Weekday.Sunday;
            }
        }

        /// <summary>
        /// A weekday from 06:00 up to this city's bank opening time.
        /// </summary>
        private bool bankIsAboutToOpen
        {
            get
            {
                Time time = clock.currentTimeOfDay;
                return !isWeekend && time <= GameData.Constants.kBankClosingTime && time < gameData.cities.BankOpeningTimeForCity(currentCity) && time >= kPlayerMorningHour;
            }
        }

        public bool bankIsShut
        {
            get
            {
                Time time = clock.currentTimeOfDay;
                // Shut at weekends, after closing time, or before this city's opening time.
                return isWeekend || time > GameData.Constants.kBankClosingTime || time < gameData.cities.BankOpeningTimeForCity(currentCity);
            }
        }

        public bool bankIsAvailable
        {
            get
            {
                // Open, not disabled by the story, and either ready to pay out or not yet used.
                return !bankIsShut && !_cityBankDisabled && (bankFundsReady || bankUnused);
            }
        }

        public bool bankTransferInProgress
        {
            get
            {
                // A real transfer date lies in the future; the negative sentinel never counts.
                return _bankTimer > Time.zero && !bankFundsReady;
            }
        }

        /// <summary>
        /// Reports the story's funds counter, then resets the timer and sets the used-bank flag.
        /// </summary>
        public void BankFundsCollected()
        {
            DynamicEvent.Raise("PlayerGotFundsFromBank",
                new Dictionary<string, object>
                {
                    { "city", currentCity },
                    { "amount", ValueOfInkCounter("funds") }
                }
            );

            _bankTimer = kBankReadyForTransfer;
            EditInkFlag("used_bank_at_least_once", true);
        }

        /// <summary>
        /// Whole days left on a pending transfer; e.g. a timer of day 7 on day 6 gives 1, and no
        /// transfer gives 0.
        /// </summary>
        public int bankDaysToWait
        {
            get
            {
                if (bankTransferInProgress)
                {
                    int daysDiff = (int)(_bankTimer.days - clock.currentTime.days);
                    return daysDiff;
                }
                else
                {
                    return 0;
                }
            }
        }
        #endregion // banks

        #region sleeping at hotel

        /// <summary>
        /// Set by PassNightInHotel and kept across saves.
        /// </summary>
        public bool usedAHotel { get; set; }

        public bool canStayInHotel
        {
            get
            {
                // Refused after a forced rough night, in cities without a hotel, or when the hotel
                // costs more than current money.
                return !_forcedToSleepRough && currentCity.hasHotel && gameData.journeyData.CostOfHotelInCity(currentCity) <= money;
            }
        }
        #endregion // sleeping in hotel

        #region suitcase inventory management

        public int numberOfSuitcases
        {
            get
            {
                return suitcases.Count;
            }
        }

        /// <summary>
        /// Used as the story's suitcases counter.
        /// </summary>
        public int numberOfNonEmptySuitcases
        {
            get
            {
                var numberOfNonEmptySuitcases = 0;
                foreach (var suitcase in suitcases)
                {
                    if (suitcase.contents.Count > 0) numberOfNonEmptySuitcases++;
                }
                return numberOfNonEmptySuitcases;
            }
        }

        /// <summary>
        /// Each suitcase has 8 slots; each contents entry counts its item's size once, whatever its
        /// quantity; e.g. entries of size 3 and 2 leave 3.
        /// </summary>
        public int SlotsAvailableInSuitcaseAtIndex(int suitcaseIndex)
        {
            var contents = ContentsOfSuitcaseAtIndex(suitcaseIndex);
            var totalSize = 0;
            foreach (var idAndQuantity in contents)
            {
                var item = idAndQuantity.item;
                totalSize += item.stats.size;
            }
            return 8 - totalSize;
        }

        /// <summary>
        /// Also forgets the item as a current-city purchase, then removes the entry from every
        /// suitcase.
        /// </summary>
        public void RemoveInventoryItemCompletely(InventoryItem invItem)
        {
            ReturnItemToMarket(invItem.item);

            foreach (var suitcase in suitcases)
            {
                suitcase.RemoveInventoryItem(invItem);
            }
        }

        private void RemoveItemAtPositionFromSuitcase(SuitcasePosition position, int suitcaseIndex)
        {
            suitcases[suitcaseIndex].RemoveItemAtPosition(position);
        }

        public IList<InventoryItem> ContentsOfSuitcaseAtIndex(int index)
        {
            return suitcases[index].contents;
        }

        private Suitcase AddEmptySuitcase()
        {
            var suitcase = new Suitcase();
            AddSuitcase(suitcase);
            return suitcase;
        }

        public void AddSuitcase(Suitcase suitcase)
        {
            suitcases.Add(suitcase);
        }

        /// <summary>
        /// Adds the suitcase and charges the market's price only when affordable; false otherwise.
        /// </summary>
        public bool BuyAndAddSuitcase(Suitcase suitcase)
        {
            var suitcasePrice = gameData.markets.PriceOfSuitcaseInMarket(currentCity);
            if (money >= suitcasePrice)
            {
                AddSuitcase(suitcase);
                SpendMoney(suitcasePrice);
                return true;
            }
            return false;
        }

        private void RemoveSuitcaseAtIndex(int suitcaseIndex)
        {
            suitcases.RemoveAt(suitcaseIndex);
        }

        private void RemoveSuitcase(Suitcase suitcase)
        {
            suitcases.Remove(suitcase);
        }
        #endregion // suitcase inventory management

        #region carted inventory management

        /// <summary>
        /// Counts the item in the story inventory, then places it in suitcases, opening new ones
        /// for any overflow.
        /// </summary>
        public void ObtainItem(IItem item, int quantity)
        {
            AlterInventory(item, quantity);
            AddItemToNextAvailableSuitcase(item, quantity);
        }

        /// <summary>
        /// Places the whole quantity at the given position, adding the suitcase first if it is new.
        /// A shortfall is only logged; the inventory counter keeps the full quantity.
        /// </summary>
        public void ObtainItem(IItem item, int quantity, Suitcase suitcase, SuitcasePosition position)
        {
            if (!suitcases.Contains(suitcase))
            {
                AddSuitcase(suitcase);
            }

            AlterInventory(item, quantity);

            int amountAdded = suitcase.AddItem(item, quantity, position);
            if (amountAdded != quantity)
            {
                Debug.LogError("Intended to add " + quantity + " items, but could only fit " + amountAdded + ". Position was " + position);
            }
        }

        /// <summary>
        /// Takes one unit off the inventory and from the suitcases, searching from the last
        /// suitcase back.
        /// </summary>
        public void DropItem(IItem item)
        {
            AlterInventory(item, -1);
            RemoveItemFromSuitcase(item, 1);
            DynamicEvent.Raise("PlayerDroppedItem");
        }

        /// <summary>
        /// Takes the quantity off the story count and the entry; an entry left at zero or below is
        /// removed from all suitcases.
        /// </summary>
        public void DropInventoryItem(InventoryItem inventoryItem, int quantity)
        {
            AlterInventory(inventoryItem.item, -1 * quantity);

            inventoryItem.DecreaseQuantity(quantity);
            if (inventoryItem.quantity <= 0)
            {
                RemoveInventoryItemCompletely(inventoryItem);
            }

            DynamicEvent.Raise("PlayerDroppedItem");
        }

        /// <summary>
        /// A unique item is a story flag, set true by any gain and false by any loss; other items
        /// are a counter moved by the quantity. A zero change does nothing and raises no event.
        /// </summary>
        private void AlterInventory(IItem item, int quantity)
        {
            if (quantity == 0)
            {
                return;
            }

            var currentQuantity = CarriedQuantityOfItem(item);
            if (item.uniqueItem)
            {
                var quantityToSet = quantity > 0 ? true : false;
                EditInkFlag(item.name, quantityToSet);
            }
            else
            {
                EditInkCounter(item.name, currentQuantity + quantity);
            }

            DynamicEvent.Raise("PlayerInventoryModified");
        }

        /// <summary>
        /// Set members with a carried quantity above zero, in the set's own order.
        /// </summary>
        public ICollection<IItem> HeldItemsInItemSet(IItemSet itemSet)
        {
            List<IItem> items = new List<IItem>();
            foreach (var itemInSet in itemSet.items)
            {
                if (CarriedQuantityOfItem(itemInSet) > 0)
                {
                    items.Add(itemInSet);
                }
            }
            return items;
        }

        /// <summary>
        /// The story variables hold the authoritative counts; suitcases mirror them through
        /// RefreshSuitcasesNotingAcquisitions.
        /// </summary>
        public int CarriedQuantityOfItem(IItem item)
        {
            if (item.uniqueItem)
            {
                if (ValueOfInkFlag(item.name))
                {
                    return 1;
                }
                else
                {
                    return 0;
                }
            }
            else
            {
                return ValueOfInkCounter(item.name);
            }
        }

        /// <summary>
        /// Raises PlayerDidSellForProfit only when a purchase price is recorded and the sale passes
        /// the strict test.
        /// </summary>
        public void NoteProfitIfProfitableSelling(IItem item, MoneyValue salePrice)
        {
            MoneyValue purchasePrice;
            if (pricesAtWhichItemsWerePurchased.TryGetValue(item, out purchasePrice))
            {
                if (gameData.markets.IsConsideredProfitableBuyingAndSellingItemAtPrice(item, purchasePrice, salePrice, GenerousCriteria.Strict))
                {
                    DynamicEvent.Raise("PlayerDidSellForProfit",
                        new Dictionary<string, object>
                        {
                        { "city", currentCity },
                        { "price", salePrice },
                        { "item", item }
                        });
                }
            }
        }

        /// <summary>
        /// True when no owned suitcase has enough free slots, including when none are owned.
        /// </summary>
        public bool RequireExtraSuitcaseWhenBuyingItem(IItem item)
        {
            for (Int32 suitcaseIndex = 0; suitcaseIndex < numberOfSuitcases; ++suitcaseIndex)
            {
                if (item.stats.size <= SlotsAvailableInSuitcaseAtIndex(suitcaseIndex))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Fills owned suitcases in order, then opens new ones holding up to the item's base
        /// quantity each.
        /// </summary>
        private void AddItemToNextAvailableSuitcase(IItem item, int quantity)
        {
            foreach (var suitcase in suitcases)
            {
                int added = suitcase.AddItem(item, quantity);
                quantity -= added;
            }

            while (quantity > 0)
            {
                int added = AddEmptySuitcase().AddItem(item, Mathf.Min(quantity, item.stats.baseQuantity));
                quantity -= added;
            }
        }

        /// <summary>
        /// Takes from the last suitcase backward; emptied suitcases are removed after the loop so
        /// indices stay valid while iterating.
        /// </summary>
        private void RemoveItemFromSuitcase(IItem item, int quantity)
        {
            List<Suitcase> suitcasesToDelete = new List<Suitcase>();

            for (Int32 suitcaseIndex = numberOfSuitcases - 1; quantity > 0 && suitcaseIndex >= 0; --suitcaseIndex)
            {
                Suitcase suitcase = suitcases[suitcaseIndex];
                var removed = suitcase.RemoveItem(item, quantity);
                quantity -= removed;

                if (suitcase.isEmpty)
                {
                    suitcasesToDelete.Add(suitcase);
                }
            }

            foreach (var suitcase in suitcasesToDelete)
            {
                RemoveSuitcase(suitcase);
            }
        }

        /// <summary>
        /// Does nothing unless some suitcase holds items; the random index may still pick an empty
        /// one.
        /// </summary>
        public void LoseRandomSuitcase()
        {
            if (numberOfNonEmptySuitcases > 0)
            {
                int index = Utils.Random.RandomInt(numberOfSuitcases);
                LoseSuitcaseAtIndex(index);
                DynamicEvent.Raise("PlayerDidLoseSuitcase");
            }

        }

        /// <summary>
        /// Removes suitcases from the end until no non-empty one remains.
        /// </summary>
        public void LoseAllSuitcases()
        {
            while (numberOfNonEmptySuitcases >= 1)
            {
                LoseSuitcaseAtIndex(numberOfSuitcases - 1);
            }

            DynamicEvent.Raise("PlayerDidLoseAllSuitcases");
        }

        /// <summary>
        /// Inventory counts drop before the suitcase is removed, so story and suitcases stay in
        /// agreement.
        /// </summary>
        private void LoseSuitcaseAtIndex(int index)
        {
            // Remove quantities from inventory
            foreach (var item in ContentsOfSuitcaseAtIndex(index))
            {
                AlterInventory(item.item, -item.quantity);
            }

            RemoveSuitcaseAtIndex(index);
        }

        /// <summary>
        /// Drops every empty suitcase but keeps one if that would leave none; e.g. [empty, A,
        /// empty] becomes [A] and [empty, empty] keeps the first.
        /// </summary>
        public void RemoveEmptySuitcases()
        {
            // Find suitcases without items
            IList<Suitcase> suitcasesEmpty = suitcases.Where(suitcase => suitcase.isEmpty).ToList();

            // Don't keep empty cases first...
            suitcases = suitcases.Except(suitcasesEmpty).ToList();

            // But then keep one.
            if (suitcases.Count == 0 && suitcasesEmpty.Count > 0)
            {
                suitcases.Add(suitcasesEmpty.First());
            }
        }

        /// <summary>
        /// Brings suitcases in line with the story's counts item by item: surplus suitcase contents
        /// are removed, missing ones are added and, when reportAcquisitions is true, first offered
        /// to NoteGainOfItem.
        /// </summary>
        public void RefreshSuitcasesNotingAcquisitions(bool reportAcquisitions)
        {
            foreach (var item in GameData.Static.items.allItems)
            {
                int inventoryQuantity = CarriedQuantityOfItem(item);
                int suitcaseQuantity = QuantityOfItemInSuitcases(item);

                if (suitcaseQuantity > inventoryQuantity)
                {
                    RemoveItemFromSuitcase(item, suitcaseQuantity - inventoryQuantity);
                }
                else if (suitcaseQuantity < inventoryQuantity)
                {
                    if (reportAcquisitions)
                    {
                        NoteGainOfItem(item);
                    }
                    AddItemToNextAvailableSuitcase(item, inventoryQuantity - suitcaseQuantity);
                }
            }
        }

        private int QuantityOfItemInSuitcases(IItem item)
        {
            int quantity = 0;
            foreach (var suitcase in suitcases)
            {
                foreach (var inventoryItem in suitcase.contents)
                {
                    if (inventoryItem.item == item)
                    {
                        quantity += inventoryItem.quantity;
                    }
                }
            }
            return quantity;
        }
        #endregion // inventory management

        #region health

        public void AlterHealthBy(int delta)
        {
            // e.g. 3900 plus 150 stops at 4000, and 300 minus 400 stops at 0.
            int healthToSet = Math.Max(Math.Min(delta + ValueOfInkCounter("health"), kMaxExactHealth), 0);
            EditInkCounter("health", healthToSet);
        }

        public int HealthFromInkHealth(int health)
        {
            // Converts exact health to 0..100; e.g. 1150 gives 28.75, rounded to 29.
            return (int)Mathf.Min(Mathf.Round(100 * health / (float)kMaxExactHealth), 100);
        }

        public int InkHealthFromHealth(int health)
        {
            // Converts 0..100 to exact health; e.g. 50 gives 2000.
            return (int)Mathf.Min(Mathf.Round(kMaxExactHealth * health / 100f), (float)kMaxExactHealth);
        }

        public int healthInInk
        {
            get
            {
                return ValueOfInkCounter("health");
            }

            set
            {
                EditInkCounter("health", value);
            }
        }

        public int health
        {
            get
            {
                return HealthFromInkHealth(healthInInk);
            }

            set
            {
                healthInInk = InkHealthFromHealth(value);
            }
        }
        #endregion // luggage

        #region status

        public bool withoutFogg
        {
            get
            {
                // Read straight from the story flag.
                return ValueOfInkFlag("withoutfogg");
            }
        }

        public void SetWithoutFoggTo(bool foggLost)
        {
            EditInkFlag("withoutfogg", foggLost);
        }

        public bool haveDied
        {
            get
            {
                // Read straight from the story flag.
                return ValueOfInkFlag("youre_dead");
            }
        }
        #endregion // status

        #region in-game money

        /// <summary>
        /// Kept in the story's money counter in pence; setting clamps at zero and also updates the
        /// shared cash value. E.g. spending £50 from £30 leaves 0.
        /// </summary>
        public MoneyValue money
        {
            get
            {
                return MoneyValue.ForPence(ValueOfInkCounter("money"));
            }

            private set
            {
                int newAmount = Math.Max((int)value.pence, 0);

                EditInkCounter("money", newAmount);
                gameData.money.SetCurrentAvailableCash(value);
            }
        }

        public void SpendMoney(MoneyValue money)
        {
            // Negative results are clamped to zero by the setter.
            this.money -= money;
        }

        public void GainMoney(MoneyValue money)
        {
            this.money += money;
        }

        public void SetMoney(MoneyValue money)
        {
            this.money = money;
        }
        #endregion // in-game money

        #region tension

        /// <summary>
        /// Reads the counter as two packed numbers, thousands and remainder; e.g. 3002 gives 2 over
        /// (2 + 3), which is 0.4.
        /// </summary>
        public float tensionAsFraction
        {
            get
            {
                float tension = ValueOfInkCounter("tension");
                float numerator = tension % 1000;
                float denominator1 = Mathf.Floor(tension / 1000);
                return numerator / (numerator + denominator1);
            }
        }
        #endregion

        #region ink flag and counter utility functions

        public bool ValueOfInkFlag(string flagName)
        {
            // A missing variable reads as false.
            var variable = story.state.GetVariable(flagName);
            return variable != null && Utils.Convert.ChangeType<bool>(variable);
        }

        public int ValueOfInkCounter(string counterName)
        {
            // Accepts int or long values; a missing variable reads as 0.
            var variable = story.state.GetVariable(counterName);
            if (variable != null)
            {
                if (variable is int)
                {
                    return (int)variable;
                }
                else
                {
                    return (int)((long)variable);
                }
            }
            return 0;
        }

        public void EditInkFlag(string flagName, bool newValue)
        {
            story.state.SetVariable(flagName, newValue);
        }

        /// <summary>
        /// Moves a counter by offset without going below minimumValue; e.g. 3 with offset -5 and
        /// minimum 0 gives 0.
        /// </summary>
        public void AlterInkCounter(string flagName, int offset, int minimumValue)
        {
            int toSet = Math.Max(minimumValue, ValueOfInkCounter(flagName) + offset);
            EditInkCounter(flagName, toSet);
        }

        public void EditInkCounter(string counterName, int newValue)
        {
            story.state.SetVariable(counterName, newValue);
        }

        /// <summary>
        /// Turns story changes of health and money into events. For money, whole pounds are floored
        /// from pence, and any drop since lastMoneyObserved adds to amountSpentOnTrip; e.g. £120 to
        /// £95 adds £25, while a gain adds nothing.
        /// </summary>
        public void OnVariableChanged(string variableName, object newValue)
        {
            if (variableName == "health")
            {
                var healthExact = Utils.Convert.ChangeType<int>(newValue);
                var health = HealthFromInkHealth(healthExact);
                DynamicEvent.Raise("PlayerHealthChangedTo",
                    new Dictionary<string, object>
                    {
                        { "health", health },
                        { "healthExact", healthExact }
                    });
            }
            else if (variableName == "money")
            {
                var pounds = (int)Mathf.Floor(Utils.Convert.ChangeType<int>(newValue) / (float)MoneyValue.pencePerPound);
                gameData.money.SetCurrentAvailableCash(MoneyValue.ForPounds(pounds));

                DynamicEvent.Raise("PlayerMoneyChangedTo",
                    new Dictionary<string, object>
                    {
                        { "money", newValue },
                        { "pounds", pounds }
                    });

                amountSpentOnTrip += MoneyValue.ForPounds(Mathf.Max((int)lastMoneyObserved.pounds - pounds, 0));

                lastMoneyObserved = MoneyValue.ForPounds(pounds);
            }
        }
        #endregion // ink flag and counter utility functions

        #endregion // Ink 2.0

        /// <summary>
        /// Event names paired with their handlers, so UnregisterGameEvents can remove them.
        /// </summary>
        IList<Pair<string, EventHandler<DynamicEvent.Args>>> _eventHandlers = new List<Pair<string, EventHandler<DynamicEvent.Args>>>();
        /// <summary>
        /// Reused by visibleJourneysWorldwide on each read, together with the set below.
        /// </summary>
        HashSet<IJourneyInfo> _cachedVisibleJourneysWorldwide = new HashSet<IJourneyInfo>();
        HashSet<string> _knownJourneySets = new HashSet<string>();

        #region IPlayer
        /// <summary>
        /// Connecting phrases NoteGainOfItem picks from at random.
        /// </summary>
        private static readonly IList<string> ifWeDontFindAUseForTextOptions = new List<string>()
        {
            ", if we don't find a use for",
            ", should we decide to sell"
        }.AsReadOnly();
        /// <summary>
        /// Start of the morning: journeys can leave and the bank and UI checks open from here.
        /// </summary>
        private static readonly Time kPlayerMorningHour = Time.ForHours(6);
        /// <summary>
        /// Start of the small-hours window in which rough sleeping is forced.
        /// </summary>
        private static readonly Time kTimeToForceRoughSleeping = Time.ForHours(2);
        private static readonly Time kTimeToPassForExploreContent = Time.ForHours(4);
        private static readonly Time kTimeToPassForBegging = Time.ForHours(8);
        private static readonly Time kTimeToPassForBanking = Time.ForHours(2);
        /// <summary>
        /// Sentinel meaning no bank transfer pending; bankFundsReady rejects it because it is
        /// negative.
        /// </summary>
        private static readonly Time kBankReadyForTransfer = Time.ForDays(-100);

        #region player dot

        /// <summary>
        /// Null when no globe view exists.
        /// </summary>
        public PlayerDot playerDot
        {
            get
            {
                if (GameViews.Static.globeView == null)
                {
                    return null;
                }
                return GameViews.Static.globeView.player;
            }
        }

        #endregion // player dot

        #region text

        /// <summary>
        /// e.g. "In Paris on day 3 at " followed by the time in words; with neither city nor
        /// journey the text starts at " on day".
        /// </summary>
        public string descriptionOfSituation
        {
            get
            {
                ICityInfo city = currentCity;
                IActiveJourney journey = _activeJourney;

                Time time = clock.currentTime;
                int day = (int)time.days;
                string timeString = TextGen.Calendar.TimeInWordsForTime(time.hoursPart);
                string locationString = null;

                if (city != null)
                {
                    locationString = "In " + city.displayName;
                }
                else if (journey != null)
                {
                    locationString = "Travelling by " + journey.journey.routeName;
                }

                locationString += " on day " + day + " at " + timeString;
                return locationString;
            }
        }

        #endregion

        public string playerName
        {
            get
            {
                return game.store.userDisplayName;
            }
        }

        /// <summary>
        /// Passes straight through to the player dot.
        /// </summary>
        public bool focussed
        {

            get
            {
                return playerDot.focussed;
            }

            set
            {
                playerDot.focussed = value;
            }
        }

        /// <summary>
        /// Initialised at declaration, so Awake can register listeners on it.
        /// </summary>
        private DynamicEventHelper _eventHelper = new DynamicEventHelper();
        #endregion
    }
}
