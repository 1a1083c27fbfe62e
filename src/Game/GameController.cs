/*
 * Drives one game scene as its central coordinator. On the first Update it loads a saved trip or
 * starts a new one, then subscribes to named DynamicEvent messages from the player, globe, camera
 * and views. It answers each message by showing or hiding views, opening stories and moving the
 * camera. Views, game and player are reached through static accessors that re-read shared
 * singletons on every use, so this component holds little state of its own: reload flags, a
 * pending-action queue, a route-demonstration flag and the last analytics screen name. A
 * frame-driven queue of delayed actions lets steps run on a timer or wait for a blocking view to
 * close. Each frame also re-derives 2D layer visibility and the analytics screen name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using GameData;
using GameViews;
using GameViews.Story;
using GameResources.Conversation;
using GameResources.MapData;
using Game.Player;
using GameViews.Globe;
using GameViews.Converse;
using GameData.Multiplayer;
using GameViews.InfoCard;
using Parse;

namespace Game
{
    public class GameController : MonoBehaviour
    {
        /// <summary>
        /// Flags for the next scene load. Being static, the value survives the scene reload that
        /// destroys this component, which is how ReloadGame passes options to SetupGame and
        /// BeginPrologue in the new instance. Those methods clear each flag once they act on it, so
        /// it does not also apply to later reloads.
        /// </summary>
        private static ReloadFlags s_reloadFlags;

        /// <summary>
        /// Starts true so the first Update after the scene loads runs SetupGame. SetupGame clears
        /// it before doing anything else, so a failure partway through setup is not retried on the
        /// next frame.
        /// </summary>
        public bool gameRequiresInitialisation
        {
            get;
            private set;
        } = true;

        #region Lifecycle

        /// <summary>
        /// The save is deleted before the scene reload because SetupGame in the fresh scene tries
        /// Load first and only sets up a new trip when loading does not succeed.
        /// </summary>
        public void RestartGame(ReloadFlags reloadFlags = ReloadFlags.None)
        {
            game.DeleteSave();
            ReloadGame(reloadFlags);
        }

        public void ReloadGame(ReloadFlags reloadFlags = ReloadFlags.None)
        {
            // Random seed flags are acted on now, against the current game data, and cleared so
            // they are not stored in s_reloadFlags; only the remaining flags travel across the
            // reload. If both seed flags are set, the seed is advanced first and its index is then
            // reset to zero.
            if (reloadFlags.HasFlags(ReloadFlags.IncrementRandomSeed))
            {
                reloadFlags = reloadFlags.ClearFlags(ReloadFlags.IncrementRandomSeed);
                gameData.random.StartNewSeed();
            }

            if (reloadFlags.HasFlags(ReloadFlags.ResetRandomSeed))
            {
                reloadFlags = reloadFlags.ClearFlags(ReloadFlags.ResetRandomSeed);
                gameData.random.seedIndex = 0; // reset seed index
            }

            s_reloadFlags = reloadFlags;
            // Loading the scene destroys this component, which runs OnDestroy to remove listeners
            // and drop queued timers; a new instance then sets the game up on its first Update.
            UnityEngine.SceneManagement.SceneManager.LoadScene("Game");
        }

        public void ExitGame()
        {
            Application.Quit();
        }

        private void Awake()
        {
            Awake_Views();
        }

        /// <summary>
        /// DynamicEvent is reached through static calls, so its listeners are not tied to this
        /// object's lifetime and leftover handlers would keep calling into a destroyed controller
        /// after a reload. Timers are cleared so actions queued in this scene cannot run
        /// afterwards.
        /// </summary>
        private void OnDestroy()
        {
            OnDestroy_Views();
            OnDestroy_EventResponses();

            ClearTimers();
        }

        private void Start()
        {
        }

        private void Update()
        {
            // Timers advance before setup on each frame, so an action that SetupGame queues, even
            // with zero delay, first runs on the next frame.
            UpdateTimersAndPendingActions();
            if (gameRequiresInitialisation)
            {
                SetupGame();
            }
            // View refresh runs last so visibility and the analytics screen name reflect anything
            // the timers or setup changed this frame.
            Update_Views();
        }

        #endregion
        #region  View management

        private void ShowSettingsCog()
        {
            settingsView.showSettingsCog = true;
        }

        private void HideSettingsCog()
        {
            settingsView.showSettingsCog = false;
        }

        /// <summary>
        /// The button is suppressed while the player is in London or while the clock reads under
        /// 2*30 = 60 hours. In that case it is hidden if currently shown and otherwise left as it
        /// is; it is switched on only outside those conditions. For example, arriving in a
        /// non-London city at hour 75 shows it, while a call at hour 40 leaves it hidden.
        /// </summary>
        private void ShowOverviewButton()
        {
            if ((player.currentCity != null && player.currentCity.isLondon) || clock.currentTime.hours < 2*30) {
                if (overviewView.showOverviewButton) {
                    HideOverviewButton();
                    return;
                }
            }
            else {
                overviewView.showOverviewButton = true;
            }
        }

        private void HideOverviewButton()
        {
            overviewView.showOverviewButton = false;
        }

        private void ShowScreenshotButton()
        {
            screenshotView.showScreenshotButton = true;
        }

        private void HideScreenshotButton()
        {
            screenshotView.showScreenshotButton = false;
        }

        /// <summary>
        /// Runs once per scene from Update. Store validation starts whether or not a load is
        /// attempted. A saved game is resumed when loading succeeds; otherwise, or when
        /// Constants.kSkipLoad is set, a new trip is set up.
        /// </summary>
        private void SetupGame()
        {
            gameRequiresInitialisation = false;

            bool shouldAttemptLoad = true;
            bool loaded = false;

            if (Constants.kSkipLoad)
            {
                shouldAttemptLoad = false;
            }

            var g = game;
            g.store.InitAndBeginValidation();
            if (shouldAttemptLoad)
            {
                if (g.Load())
                {
                    loaded = true;
                }
            }

            if (!loaded)
            {
                g.SetupNewTrip();
            }

            // DisableMultiplayerUploads is consumed here: it is applied to the game and then
            // cleared from the static flags, so it affects only this one reload.
            if (s_reloadFlags.HasFlags (ReloadFlags.DisableMultiplayerUploads))
            {
                g.DisableMultiplayerUploads();
                s_reloadFlags = s_reloadFlags.ClearFlags(ReloadFlags.DisableMultiplayerUploads);
            }

            // Listeners are registered before GameSetupComplete is raised, so anything reacting to
            // that event can already raise events this controller answers.
            SetUpGameEvents();
        
            DynamicEvent.Raise("GameSetupComplete");

            // The prologue and loaded branches are independent checks, so a loaded game whose
            // prologue is still active runs both.
            if (g.prologueActive)
            {
                BeginPrologue();
            }
            // A resumed game does not pass through the prologue's reveal of the UI, so the clock,
            // settings cog, camera controls, navigation bar, overview and screenshot buttons and
            // the music are brought up here directly, with the music playhead randomised. Journeys
            // are highlighted only when the player has a current city.
            if (loaded)
            {
                ShowClockView();
                ShowSettingsCog();
                ShowCameraControls();
                ShowBottomNavView();
                ShowOverviewButton();
                ShowScreenshotButton();
                g.gameAudio.musicController.StartMusic();
                g.gameAudio.musicController.RandomisePlayhead();
                if (player.currentCity != null)
                {
                    globeController.HighlightAvailableJourneysAndDestinations();
                }
            }

            // With Constants.kSkipLondonInto the clock view is shown even for a new game.
            if (Constants.kSkipLondonInto)
            {
                ShowClockView();
            }
        }

        private void ChooseCity(ICityInfo city)
        {
            RefreshCloudView();
            RefreshInfoCardView();
        }

        /// <summary>
        /// A queued action and its remaining delay. Being a struct, a copy read from the list
        /// cannot update the stored entry, so UpdateTimersAndPendingActions writes a replacement
        /// entry back instead of decrementing the delay in place.
        /// </summary>
        private struct PendingAction
        {
            public Action action;
            public Utils.Time delay;

            public PendingAction(Action action, Utils.Time delay)
            {
                this.action = action;
                this.delay = delay;
            }
        }

        /// <summary>
        /// Queue shared by AddTimer, AddPendingAction and the per-frame update. Several methods
        /// re-add themselves here every frame until a blocking view closes, so such a step is
        /// re-created on each retry rather than waiting as one entry.
        /// </summary>
        private IList<PendingAction> _pendingActions = new List<PendingAction>();

        private void AddTimer(Action action, Utils.Time delay)
        {
            _pendingActions.Add(new PendingAction(action, delay));
        }

        /// <summary>
        /// The action runs during a later frame update that processes the queue, never immediately.
        /// Callers use this to retry a step after views have had a chance to change.
        /// </summary>
        private void AddPendingAction(Action action)
        {
            AddTimer(action, Utils.Time.zero);
        }

        private void ClearTimers()
        {
            _pendingActions.Clear();
        }

        /// <summary>
        /// Advances and fires queued actions once per frame. The count is taken at the start, so
        /// actions added while this method runs, including ones that re-queue themselves, wait at
        /// least until the next frame; this keeps the retry loops from spinning within a single
        /// frame.
        /// </summary>
        private void UpdateTimersAndPendingActions()
        {
            int count = _pendingActions.Count;

            for (int i = 0; i < count; ++i)
            {
                var pa = _pendingActions[i];
                // Remaining delay drops by the frame time and is clamped at zero. For example, a
                // one-second timer with a frame time of 0.02 seconds reaches zero on its 50th
                // update and fires on that update.
                _pendingActions[i] = new PendingAction(pa.action, Utils.Time.Max(pa.delay - Utils.Time.deltaTime, Utils.Time.zero));
            }

            var actionsToPerform = new List<Action>();
            var removeIndices = new List<int>();

            // Due entries are collected first and removed before any action runs, so an action
            // that inspects or adds to the queue never sees entries that are already being fired.
            for (int i = 0; i < count; ++i)
            {
                var pa = _pendingActions[i];
                if (pa.delay <= Utils.Time.zero)
                {
                    actionsToPerform.Add(pa.action);
                    removeIndices.Add(i);
                }
            }

            // Indices are removed from highest to lowest so each removal does not shift the
            // positions still to be removed. For due indices 1 and 3, index 3 goes first and index
            // 1 still points at the right entry.
            for (int i = removeIndices.Count -1; i >= 0; --i)
            {
                _pendingActions.RemoveAt(removeIndices[i]);
            }

            // Actions run in the order they were queued, and every entry that became due on this
            // update fires on this update.
            foreach (var action in actionsToPerform)
            {
                action();
            }
        }

        #endregion
        #region Convenience

        /// <summary>
        /// The game data, game and player are looked up through static singletons on each access,
        /// so this component keeps no references of its own.
        /// </summary>
        private GameData.IGameData gameData
        {
            get { return GameData.Static.gameData; }
        }

        private global::Game.IGame game
        {
            get { return global::Game.Static.game; }
        }

        private global::Game.Player.IPlayer player
        {
            get { return global::Game.Static.player; }
        }
        #endregion
        #region Event handling
        /// <summary>
        /// Each listener maps a named DynamicEvent to a handler, discards the event source and
        /// passes args.data only to handlers that need a payload. The link is purely by string, and
        /// several event names differ from their handler names, so renaming either side breaks the
        /// connection with no compile error. All registrations go through _eventHelper so
        /// OnDestroy_EventResponses can remove them together.
        /// </summary>
        public void SetUpGameEvents()
        {
            {
                System.EventHandler<DynamicEvent.Args> action = (source, args) => PlayerReadyForStory(args.data);
                _eventHelper.AddListener("PlayerReadyForStory", action);
            }
            {
                System.EventHandler<DynamicEvent.Args> action = (source, args) => PlayerJourneyStoryPoint();
                _eventHelper.AddListener("PlayerJourneyStoryPoint", action);
            }
            {
                System.EventHandler<DynamicEvent.Args> action = (source, args) => PlayerFinishedJourneyTimeSegment();
                _eventHelper.AddListener("PlayerFinishedIntermediateJourneyTimeSegment", action);
            }
            {
                System.EventHandler<DynamicEvent.Args> action = (source, args) => PlayerArrivedAtCity();
                _eventHelper.AddListener("PlayerArrivedAtCity", action);
            }
            {
                System.EventHandler<DynamicEvent.Args> action = (source, args) => PlayerJourneyAvailabilityChanged();
                _eventHelper.AddListener("PlayerJourneyAvailabilityChanged", action);
            }
            {
                System.EventHandler<DynamicEvent.Args> action = (source, args) => PlayerDidBribe();
                _eventHelper.AddListener("PlayerDidBribe", action);
            }
            {
                System.EventHandler<DynamicEvent.Args> action = (source, args) => StoryRequestedShowClockUI();
                _eventHelper.AddListener("StoryRequestedShowClockUI", action);
            }
            {
                System.EventHandler<DynamicEvent.Args> action = (source, args) => InfoCardChoseEmbarkOnJourney(args.data);
                _eventHelper.AddListener("InfoCardChoseEmbarkOnJourney", action);
            }
            {
                System.EventHandler<DynamicEvent.Args> action = (source, args) => DepartureViewControllerRequestedOpenLuggage();
                _eventHelper.AddListener("DepartureViewControllerRequestedOpenLuggage", action);
            }
            {
                System.EventHandler<DynamicEvent.Args> action = (source, args) => DepartureViewControllerRequestedClose();
                _eventHelper.AddListener("DepartureViewControllerRequestedClose", action);
            }
            {
                System.EventHandler<DynamicEvent.Args> action = (source, args) => PlayerChangedTransport();
                _eventHelper.AddListener("PlayerChangedTransport", action);
            }
            {
                System.EventHandler<DynamicEvent.Args> action = (source, args) => CameraDidZoomInOnObject(args.data);
                _eventHelper.AddListener("CameraDidZoomInOnObject", action);
            }
            {
                System.EventHandler<DynamicEvent.Args> action = (source, args) => CameraDidZoomOutFromObject(args.data);
                _eventHelper.AddListener("CameraDidZoomOutFromObject", action);
            }
            {
                System.EventHandler<DynamicEvent.Args> action = (source, args) => CameraWillZoomInOnObject(args.data);
                _eventHelper.AddListener("CameraWillZoomInOnObject", action);
            }
            {
                System.EventHandler<DynamicEvent.Args> action = (source, args) => CameraWillZoomOutFromObject(args.data);
                _eventHelper.AddListener("CameraWillZoomOutFromObject", action);
            }
            {
                System.EventHandler<DynamicEvent.Args> action = (source, args) => CameraWillTravelTrackObject(args.data);
                _eventHelper.AddListener("CameraWillTravelTrackObject", action);
            }
            {
                System.EventHandler<DynamicEvent.Args> action = (source, args) => CameraLostTravelTracking(args.data);
                _eventHelper.AddListener("CameraLostTravelTracking", action);
            }
            {
                System.EventHandler<DynamicEvent.Args> action = (source, args) => GlobeSelectedCity(args.data);
                _eventHelper.AddListener("GlobeSelectedCity", action);
            }
            {
                System.EventHandler<DynamicEvent.Args> action = (source, args) => GlobeRouteDemonstrationDidBegin();
                _eventHelper.AddListener("GlobeRouteDemonstrationDidBegin", action);
            }
            {
                System.EventHandler<DynamicEvent.Args> action = (source, args) => GlobeRouteDemonstrationDidComplete();
                _eventHelper.AddListener("GlobeRouteDemonstrationDidComplete", action);
            }
            {
                System.EventHandler<DynamicEvent.Args> action = (source, args) => MarketRequestedClose();
                _eventHelper.AddListener("MarketRequestedClose", action);
            }
            {
                System.EventHandler<DynamicEvent.Args> action = (source, args) => BottomNavLuggageChosen();
                _eventHelper.AddListener("BottomNavLuggageChosen", action);
            }
            {
                System.EventHandler<DynamicEvent.Args> action = (source, args) => LuggageRequestedClose();
                _eventHelper.AddListener("LuggageViewControllerRequestedClose", action);
            }
            {
                System.EventHandler<DynamicEvent.Args> action = (source, args) => CityMenuMarketChosen();
                _eventHelper.AddListener("CityMenuMarketChosen", action);
            }
            {
                System.EventHandler<DynamicEvent.Args> action = (source, args) => CityMenuHotelChosen();
                _eventHelper.AddListener("CityMenuHotelChosen", action);
            }
            {
                System.EventHandler<DynamicEvent.Args> action = (source, args) => CityMenuExploreChosen();
                _eventHelper.AddListener("CityMenuExploreChosen", action);
            }
            {
                System.EventHandler<DynamicEvent.Args> action = (source, args) => CityMenuBankChosen();
                _eventHelper.AddListener("CityMenuBankChosen", action);
            }
            {
                System.EventHandler<DynamicEvent.Args> action = (source, args) => TravelMenuNewspaperChosen();
                _eventHelper.AddListener("TravelMenuNewspaperChosen", action);
            }
            {
                System.EventHandler<DynamicEvent.Args> action = (source, args) => TravelMenuAttendToFoggChosen();
                _eventHelper.AddListener("TravelMenuAttendToFoggChosen", action);
            }
            {
                System.EventHandler<DynamicEvent.Args> action = (source, args) => TravelMenuConverseChosen();
                _eventHelper.AddListener("TravelMenuConverseChosen", action);
            }
            {
                System.EventHandler<DynamicEvent.Args> action = (source, args) => ConverseRequestedExit();
                _eventHelper.AddListener("ConverseViewControllerRequestedExit", action);
            }
            {
                // The restart after the player's death in a story arrives under the travel menu's
                // event name.
                System.EventHandler<DynamicEvent.Args> action = (source, args) => StoryIndicatedPlayerDiedAndRequestedRestart();
                _eventHelper.AddListener("TravelMenuRequestedPostDeathRestart", action);
            }
            {
                System.EventHandler<DynamicEvent.Args> action = (source, args) => OverviewViewControllerRequestsClose();
                _eventHelper.AddListener("OverviewViewControllerRequestsClose", action);
            }
            {
                System.EventHandler<DynamicEvent.Args> action = (source, args) => GameMenuRequestedClose();
                _eventHelper.AddListener("GameMenuRequestedClose", action);
            }
            {
                System.EventHandler<DynamicEvent.Args> action = (source, args) => GameMenuRequestedGameReset();
                _eventHelper.AddListener("GameMenuRequestedGameReset", action);
            }
            {
                System.EventHandler<DynamicEvent.Args> action = (source, args) => GameMenuRequestedCredits();
                _eventHelper.AddListener("GameMenuRequestedCredits", action);
            }
            {
                System.EventHandler<DynamicEvent.Args> action = (source, args) => CreditsRequestedClose();
                _eventHelper.AddListener("CreditsRequestedClose", action);
            }
            {
                System.EventHandler<DynamicEvent.Args> action = (source, args) => GlobeMultiplayerGhostSelectionChanged();
                _eventHelper.AddListener("GlobeMultiplayerGhostSelectionChanged", action);
            }
            {
                System.EventHandler<DynamicEvent.Args> action = (source, args) => GlobeMultiplayerPlayerClickedOnGhostView();
                _eventHelper.AddListener("GlobeMultiplayerPlayerClickedOnGhostView", action);
            }
            {
                System.EventHandler<DynamicEvent.Args> action = (source, args) => InfoCardTappedOfflineSavedGhost(args.data);
                _eventHelper.AddListener("InfoCardTappedOfflineSavedGhost", action);
            }
        }

        /// <summary>
        /// Removes only the listeners registered through _eventHelper; the two story view listeners
        /// added in Awake_Views are removed separately in OnDestroy_Views.
        /// </summary>
        private void OnDestroy_EventResponses()
        {
            _eventHelper.RemoveAllListeners();
        }

        #region Event response implementation

        private void CityMenuMarketChosen()
        {
            ShowMarket();
        }

        private void MarketRequestedClose()
        {
            HideMarket();
        }

        /// <summary>
        /// Toggles on whether the combined market and luggage view is shown, so the luggage button
        /// also closes the market when the market is open.
        /// </summary>
        private void BottomNavLuggageChosen()
        {
            if (marketAndLuggageView.isShown)
            {
                HideLuggage();
            }
            else
            {
                ShowLuggage();
            }
        }

        private void LuggageRequestedClose()
        {
            HideLuggage();
        }

        private void PlayerChangedTransport()
        {
            RefreshCloudView();
        }

        private void CityMenuExploreChosen()
        {
            player.ExploreInCity();
        }

        private void CityMenuBankChosen()
        {
            player.VisitBank();
        }

        /// <summary>
        /// The overview button is hidden for the length of a conversation and restored by
        /// ConverseRequestedExit through ShowOverviewButton, whose London and hour rules still
        /// decide whether it actually reappears.
        /// </summary>
        private void TravelMenuConverseChosen()
        {
            HideOverviewButton();
            ShowConverse();
        }

        private void ConverseRequestedExit()
        {
            HideConverse();
            ShowOverviewButton();
        }

        /// <summary>
        /// Ignored while any story is loaded, so the newspaper never replaces a story in progress.
        /// </summary>
        private void TravelMenuNewspaperChosen()
        {
            if (!storyIsInProgress)
            {
                OpenStory("read_newspaper", StoryType.EnRouteNewspaper);
            }
        }

        private void TravelMenuAttendToFoggChosen()
        {
            AttendToFogg();
        }

        /// <summary>
        /// Both this and the game menu's reset request delete the save before reloading.
        /// </summary>
        private void StoryIndicatedPlayerDiedAndRequestedRestart()
        {
            RestartGame();
        }

        // These handlers will be called from events raised by player.

        private void PlayerReadyForStory(IDictionary<string, object> userData)
        {
            // Both payload entries are read with unchecked casts, so the raiser must supply a
            // string under "knot" and a StoryType under "context", or the cast throws. Explore
            // stories go through ExporeCityWithKnot so newly discovered routes are demonstrated
            // before the story opens.
            string knot = (string)userData["knot"];
            StoryType context = (StoryType)userData["context"];
            if (context == StoryType.Explore) {
                ExporeCityWithKnot(knot);
            }
            else {
                OpenStory(knot, context);
            }
        }

        /// <summary>
        /// A story that becomes pending en route only opens while the player is focussed. Otherwise
        /// ShowUIForMapObject opens it later, when the camera tracks the player dot and marks it
        /// focussed.
        /// </summary>
        private void PlayerJourneyStoryPoint()
        {
            if (player.focussed)
            {
                OpenAnyPendingStory();
            }
        }

        private void PlayerFinishedJourneyTimeSegment()
        {
            ContinuePlayerJourneyWhenViewControllersComplete();
        }

        private void PlayerArrivedAtCity()
        {
            CityArrivalSequence();
            if (player.dayNumber > 1) {  // Kludge fix: skip showing overview if arriving for first time.
                ShowOverviewButton();
            }
        }

        private void StoryRequestedShowClockUI()
        {
            ShowClockView();
        }

        private void CityMenuHotelChosen()
        {
            player.PassNightInHotel();
        }

        /// <summary>
        /// The payload's "city" entry is cast unchecked to ICityInfo.
        /// </summary>
        private void GlobeSelectedCity(IDictionary<string, object> userData)
        {
            var city = (ICityInfo)userData["city"];
            ChooseCity(city);
        }

        private bool globeRouteDemonstrationInProgress
        {
            get { return _globeRouteDemonstrationInProgress; }
        }

        /// <summary>
        /// Set between the begin and complete events of a globe route demonstration; the camera
        /// controls and overview button stay hidden for that span.
        /// </summary>
        private bool _globeRouteDemonstrationInProgress;

        private void GlobeRouteDemonstrationDidBegin()
        {
            _globeRouteDemonstrationInProgress = true;
            HideCameraControls();
            HideOverviewButton();
        }

        private void GlobeRouteDemonstrationDidComplete()
        {
            _globeRouteDemonstrationInProgress = false;
            ShowCameraControls();
            ShowOverviewButton();

            // We've been preventing the route appearance from updating because it would
            // have screwed up the fly-around sequences, so we have to update it now.
            globeController.MarkJourneyAppearanceDirty();
        }

        /// <summary>
        /// A change in available journeys affects three things: which departure card the info card
        /// shows, how routes are drawn on the globe, and the player's calculated routes.
        /// </summary>
        private void PlayerJourneyAvailabilityChanged()
        {
            RefreshInfoCardView();
            globeController.MarkJourneyAppearanceDirty();
            player.RefreshCalculatedRoutes();
        }

        private void PlayerDidBribe()
        {
            RefreshInfoCardView();
        }

        /// <summary>
        /// The payload must hold an IJourneyInfo under "journey".
        /// </summary>
        private void InfoCardChoseEmbarkOnJourney(IDictionary<string, object> userData)
        {
            var journey = (IJourneyInfo)userData["journey"];

            ShowDepartureViewControllerForJourney(journey);
        }

        private void DepartureViewControllerRequestedOpenLuggage()
        {
            ShowLuggage();
        }

        private void DepartureViewControllerRequestedClose()
        {
            HideDepartureViewController();
        }

        private void OverviewViewControllerRequestsClose()
        {
            // Yes, this does nothing.
        }

        private void GameMenuRequestedClose()
        {
            // Yes, this does nothing.
        }

        private void GameMenuRequestedGameReset()
        {
            RestartGame();
        }

        private void GameMenuRequestedCredits()
        {
            // Yes, this does nothing.
        }

        private void CreditsRequestedClose()
        {
            // Yes, this does nothing.
        }

        /// <summary>
        /// A different ghost selection means a different card set and title, so the info card is
        /// rebuilt.
        /// </summary>
        private void GlobeMultiplayerGhostSelectionChanged()
        {
            RefreshInfoCardView();
        }

        /// <summary>
        /// Clicking a ghost clears any city selection, so RefreshInfoCardView's city-first rule
        /// does not hide the ghost's cards.
        /// </summary>
        private void GlobeMultiplayerPlayerClickedOnGhostView()
        {
            globeController.DeselectCity();
        }

        private void InfoCardTappedOfflineSavedGhost(IDictionary<string, object> userData)
        {
        }

        private void CameraDidZoomInOnObject(IDictionary<string, object> userData)
        {
            var obj = userData["object"] as UnityEngine.GameObject;
            ShowUIForMapObject(obj);
        }

        private void CameraDidZoomOutFromObject(IDictionary<string, object> userData)
        {
            var obj = userData["object"] as UnityEngine.GameObject;
            var city = obj.GetComponentWhichImplements<ICity>();
            // The city zoom-out sequence runs only when the camera left the city the player is
            // currently in, the player is in the City state and the overview is not visible.
            // Zooming out of any other city, or out from behind the overview, leaves the camera
            // alone.
            if (city != null && player.state == PlayerState.City && player.currentCity == city.cityInfo && !OverviewIsVisible())
            {
                game.globeControls.CityZoomOutSequence();
            }
        }

        private void CameraWillZoomInOnObject(IDictionary<string, object> userData)
        {
        }

        private void CameraWillZoomOutFromObject(IDictionary<string, object> userData)
        {
            var obj = userData["object"] as UnityEngine.GameObject;
            HideUIForMapObject(obj);
        }

        /// <summary>
        /// Tracking a moving object is treated like zooming into it, so the same story and cloud
        /// refresh applies. If the object is a player dot, that player is marked focussed, which
        /// PlayerJourneyStoryPoint checks before opening stories.
        /// </summary>
        private void CameraWillTravelTrackObject(IDictionary<string, object> userData)
        {
            var obj = userData["object"] as UnityEngine.GameObject;
            ShowUIForMapObject(obj);

            // Make the player dot appear focussed if it's the one we're tacking.
            {
                var playerDot = obj.GetComponent<PlayerDot>();
                if (playerDot != null)
                {
                    playerDot.player.focussed = true;
                }
            }
        }

        /// <summary>
        /// Mirrors CameraWillTravelTrackObject: the story is hidden and the tracked player dot
        /// loses focus, so stories that become pending wait until tracking resumes.
        /// </summary>
        private void CameraLostTravelTracking(IDictionary<string, object> userData)
        {
            var obj = userData["object"] as UnityEngine.GameObject;
            HideUIForMapObject(obj);

            // Make the player dot appear unfocussed.
            {
                var playerDot = obj.GetComponent<PlayerDot>();
                if (playerDot != null)
                {
                    playerDot.player.focussed = false;
                }
            }
        }

        /// <summary>
        /// While a conversation is shown, the arrival sequence is deferred and retried on every
        /// frame update until the conversation closes; then the globe plays the arrival and the
        /// cloud view is refreshed.
        /// </summary>
        public void CityArrivalSequence()
        {
            if (converseView.isShown)
            {
                AddPendingAction(() => CityArrivalSequence());
            }
            else
            {
                globeControls.CityArrivalSequence();
                RefreshCloudView();
            }
        }

        /// <summary>
        /// Journey time is paused only when a conversation or story is showing at the end of a
        /// segment. ContinuePlayerJourneyIfPossible then re-queues itself every frame while either
        /// view stays up, and unpauses once both are closed. If neither is showing, nothing is
        /// paused and the journey simply continues.
        /// </summary>
        public void ContinuePlayerJourneyWhenViewControllersComplete()
        {
            bool onReadableScreen = converseView.isShown || storyView.isShown;
            if (onReadableScreen)
            {
                player.SetJourneyTimePaused(true);
                ContinuePlayerJourneyIfPossible();
            }
        }

        #endregion implementation
        #endregion
        #region  Map Object Focus
        
        private void ContinuePlayerJourneyIfPossible()
        {
            bool onReadableScreen = converseView.isShown || storyView.isShown;

            if (onReadableScreen)
            {
                AddPendingAction(() => ContinuePlayerJourneyIfPossible());
            }
            else
            {
                player.SetJourneyTimePaused(false);
            }
        }

        /// <summary>
        /// A city object counts only if it is the player's current city; a city that is not current
        /// returns false without checking for a player dot. An object without a city component
        /// counts when it carries a PlayerDot.
        /// </summary>
        public bool PlayerIsOrIsAtMapObject(UnityEngine.GameObject mapObject)
        {
            var city = mapObject.GetComponentWhichImplements<ICity>();
            if (city is ICity)
            {
                if (player.currentCity == city.cityInfo)
                {
                    return true;
                }
            }
            else if (mapObject.GetComponentWhichImplements<PlayerDot>() != null)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// True only when the camera has a target that relates to the player. While the player is
        /// in a city, the camera's target city must be that city; with no current city, any
        /// targeted player counts.
        /// </summary>
        public bool focussedOnPlayer
        {
            get
            {
                if (globeCameraControls.targetObject != null)
                {
                    var city = player.currentCity;
                    if (city != null)
                    {
                        if (globeCameraControls.targetCity?.cityInfo == city)
                        {
                            return true;
                        }
                    }
                    else if (globeCameraControls.targetPlayer != null)
                    {
                        return true;
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// For an object tied to the player, an already loaded story is shown again, or else a
        /// pending one is opened. Any other object only triggers the refresh.
        /// </summary>
        public void ShowUIForMapObject(UnityEngine.GameObject mapObject)
        {
            if (PlayerIsOrIsAtMapObject(mapObject))
            {
                if (storyView.hasStory)
                {
                    storyView.isShown = true;
                }
                else
                {
                    OpenAnyPendingStory();
                }
            }

            RefreshDueToMapObjectZoomChange();
        }

        /// <summary>
        /// Hiding keeps the story loaded, so ShowUIForMapObject can show it again when the camera
        /// comes back to the player.
        /// </summary>
        public void HideUIForMapObject(UnityEngine.GameObject mapObject)
        {
            if (PlayerIsOrIsAtMapObject(mapObject))
            {
                storyView.isShown = false;
            }

            RefreshDueToMapObjectZoomChange();
        }
        #endregion
        #region Story & Screen visibility management and transition.

        /// <summary>
        /// The 2D map layer is hidden during the prologue or intro, while the cloud view is up and
        /// the player is in a city, and while a story is shown; any one condition is enough. This
        /// runs every frame from Update_Views as well as after zoom changes.
        /// </summary>
        private void Refresh2dMapObjectVisibility()
        {
            bool hide = false;

            if (game.prologueActive ||
                introView.isShown)
            {
                hide = true;
            }
            if (player != null &&
                player.currentCity != null &&
                cloudView.isShown)
            {
                hide = true;
            }
            if (storyView.isShown)
            {
                hide = true;
            }

            globeView.show2DLayer = !hide;

            RefreshMultiplayerLayerVisibility();
        }

        /// <summary>
        /// The multiplayer layer hides behind the cloud view, and ghosts hide behind the overview.
        /// </summary>
        private void RefreshMultiplayerLayerVisibility()
        {
            globeView.showMultiplayerLayer = !cloudView.isShown;
            globeView.showMultiplayerGhosts = !overviewView.isShown;
        }

        private void RefreshDueToMapObjectZoomChange()
        {
            RefreshCloudView();
            RefreshInfoCardView();
            // While the player is in a city and the camera is not in Zoomed mode, that city's
            // image is turned off.
            if (player.currentCity != null && globeCameraControls.mode != GlobeCameraControls.Mode.Zoomed)
            {
                GameViews.Static.globeView.cityManager.GetCity(player.currentCity).showCityImage = false;
            }

            Refresh2dMapObjectVisibility();
        }

        public void ShowClockView()
        {
            clockView.isShown = true;
        }

        public void HideClockView()
        {
            clockView.isShown = false;
        }

        public void ShowBottomNavView()
        {
            bottomNavView.isShown = true;
        }

        public void HideBottomNavView()
        {
            bottomNavView.isShown = false;
        }

        /// <summary>
        /// The player state is set before OpenStoryAtStitch because that method reads it to choose
        /// the newspaper skin. Story types not listed, such as journey, prologue or resumed
        /// stories, leave the state unchanged; ink variables are set for every type.
        /// </summary>
        public void OpenStory(string fromKnot, StoryType storyType)
        {
            if (storyType == StoryType.Explore) {
                player.state = PlayerState.ExploreCityStory;
            }
            else if (storyType == StoryType.Overnight || storyType == StoryType.SleepingRough) {
                player.state = PlayerState.OvernightCityStory;
            }
            else if (storyType == StoryType.Bank) {
                player.state = PlayerState.BankStory;
            }
            else if (storyType == StoryType.EnRouteNewspaper)
            {
                player.state = PlayerState.JourneyReadNewspaper;
            }

            player.SetInkVariablesForStoryType(storyType);
            OpenStoryAtStitch(fromKnot, storyType);
        }

        private void OpenStoryWithEpilogueNewspaperSummary()
        {
            OpenStory("read_final_newspaper", StoryType.EnRouteNewspaper);
        }

        /// <summary>
        /// Does nothing unless the player is ready for a story. A story whose chunks are already in
        /// progress is resumed with no starting stitch. Otherwise, with an active journey, the
        /// depart knot is used before any section is told and the journey's story knot after that:
        /// zero sections told opens departKnot as JourneyDepart, two opens storyKnot as
        /// JourneyEnRoute. With neither, nothing opens.
        /// </summary>
        public void OpenAnyPendingStory()
        {
            if (player.readyForStory)
            {
                var journey = player.activeJourney;

                if (game.story.state.NumberOfChunks > 0)
                {
                    OpenStoryAtStitch(null, StoryType.ExistingInProgress);
                    return;
                }
                else if (journey != null)
                {
                    string stitch;
                    StoryType storyType;

                    if (journey.journeyStorySectionsTold > 0)
                    {
                        stitch = journey.journey.storyKnot;
                        storyType = StoryType.JourneyEnRoute;
                    }
                    else
                    {
                        stitch = journey.journey.departKnot;
                        storyType = StoryType.JourneyDepart;
                    }
                    OpenStory(stitch, storyType);
                }
            }
        }

        /// <summary>
        /// Waits while the conversation view is visible, retrying each frame, because both use the
        /// story view. A loaded story is cleared before a new one starts, except that a newspaper
        /// request is dropped instead of replacing it.
        /// </summary>
        private void OpenStoryAtStitch(string storyStartStitch, StoryType storyType)
        {
            if (converseView.isVisible)
            {
                // Converse view still hogging the story view controller, so leave it until that's done...
                AddPendingAction(() => OpenStoryAtStitch(storyStartStitch, storyType));
                return;
            }

            if (storyView.hasStory)
            {
                if (storyType == StoryType.EnRouteNewspaper)
                {
                    return; // don't interrupt.
                }
                storyView.ClearStory();
            }

            // With Constants.kDisableAllStories the story is skipped entirely and the section is
            // marked finished at once.
            if (Constants.kDisableAllStories)
            {
                player.FinishStorySection(); // keeps things moving
                return;
            }

            bool prologue = game.prologueActive;
            bool newspaper = (player.state == PlayerState.JourneyReadNewspaper);

            // The prologue skin takes priority over the newspaper skin. For a deferred call,
            // player.state is read at retry time rather than when OpenStory set it.
            StorySkin skin = StorySkin.Default;

            if (prologue)
            {
                skin = StorySkin.Prologue;
            }
            else if (newspaper)
            {
                skin = StorySkin.White;
            }

            HideLuggage();

            // Only newspaper stories use the rotating transition.
            storyView.useRotationTransitionIn = newspaper;
            storyView.SetupStory(storyStartStitch, skin);
            storyView.isShown = true;
            globeView.show2DLayer = false;

            // The camera is not refocused during the prologue or epilogue, which drive the camera
            // themselves.
            if (!game.prologueActive && !game.epilogueActive)
            {
                globeControls.FocusOnPlayer();
            }

            RefreshInfoCardView();
            RefreshLargeTitle();

            // Saving stays disabled while a story is open. StoryViewDidComplete re-enables it
            // outside the epilogue, and PrologueComplete re-enables it after the prologue.
            game.safeToSave = false;
        }

        /// <summary>
        /// Called through the StoryViewDidComplete event registered in Awake_Views. Story chunks
        /// are reset while keeping logic state. The view then hides, and the follow-up runs only
        /// once hiding has finished, clearing the story first.
        /// </summary>
        public void StoryViewDidComplete()
        {
            game.story.state.ResetChunksPreservingLogic();

            if (game.prologueActive)
            {
                // Skip further processing until prologue is complete.
                globeController.ShowGradientNamed(null, 5);

                // The story is cleared only after the hide completes, so the prologue text stays
                // on screen through the transition before the camera descent starts.
                storyView.HideAndThenDoAction(() => {
                    storyView.ClearStory();
                    PrologueCameraZoomSequence();
                });
            }
            else
            {
                // Saving is allowed again here, before the hide finishes; during the epilogue it
                // stays off.
                if (!game.epilogueActive)
                {
                    game.safeToSave = true;
                }

                storyView.HideAndThenDoAction(() =>
                {
                    storyView.ClearStory();
                    globeController.TransitionIn2dLayer();
                    // A completed run goes through two story completions. The first, with the
                    // epilogue not yet active, disables saving, turns the epilogue on, stops
                    // automatic camera movement, hides the cities and opens the final newspaper.
                    // When that newspaper finishes, this method runs again with the epilogue
                    // active and opens the overview in game-complete mode instead.
                    if (player.completedRunthrough)
                    {
                        if (!game.epilogueActive)
                        {
                            game.safeToSave = false;
                            game.epilogueActive = true;
                            globeController.ShowGradientNamed("overview", 1);
                            game.globeCameraControls.CancelAutomaticMovement();
                            game.globeCameraControls.autoSpin = false;
                            globeView.cityManager.showCities = false; // Hack to stop them animating while we're viewing the overview.
                            OpenStoryWithEpilogueNewspaperSummary();
                        }
                        else
                        {
                            ShowOverviewInGameCompleteMode();
                        }
                    }
                    else
                    {
                        // Outside a completed run, any new journeys are demonstrated first; only
                        // then is the story section finished, the camera refocused and the title
                        // refreshed.
                        globeController.DemonstrateAnyNewJourneysThen(() =>
                        {
                            player.FinishStorySection();
                            globeControls.FocusOnPlayer();
                            RefreshLargeTitle();
                        });
                    }
                });
            }
        }

        /// <summary>
        /// During the prologue the music starts and the UI background shown by BeginPrologue is
        /// hidden. After a completed run the epilogue music is chosen by whether the player won.
        /// </summary>
        private void StoryViewDidFinishStorySection()
        {
            if (game.prologueActive)
            {
                game.gameAudio.musicController.StartMusic();
                uiBackgroundView.isShown = false;
            }
            else
            {
                if (player.completedRunthrough)
                {
                    bool win = player.won;
                    game.gameAudio.musicController.StartEpilogueMusic(win);
                }
            }
        }

        /// <summary>
        /// Opens the explore story only after any new journeys have been demonstrated on the globe.
        /// </summary>
        public void ExporeCityWithKnot(string knot)
        {
            globeController.DemonstrateAnyNewJourneysThen(() =>
            {
                OpenStory(knot, StoryType.Explore);
            });
        }

        /// <summary>
        /// True whenever a story is loaded, even while the story view is hidden by a camera move.
        /// </summary>
        public bool storyIsInProgress
        {
            get { return storyView.hasStory; }
        }

        public bool storyVisible
        {
            get { return storyView.isVisible; }
        }


        #endregion
        #region Key sequences
        /// <summary>
        /// The SkipPrologue flag is consumed whether or not the prologue actually runs. Either that
        /// flag or Constants.kSkipPrologue skips the prologue story.
        /// </summary>
        private void BeginPrologue()
        {
            bool skipPrologue = s_reloadFlags.HasFlags (ReloadFlags.SkipPrologue);
            if (skipPrologue)
            {
                s_reloadFlags = s_reloadFlags.ClearFlags(ReloadFlags.SkipPrologue);
            }

            // Full prologue: the globe spins with cities and the 2D layer hidden, globe input and
            // the multiplayer layer are off, and the prologue story opens. When it completes,
            // StoryViewDidComplete starts PrologueCameraZoomSequence. With
            // Constants.kSkipPrologueStory, completion is forced one second later instead of
            // waiting for the reader.
            if (!Constants.kSkipPrologue && !skipPrologue)
            {
                globeController.ShowGradientNamed("prologue", 0);
                globeCameraControls.Reset();
                globeCameraControls.StartPrologueSpin();
                globeView.cityManager.showCities = false;
                globeView.show2DLayer = false;

                OpenStory("prologue", StoryType.Prologue); // This starts the open sequence, which ends with the Intro Sequence.

                uiBackgroundView.SetIsShownInstant(true);
                globeController.globeInteractionEnabled = false;  // Disable input
                multiplayerManager.isShown = false;
                if (Constants.kSkipPrologueStory)
                {
                    AddTimer(() => {
                        StoryViewDidComplete();
                        }, Utils.Time.ForSeconds(1));
                }
            }
            else
            {
                // Skipping the prologue marks it done, allows saving, initialises the backend
                // store and brings up the in-game UI that IntroSequenceComplete would otherwise
                // show.
                game.prologueActive = false;
                game.safeToSave = true;

                InitialiseBackendStore();

                game.globeControls.FocusOnPlayer();
                ShowSettingsCog();
                ShowOverviewButton();
                ShowScreenshotButton();
                ShowCameraControls();
                ShowBottomNavView();
                game.gameAudio.musicController.StartMusic();
            }
        }

        /// <summary>
        /// Initialises the current store only when it is not initialised already.
        /// </summary>
        private void InitialiseBackendStore()
        {
            var s = Utils.Store.currentStore;
            if (!s.isInitialised)
            {
                s.Initialise();
            }

            var displayName = s.displayName;
        }

        /// <summary>
        /// All three timers start together and their delays derive from the intro length. For an
        /// intro of 20 seconds, the descent lasts 23, cities start appearing at 10, the prologue
        /// completes at 13 and the intro finishes at 20.
        /// </summary>
        private void PrologueCameraZoomSequence()
        {
            introView.isShown = true;
            // London is looked up by its display name, and the camera descends onto its game
            // object.
            var londonObject = globeView.cityManager.GetCityWithName("London").GetGameObject();

            var introSequenceLength = introView.sequenceLength;
            var descentDuration = introSequenceLength + 3;
            var showCitiesTime = descentDuration - 10;
            var transitionInTheCities = showCitiesTime - 3;

            globeCameraControls.StartPrologueDescentWithDurationTargetObject(descentDuration, londonObject);
            AddTimer(() => PrologueShowCities (), Utils.Time.ForSeconds(transitionInTheCities));
            AddTimer(() => PrologueComplete (), Utils.Time.ForSeconds(showCitiesTime));
            AddTimer(() => IntroSequenceComplete (), Utils.Time.ForSeconds(introSequenceLength));
        }

        private void PrologueShowCities()
        {
            globeView.cityManager.showCities = true;
        }

        /// <summary>
        /// Re-enables saving and both the globe and camera input that the prologue switched off.
        /// </summary>
        private void PrologueComplete()
        {
            game.prologueActive = false;
            game.safeToSave = true;

            globeController.globeInteractionEnabled = true;   // Enable input
            globeCameraControls.userInteractionEnabled = true;
        }

        /// <summary>
        /// Ends the intro by restoring the 2D layer, selecting the player's current city and
        /// showing the UI and multiplayer layer that were hidden during the prologue.
        /// </summary>
        private void IntroSequenceComplete()
        {
            introView.isShown = false;
            globeView.show2DLayer = true;

            globeController.SelectCity(player.currentCity);

            ShowSettingsCog();
            ShowOverviewButton();
            ShowScreenshotButton();
            ShowCameraControls();
            ShowBottomNavView();

            multiplayerManager.isShown = true;
        }

        /// <summary>
        /// Entering the market hides the overview button; HideMarket restores it through
        /// ShowOverviewButton's rules.
        /// </summary>
        public void ShowMarket()
        {
            marketAndLuggageView.ShowMarketAndLuggageViews();
            RefreshLargeTitle();
            player.MarketEnter();
            HideOverviewButton();
        }

        /// <summary>
        /// Guarded by isShown, so a second close does not repeat the market exit or the poll. After
        /// closing, the camera refocus is handed to IfDemonstrateAnyNewJourneysThen as its
        /// follow-up.
        /// </summary>
        public void HideMarket()
        {
            if (marketAndLuggageView.isShown)
            {
                marketAndLuggageView.Hide();
                player.MarketExit();
                player.PollFoggWithContext(FogginatorContext.FromMarket);
                globeController.IfDemonstrateAnyNewJourneysThen(() => {
                    globeControls.FocusOnPlayer();
                });

                RefreshLargeTitle();
                ShowOverviewButton();
            }
        }

        public void ShowLuggage()
        {
            marketAndLuggageView.ShowLuggageView();
        }

        /// <summary>
        /// Closing goes through the MarketRequestedClose event rather than hiding directly, so it
        /// reaches HideMarket and runs the same exit steps as the market's own close request.
        /// </summary>
        public void HideLuggage()
        {
            if (!marketAndLuggageView.isShown)
            {
                return;
            }
            DynamicEvent.Raise("MarketRequestedClose");
        }

        /// <summary>
        /// The info card is hidden while the departure view is up. RefreshInfoCardView keeps it
        /// hidden until HideDepartureViewController refreshes it.
        /// </summary>
        public void ShowDepartureViewControllerForJourney(IJourneyInfo journey)
        {
            HideInfoCardViewController();

            departureView.journey = journey;
            departureView.isShown = true;
        }

        public void HideDepartureViewController()
        {
            departureView.isShown = false;
            RefreshInfoCardView();
        }

        /// <summary>
        /// Shows cards only when every condition holds: a city or ghost is selected, the camera is
        /// not targeting a city, no story is loaded unless a ghost is selected, and neither the
        /// departure view nor the overview is shown. Any failed condition, or an empty or null card
        /// list, falls through to hiding the card view. A selected city takes priority over a
        /// selected ghost.
        /// </summary>
        public void RefreshInfoCardView()
        {
            var selectedCity = globeController.selectedCity;
            var selectedGhost = globeController.selectedGhost;

            bool zoomingInOnCity = globeCameraControls.targetCity != null;

            if (selectedCity != null || selectedGhost != null)
            {
                if (!zoomingInOnCity)
                {
                    if (!storyIsInProgress || selectedGhost != null)
                    {
                        if (!departureView.isShown)
                        {
                            if (!overviewView.isShown)
                            {
                                IList<InfoCard> infoCards = null;
                                string title = null;
                                int indexToCenterOn = -1;

                                if (selectedCity != null)
                                {
                                    var cityInfo = selectedCity.cityInfo;
                                    infoCards = InfoCardsForCity(cityInfo);
                                    title = cityInfo.displayName.ToUpper();
                                }
                                else if (selectedGhost != null)
                                {
                                    infoCards = InfoCardsForGhost(selectedGhost);
                                    // Ghost group titles: two or more cards give a count such as
                                    // "3 PLAYERS", a single ghost of the local player reads as a
                                    // previous trip, an unnamed one as another player, and
                                    // otherwise the upper-cased player name is used.
                                    if (infoCards.Count >= 2)
                                    {
                                        title = infoCards.Count.ToString() + " PLAYERS";
                                    }
                                    else if (selectedGhost.isLocalPlayer)
                                    {
                                        title = "A PREVIOUS TRIP";
                                    }
                                    else if (String.IsNullOrEmpty(selectedGhost.playerName))
                                    {
                                        title = "ANOTHER PLAYER";
                                    }
                                    else
                                    {
                                        title = selectedGhost.playerName;
                                        title = title.ToUpper();
                                    }

                                    // Finds the card for the selected ghost so the view centres on
                                    // it; if several cards share its id, the last one wins. Every
                                    // card from InfoCardsForGhost is built from a ghost, and the
                                    // cast relies on that.
                                    for (int i = 0; i < infoCards.Count; i++)
                                    {
                                        if (((GhostInfoCard)infoCards[i]).ghost.internalUniqueId == selectedGhost.internalUniqueId)
                                        {
                                            indexToCenterOn = i;
                                        }
                                    }
                                }

                                if (!infoCards.IsNullOrEmpty())
                                {
                                    ShowInfoCardViewControllerWithTitleCards(title, infoCards);
                                    if (indexToCenterOn >= 0)
                                    {
                                        infoCardView.centreInfoCardIndex = indexToCenterOn;
                                    }
                                    return;
                                }
                            }
                        }
                    }
                }
            }

            HideInfoCardViewController();
        }

        /// <summary>
        /// Returns null when the city has neither clues nor a departure, which RefreshInfoCardView
        /// treats like an empty list. Clue cards come first and the departure card goes in the
        /// middle: with four clues it is inserted at index 2, giving two clues, the departure, then
        /// two clues; with one clue or none it goes first.
        /// </summary>
        private IList<InfoCard> InfoCardsForCity(ICityInfo city)
        {
            var playerClues = player.CluesForCity(city);
            // The null-conditional makes a null clue list count as no clues.
            var thereAreClues = playerClues?.Count > 0;

            var thereIsAnAvailableDeparture = player.availableDestinationCities.Contains(city);
            if (thereIsAnAvailableDeparture || thereAreClues)
            {
                var infoCards = new List<InfoCard>();
                if (thereAreClues)
                {
                    foreach (var clue in playerClues)
                    {
                        var infoCard = InfoCard.CreateInfoCardWithClue(clue);
                        infoCards.Add(infoCard);
                    }
                }
                if (thereIsAnAvailableDeparture)
                {
                    var infoCard = InfoCard.CreateInfoCardForDepartureOnJourney(player.CurrentAvailableJourneyFor(city));
                    if (infoCards.Count >= 2)
                    {
                        infoCards.Insert(infoCards.Count / 2, infoCard);
                    }
                    else
                    {
                        infoCards.Insert(0, infoCard);
                    }
                }

                return infoCards;
            }
            return null;
        }

        /// <summary>
        /// Expands the selected ghost to its whole group and orders it ascending by
        /// valueForSorting; OrderBy keeps tied ghosts in group order.
        /// </summary>
        private IList<InfoCard> InfoCardsForGhost(Ghost ghost)
        {
            IList<Ghost> ghosts = multiplayerManager.GetGhostGroupForGhost(ghost).ghosts.ToList();

            ghosts = ghosts.OrderBy(currGhost => currGhost.valueForSorting).ToList();

            var infoCards = ghosts.Select(currGhost =>
            {
                return (InfoCard)InfoCard.CreateInfoCardForGhost(currGhost);
            }).ToList();

            return infoCards;
        }

        /// <summary>
        /// The view may build no card subviews from the given list, in which case it is hidden
        /// straight after being shown.
        /// </summary>
        private void ShowInfoCardViewControllerWithTitleCards(string title, IList<InfoCard> cards)
        {
            infoCardView.title = title;
            infoCardView.infoCards = cards;
            infoCardView.Show();

            if (infoCardView.numInfoCardSubviews == 0)
            {
                HideInfoCardViewController();
            }
        }

        private void HideInfoCardViewController()
        {
            infoCardView.Hide();
        }

        /// <summary>
        /// The cloud view appears when the camera target is a city, or a player dot while a journey
        /// is active. The title and layer visibility are refreshed afterwards because both depend
        /// on whether the cloud is shown.
        /// </summary>
        public void RefreshCloudView()
        {
            var target = game.globeCameraControls.targetObject;
            var city = target.GetComponentWhichImplements<ICity>();
            var playerDot = target.GetComponentWhichImplements<PlayerDot>();

            var showCloud = (player.activeJourney != null && playerDot != null) || city != null;

            if (showCloud)
            {
                ShowCloudView();
            }
            else
            {
                HideCloudView();
            }

            RefreshLargeTitle();
            Refresh2dMapObjectVisibility();
            RefreshMultiplayerLayerVisibility();
        }

        private void ShowCloudView()
        {
            cloudView.isShown = true;
        }

        private void HideCloudView()
        {
            cloudView.isShown = false;
        }

        /// <summary>
        /// Does nothing if a conversation is already shown. A random character on the train is
        /// chosen when any are listed, otherwise Fogg from the conversation data.
        /// player.activeJourney is dereferenced, so this expects an active journey.
        /// </summary>
        public void ShowConverse()
        {
            if (!converseView.isShown)
            {
                var charactersOnTrain = player.converseCharacterData;

                ICastMember character = null;
                if (charactersOnTrain.Count > 0)
                {
                    var charName = charactersOnTrain.Keys.GetRandomItem();
                    character = charactersOnTrain[charName];
                }
                else
                {
                    character = conversationData.fogg;
                }

                player.ConversationEnterWithFogg(character.isFogg);
                converseView.StartConversationWithCharacterOnJourney(character, player.activeJourney.journey);

                RefreshLargeTitle();
            }
        }

        /// <summary>
        /// After closing, any new journeys are demonstrated before the camera refocuses and the
        /// title refreshes.
        /// </summary>
        public void HideConverse()
        {
            converseView.isShown = false;
            player.ConversationExit();
            globeController.DemonstrateAnyNewJourneysThen(() => { globeControls.FocusOnPlayer(); RefreshLargeTitle(); });
        }

        public void AttendToFogg()
        {
            bottomNavView.foggPanelView.ClearFoggBubbles();
            player.AttendToFogg();
        }

        /// <summary>
        /// Camera controls appear only once the game's combined progress condition holds; until
        /// then, calls are ignored.
        /// </summary>
        public void ShowCameraControls()
        {
            if (game.hasBegunGameAndVisitedMarketAndZoomedOutAndFinishedDisplayingRoutes)
            {
                cameraControlsView.Show();
            }
        }

        public void HideCameraControls()
        {
            cameraControlsView.Hide();
        }

        /// <summary>
        /// The overview is opened even if it is already shown, but the rest of the UI is hidden and
        /// the city and ghost selection cleared only on the first opening. With the overview shown,
        /// the final RefreshInfoCardView hides the info card.
        /// </summary>
        public void ShowOverviewInShareMode()
        {
            var isAlreadyShown = overviewView.isShown;
            overviewView.OpenInShareMode();

            if (!isAlreadyShown)
            {
                HideCameraControls();
                HideOverviewButton();
                HideBottomNavView();
                HideClockView();

                HideLuggage();

                // The null is cast to IMutableCity to pick that SelectCity overload.
                globeController.SelectCity((IMutableCity)null);
                globeController.selectedGhostGroup = null;

                RefreshMultiplayerLayerVisibility();
            }
            RefreshInfoCardView();
        }

        /// <summary>
        /// Same steps as share mode but in game-complete mode; reached from StoryViewDidComplete
        /// when the epilogue's final newspaper finishes.
        /// </summary>
        public void ShowOverviewInGameCompleteMode()
        {
            var isAlreadyShown = overviewView.isShown;

            overviewView.OpenInGameCompleteMode();

            if (!isAlreadyShown)
            {
                HideOverviewButton();
                HideCameraControls();
                HideOverviewButton();
                HideBottomNavView();
                HideClockView();

                HideLuggage();

                globeController.SelectCity((IMutableCity)null);
                globeController.selectedGhostGroup = null;

                RefreshMultiplayerLayerVisibility();
            }
            RefreshInfoCardView();
        }

        /// <summary>
        /// Restores the UI that the overview modes hid. In the epilogue, closing ends the run: the
        /// music stops, the player's trip is saved as a ghost and added to the multiplayer data,
        /// and the game restarts with the prologue skipped and the next random seed.
        /// </summary>
        public void HideOverview()
        {
            overviewView.Hide();

            ShowBottomNavView();
            ShowOverviewButton();
            ShowCameraControls();
            ShowScreenshotButton();
            ShowClockView();

            clockView.isShown = true;

            if (game.epilogueActive)
            {
                game.gameAudio.musicController.StopEpilogueMusic();
                var ghost = game.SavePlayerGhost();
                multiplayerData.AddGhost(ghost);
                game.Restart(ReloadFlags.SkipPrologue | ReloadFlags.IncrementRandomSeed);
            }
            else
            {
                globeControls.FocusOnPlayer();
            }

            RefreshMultiplayerLayerVisibility();
            RefreshInfoCardView();
        }

        public bool OverviewIsVisible()
        {
            return overviewView.isVisible;
        }

        public void ShowSettingsView()
        {
            settingsView.isShown = true;
            RefreshLargeTitle();
        }

        public void HideSettingsView()
        {
            settingsView.isShown = false;
            RefreshLargeTitle();
        }

        public bool creditsVisible
        {
            get { return creditsView.isVisible; }
        }


        /// <summary>
        /// The large title is suppressed while a story, the market or a conversation is shown, or
        /// while the camera targets a city it has not yet physically zoomed to. Otherwise the text
        /// is chosen by priority: the route demonstration message at scale 0.4, the targeted city
        /// at scale 1, the transport title at 0.5 while travelling with the cloud view up, and
        /// otherwise the title goes out.
        /// </summary>
        public void RefreshLargeTitle()
        {
            var city = globeCameraControls.targetCity;
            var demonstratingRoutes = globeControls.routeDemonstrationIsActive;

            bool showLargeTitle = true;
            if (storyView.isShown || marketAndLuggageView.isShown || converseView.isShown || (globeCameraControls.targetCity != null && !globeCameraControls.physicallyZoomed))
            {
                showLargeTitle = false;
            }

            if (showLargeTitle)
            {
                if (demonstratingRoutes)
                {
                    ShowLargeTitleWithTextScale("New routes discovered!", 0.4f);
                }
                else if (city != null)
                {
                    ShowLargeTitleForCity(city);
                }
                else if (cloudView.isShown && player.activeJourney != null)
                {
                    var transitName = player.activeJourney.transportTitle.ToUpper();
                    ShowLargeTitleWithTextScale(transitName, 0.5f);
                }
                else
                {
                    TransitionLargeTitleOut();
                }
            }
            else
            {
                TransitionLargeTitleOut();
            }
        }

        private void ShowLargeTitleForCity(ICity city)
        {
            var title = city.cityInfo.displayName.ToUpper();
            if (!String.IsNullOrEmpty(title))
            {
                ShowLargeTitleWithTextScale(title, 1);
            }
            else
            {
                TransitionLargeTitleOut();
            }
        }

        /// <summary>
        /// The title is re-animated only when it is hidden or when the text or scale differs, so
        /// repeated refreshes with the same values leave a shown title untouched.
        /// </summary>
        private void ShowLargeTitleWithTextScale(string displayText, float scale)
        {
            if (!String.IsNullOrEmpty(displayText))
            {
                if (!largeTitleView.isShown || (displayText != largeTitleView.titleText || scale != largeTitleView.scale))
                {
                    largeTitleView.Hide();

                    // Apply new values to your title text string and scale
                    largeTitleView.scale = scale;
                    largeTitleView.titleText = displayText;

                    // Do your transition
                    largeTitleView.Show();
                }
            }
            else
            {
                TransitionLargeTitleOut();
            }
        }

        /// <summary>
        /// Resetting the text to null and the scale to 1 makes the next show compare as a change,
        /// so the title animates in again.
        /// </summary>
        private void TransitionLargeTitleOut()
        {
            largeTitleView.Hide();
            largeTitleView.scale = 1;
            largeTitleView.titleText = null;
        }

        /// <summary>
        /// Picks one screen name by priority: credits, settings, overview, conversation, departure,
        /// market or luggage, story, cloud, then the plain globe. It runs every frame but reports
        /// to analytics only when the name changes and an analytics instance exists.
        /// </summary>
        private void RefreshAnalyticsScreenName()
        {
            string newScreenName;

            if (creditsView.isShown)
            {
                newScreenName = "Credits";
            }
            else if (settingsView.isShown)
            {
                newScreenName = "Game menu";
            }
            else if (overviewView.isShown)
            {
                if (game.epilogueActive)
                {
                    newScreenName = "Epilogue";
                }
                else
                {
                    newScreenName = "Share screen";
                }
            }
            else if (converseView.isShown)
            {
                newScreenName = "Converse";
            }
            else if (departureView.isShown)
            {
                newScreenName = "Departure dialog";
            }
            else if (marketAndLuggageView.isShown)
            {
                if (marketAndLuggageView.mode == GameViews.Market.MarketAndLuggageViewMode.MarketAndLuggage)
                {
                    newScreenName = "Market";
                }
                else
                {
                    newScreenName = "Luggage";
                }
            }
            else if (storyView.isShown)
            {
                if (game.prologueActive)
                {
                    newScreenName = "Prologue";
                }
                else if (player.activeJourney != null)
                {
                    newScreenName = "Journey story";
                }
                else
                {
                    newScreenName = "City story";
                }
            }
            else if (cloudView.isShown)
            {
                if (player.currentCity != null)
                {
                    newScreenName = "City menu";
                }
                else
                {
                    newScreenName = "Travel menu";
                }
            }
            else
            {
                newScreenName = "Globe";
            }

            // The cached name is updated even when no analytics instance exists, so a change made
            // while there is none is not reported later.
            if (_currAnalyticsScreenName == null || newScreenName !=  _currAnalyticsScreenName)
            {
                _currAnalyticsScreenName = newScreenName;
                if (Strobotnik.GUA.Analytics.Instance != null)
                {
                    Strobotnik.GUA.Analytics.changeScreen(newScreenName);
                }
            }
        }

        #endregion
        #region Event handling

        /// <summary>
        /// Handles kept so OnDestroy_Views can remove exactly these two listeners.
        /// </summary>
        private System.EventHandler<DynamicEvent.Args> _storyViewDidCompleteHandler;
        private System.EventHandler<DynamicEvent.Args> _storyViewDidFinishStorySectionHandler;
        DynamicEventHelper _eventHelper = new DynamicEventHelper();

        /// <summary>
        /// Registered in Awake, before SetupGame, so story view completion is answered even before
        /// the other event listeners exist.
        /// </summary>
        private void Awake_Views()
        {
            _storyViewDidCompleteHandler = DynamicEvent.AddListener("StoryViewDidComplete", (source, args) => StoryViewDidComplete());
            _storyViewDidFinishStorySectionHandler = DynamicEvent.AddListener("StoryViewDidFinishStorySection", (source, args) => StoryViewDidFinishStorySection());
        }

        private void OnDestroy_Views()
        {
            DynamicEvent.RemoveListener("StoryViewDidComplete", _storyViewDidCompleteHandler);
            DynamicEvent.RemoveListener("StoryViewDidFinishStorySection", _storyViewDidFinishStorySectionHandler);
        }


        /// <summary>
        /// Runs every frame after timers and setup, keeping layer visibility and the analytics
        /// screen name in step with the views.
        /// </summary>
        private void Update_Views()
        {
            // Pause the cloud animation when the clock is paused.
            if (cloudView != null && cloudView.isVisible)
            {
                var pausedByUser = clock.isPaused;
                cloudView.slowDownAnimation = pausedByUser;
            }

            Refresh2dMapObjectVisibility();
            RefreshAnalyticsScreenName();
        }
        #endregion
        #region Convenience
        /// <summary>
        /// Like the accessors above, these read the shared singletons on each call and cache
        /// nothing.
        /// </summary>
        private static GameData.IClock clock
        {
            get { return GameData.Static.clock; }
        }
        private static GameViews.BottomNav.IBottomNavView bottomNavView
        {
            get { return GameViews.Static.bottomNavView; }
        }
        private static GameViews.IShowHideView clockView
        {
            get { return GameViews.Static.clockView; }
        }
        private static GameViews.Cloud.ICloudView cloudView
        {
            get { return GameViews.Static.cloudView; }
        }
        private static GameViews.Converse.IConversationView converseView
        {
            get { return GameViews.Static.converseView; }
        }
        private static GameViews.Globe.IGlobeView globeView
        {
            get { return GameViews.Static.globeView; }
        }
        private static GameViews.Globe.IMultiplayerManager multiplayerManager
        {
            get { return GameViews.Static.globeView.multiplayerManager; }
        }
        private static GameViews.Market.IMarketAndLuggageView marketAndLuggageView
        {
            get { return GameViews.Static.marketAndLuggageView; }
        }
        private static GameViews.InfoCard.IInfoCardsView infoCardView
        {
            get { return GameViews.Static.infoCardView; }
        }
        private static GameViews.Intro.IIntroView introView
        {
            get { return GameViews.Static.introView; }
        }
        private static GameViews.Departure.IDepartureView departureView
        {
            get { return GameViews.Static.departureView; }
        }
        private static GameViews.LargeTitle.ILargeTitleView largeTitleView
        {
            get { return GameViews.Static.largeTitleView; }
        }

        private static GameViews.Overview.IOverviewView overviewView
        {
            get { return GameViews.Static.overviewView; }
        }

        private static GameViews.Settings.ISettingsView settingsView
        {
            get { return GameViews.Static.settingsView; }
        }

        private static GameViews.Credits.ICreditsView creditsView
        {
            get { return GameViews.Static.creditsView; }
        }

        private static GameViews.Story.IStoryView storyView
        {
            get { return GameViews.Static.storyView; }
        }

        private static GameViews.UIBackground.IUIBackgroundView uiBackgroundView
        {
            get { return GameViews.Static.uiBackgroundView; }
        }

        private static GameViews.CameraControls.ICameraControlsView cameraControlsView
        {
            get { return GameViews.Static.cameraControlsView; }
        }

        private static GameViews.Screenshot.IScreenshotView screenshotView
        {
            get { return GameViews.Static.screenshotView; }
        }
        private static GlobeController globeController
        {
            get { return global::Game.Static.game.globeController; }
        }

        private static GlobeControls globeControls
        {
            get { return global::Game.Static.game.globeControls; }
        }

        private static GlobeCameraControls globeCameraControls
        {
            get { return global::Game.Static.game.globeCameraControls; }
        }

        private static GameData.Multiplayer.IMultiplayerData multiplayerData
        {
            get { return GameData.Static.multiplayerData; }
        }

        private static GameResources.Conversation.IConversationData conversationData
        {
            get { return GameResources.Static.conversationData; }
        }

        /// <summary>
        /// Last screen name sent to analytics; null until the first frame's refresh.
        /// </summary>
        private string _currAnalyticsScreenName;

        #endregion
    }
}
