/*
 * Runs as the central Unity component of the game. Awake publishes it through the static instance,
 * caches sibling and child components, reads lifetime completion and win counts from user data,
 * and subscribes to state-change events that only mark a save as pending. Each frame, Update
 * performs at most one pending save, turns focus changes into a clock pause, starts the
 * multiplayer refresh and the Parse save upload trigger once logged in, and advances the
 * onboarding flags. Saves are numbered Saves/Save<N>.bson entries written through Utils.Save,
 * which calls back into OnSaveOrLoad, and old entries are pruned after each write. Load reads the
 * highest-numbered entry; outside debug builds, a failed load uploads that entry, deletes it and
 * retries with the next older one.
 */
using UnityEngine;
using System.Collections.Generic;
using DalbeVel;
using GameData;
using Game.Player;
using Game;
using GameData.Multiplayer;
using Teltedor;
using Utils;
using Newtonsoft.Json.Linq;
using System.Linq;
using System;
using System.IO;
using GameData.Multiplayer.Parse;
using GameViews;
using Parse;
using GameViews.Globe;
using Utils.Profiling;
using DalbeVel.Utils.Tasks;
using System.Net;
using System.Threading.Tasks;
using GameData.Journeys;
using Game.Multiplayer.Parse;
using System.Text.RegularExpressions;
using Strobotnik.GUA;


namespace Game
{
    /// <summary>
    /// Implements ICustomSave, so Utils.Save can call OnSaveOrLoad with this instance as both the
    /// source and the target of the save data.
    /// </summary>
    public class Game : MonoBehaviour, IGame, Utils.Save.ICustomSave
    {
        /// <summary>
        /// Prefab that RecreatePlayer instantiates; it must carry a Player.Player component.
        /// </summary>
        public Transform playerPrefab;

        private const string kSaveRootLocation = "Saves/";
        /// <summary>
        /// These user data keys sit outside Saves/, so DeleteSave leaves them alone and the
        /// counters outlive resets and deleted saves.
        /// </summary>
        private const string numberOfCompletionsUserDataLocation = "Game/numberOfCompletions";
        private const string numberOfWinsUserDataLocation = "Game/numberOfWins";
        private const string lastCompletionSeedUserDataLocation = "Game/lastCompletionSeed";

        /// <summary>
        /// Set in Awake and cleared in OnDestroy; exposed as IGame through the instance property.
        /// </summary>
        private static Game _instance;
        /// <summary>
        /// Latches to true the first time hasBegunGame evaluates true; nothing in this class sets
        /// it back to false, including Reset.
        /// </summary>
        private bool _hasBegunGame;
        private Story _story;
        private Player.Player _player;
        private GlobeController _globeController;
        private GlobeCameraControls _globeCameraControls;
        private GlobeControls _globeControls;
        private Audio.GameAudio _gameAudio;
        private GameController _gameController;
        private ParseSaveUploadTrigger _parseSaveUploadTrigger;
        private StoreWrapper _storeWrapper;
        /// <summary>
        /// Stored in saves and passed on to any upload trigger that is created later.
        /// </summary>
        private bool _multiplayerUploadsDisabled;
        /// <summary>
        /// Set by SetNeedsSave and consumed by the next Update, so several requests within one
        /// frame cause a single save.
        /// </summary>
        private bool _needsSave;
        /// <summary>
        /// Request for a multiplayer refresh that waits until login has finished; Update clears it
        /// after refreshing.
        /// </summary>
        private bool _tryMultiplayerRefresh;
        private bool _savesAreDisabled;

        //
        // IGame
        //

        #region IGame
        public static IGame instance
        {
            get
            {
                return _instance;
            }
        }

        /// <summary>
        /// Set by the GameSetupComplete event handler and never cleared here.
        /// </summary>
        public bool isGameSetupComplete { get; private set; } = false;

        public Story story
        {
            get
            {
                return _story;
            }
        }

        public IPlayer player
        {
            get
            {
                return _player;
            }
        }

        public IVersionNumber appVersion
        {
            get
            {
                return GameData.Static.appVersionNumber;
            }
        }

        public bool applicationHasFocus
        {
            get
            {
                return _applicationHasFocus;
            }
            // The requested value is forced to true before the game has begun and while a journey
            // is active, so play is only paused for lost focus when idle. Example: with value
            // false and an active journey, the effective value stays true and no
            // ApplicationFocusPause is applied. The clock is touched only when the effective value
            // changes.
            private set
            {
                var isTravelling = (player != null) && (player.activeJourney != null);
                var newApplicationHasFocus = (value || !hasBegunGame) || isTravelling;
                if (_applicationHasFocus != newApplicationHasFocus)
                {
                    _applicationHasFocus = newApplicationHasFocus;
                    if (newApplicationHasFocus)
                    {
                        clock.CancelTimeCommandForLayer(ClockLayer.ApplicationFocusPause);
                    }
                    else
                    {
                        clock.PauseTime(ClockLayer.ApplicationFocusPause);
                    }
                }
            }
        }

        public GameController gameController
        {
            get
            {
                return _gameController;
            }
        }

        public StoreWrapper store
        {
          get
          {
            return _storeWrapper;
          }
        }

        public GlobeController globeController
        {
            get
            {
                return _globeController;
            }
        }

        public GlobeCameraControls globeCameraControls
        {
            get
            {
                return _globeCameraControls;
            }
        }

        public GlobeControls globeControls
        {
            get
            {
                return _globeControls;
            }
        }

        public Audio.GameAudio gameAudio
        {
            get
            {
                return _gameAudio;
            }
        }

        public bool isMultiplayerLoggedIn
        {
            get
            {
                // Checks the constant first, so multiplayerData is not read at all when
                // multiplayer is disabled.
                return Constants.kEnableMultiplayer
                    && multiplayerData.isLoggedIn;
            }
        }

        public bool areMultiplayerUploadsDisabled
        {
            get
            {
                return _multiplayerUploadsDisabled;
            }
        }

        /// <summary>
        /// The flag is kept as well as forwarded, so a trigger created later by
        /// CreateParseSaveUploadTrigger also starts with uploads disabled, and the flag is written
        /// into the save.
        /// </summary>
        public void DisableMultiplayerUploads()
        {
            _multiplayerUploadsDisabled = true;
            if (_parseSaveUploadTrigger != null)
            {
                _parseSaveUploadTrigger.DisableUploads();
            }
        }

        public Parse.ParseObject currentPlaythrough
        {
            get
            {
                // Null when no multiplayer data is registered.
                if (multiplayerData == null)
                {
                    return null;
                }

                return multiplayerData.currentPlaythrough;
            }
        }

        public string currentPlaythroughId
        {
            get
            {
                if (multiplayerData == null)
                {
                    return null;
                }

                return multiplayerData.currentPlaythroughId;
            }
        }

        public bool prologueActive { get; set; } = false;

        public bool hasBegunGame
        {
            get
            {
                // Re-evaluated on each read until it first holds, then cached. It needs the
                // player, the clock and its time to exist, the prologue to be over, and the player
                // not to be in the opening state. Example: at exactly 36 hours in London with
                // storyContentSeenForExplore false it stays false; at 37 hours it becomes true.
                if (!_hasBegunGame)
                {
                    _hasBegunGame = ((player != null)
                                        && (clock != null)
                                        && (clock.currentTime != null)
                                        && !prologueActive
                                        && ((clock.currentTime.hours != 36) || (player.currentCity == null) || !player.currentCity.isLondon || player.storyContentSeenForExplore));
                }

                return _hasBegunGame;
            }
        }

        public bool hasBegunGameAndVisitedMarketAndZoomedOut { get; set; } = false;
        public bool hasBegunGameAndVisitedMarketAndZoomedOutAndFinishedDisplayingRoutes { get; set; } = false;

        public bool epilogueActive { get; set; } = false;

        /// <summary>
        /// Reads and replaces the custom journey manager held by the globe view's journey manager,
        /// so the globe view must exist.
        /// </summary>
        public ICustomJourneyManagerMutable customJourneys
        {
            get
            {
                return globeView.journeyManager.customJourneyManagerMutable;
            }
            set
            {
                globeView.journeyManager.customJourneyManagerMutable = value;
            }
        }

        public int numberOfCompletions { get; set; }

        public int numberOfWins { get; set; }

        public string playerName
        {
            get
            {
                // Needs a player instance to exist.
                return _player.playerName;
            }
        }

        /// <summary>
        /// Until this is true, save events do not mark a save as pending; SetupNewTrip clears it.
        /// </summary>
        public bool safeToSave { get; set; } = false;
        #endregion

        /// <summary>
        /// Resets game data, the story and the custom journeys. When logged in to multiplayer, it
        /// starts a new playthrough on the upload trigger and on the multiplayer data, then
        /// refreshes. The player is recreated last, so listeners of GameDidReset see the new
        /// player.
        /// </summary>
        public void Reset()
        {
            gameData.Reset();

            prologueActive = false;
            epilogueActive = false;
            hasBegunGameAndVisitedMarketAndZoomedOut = false;

            story.ResetAll();
            if (!Debug.isDebugBuild)
            {
                // There are no hidden options unless it's a debug build.
                story.state.SetVariable("DEBUG", false);
            }

            customJourneys.Reset();
            if (Constants.kEnableMultiplayer && isMultiplayerLoggedIn)
            {
                // Reading parseSaveUploadTrigger creates the trigger when Parse saving is enabled
                // and the user is logged in, so it is null only when those conditions fail.
                if (parseSaveUploadTrigger != null)
                {
                    parseSaveUploadTrigger.StartNewPlaythrough();
                }

                multiplayerData.Reset();
                multiplayerData.StartNewPlaythrough();
                multiplayerData.Refresh();
            }

            RecreatePlayer();

            DynamicEvent.Raise(Constants.kEvent_GameDidReset);
        }

        /// <summary>
        /// Reset runs first so that a fresh player exists to be placed in London; prologueActive
        /// then keeps save events from marking saves.
        /// </summary>
        public void SetupNewTrip()
        {
            Reset();
            prologueActive = true;
            safeToSave = false;
            player.SetupInLondon();
        }

        #region Events

        /// <summary>
        /// Kept so that ClearEvents can remove exactly these listeners.
        /// </summary>
        private EventHandler<DynamicEvent.Args> _gameSetupCompleteHandler;
        private EventHandler<DynamicEvent.Args> _playerArrivedAtCityHandler;

        private void SetUpGameEvents()
        {
            _gameSetupCompleteHandler = DynamicEvent.AddListener(
                Constants.kEvent_GameSetupComplete,
                (source, data) => GameSetupComplete());
            _playerArrivedAtCityHandler = DynamicEvent.AddListener(
                "PlayerArrivedAtCity",
                (source, data) => PlayerArrivedInCity());
        }

        private void ClearEvents()
        {
            if (_gameSetupCompleteHandler != null)
            {
                DynamicEvent.RemoveListener(Constants.kEvent_GameSetupComplete, _gameSetupCompleteHandler);
                _gameSetupCompleteHandler = null;
            }
            if (_playerArrivedAtCityHandler != null)
            {
                DynamicEvent.RemoveListener("PlayerArrivedAtCity", _playerArrivedAtCityHandler);
                _playerArrivedAtCityHandler = null;
            }

            foreach (var eventHandler in _eventHandlers)
            {
                DynamicEvent.RemoveListener(eventHandler.first, eventHandler.second);
            }
        }

        /// <summary>
        /// If the user is already logged in and a refresh was requested earlier, it refreshes now.
        /// Otherwise, with multiplayer enabled, it records the request so that Update refreshes
        /// after login. On the first call the request flag is still false, so only the flag is set.
        /// </summary>
        private void GameSetupComplete()
        {
            isGameSetupComplete = true;
            if (isMultiplayerLoggedIn && _tryMultiplayerRefresh)
            {
                multiplayerData.Refresh();
            }
            else if (Constants.kEnableMultiplayer)
            {
                _tryMultiplayerRefresh = true; // try refreshing once the game really begins.
            }
        }

        private void PlayerArrivedInCity()
        {
            // Arriving back in London counts as completing the trip.
            if (player.backInLondon)
            {
                TripCompleted();
            }
        }
        #endregion

        /// <summary>
        /// A completion counts at most once per seed: nothing happens if the stored seed index
        /// equals the current one. Example: finishing on seed 7 stores 7, so arriving in London
        /// again on seed 7 is ignored, while a later trip on seed 8 counts. Auto-flush is suspended
        /// so that the three counters are written as a batch.
        /// </summary>
        private void TripCompleted()
        {
            var lastCompletedSeedIndex = Utils.UserData.ReadInt(lastCompletionSeedUserDataLocation, -1);
            var currentSeedIndex = random.seedIndex;

            if (lastCompletedSeedIndex == -1 || lastCompletedSeedIndex != gameData.random.seedIndex)
            {
                ++numberOfCompletions;
                if (player.won)
                {
                    ++numberOfWins;
                }
                Utils.UserData.DisableAutoFlush();
                Utils.UserData.WriteInt(numberOfCompletionsUserDataLocation, numberOfCompletions);
                Utils.UserData.WriteInt(numberOfWinsUserDataLocation, numberOfWins);
                Utils.UserData.WriteInt(lastCompletionSeedUserDataLocation, currentSeedIndex);
                Utils.UserData.ResumeAutoFlush();
                store.CompletedWorldwideTrip(); // this will be called just once
                
                var trackingKey = "Completed trip";
                Dictionary<string, string> trackingParameters = new Dictionary<string,string>() {
                    {"Days", player.dayNumberAdjustedForDateLine.ToString()},
                    {"Number of completions", numberOfCompletions.ToString()},
                    {"Seed", currentSeedIndex.ToString()},
                    {"Platform", "Unity_" + Application.platform.ToString()}
                };
             
                ParseAnalytics.TrackEventAsync(trackingKey, trackingParameters);
                DynamicEvent.Raise(Constants.kEvent_GameCompleted);
            }
        }

        /// <summary>
        /// Continues the story from the named knot and takes the first item of the newest chunk
        /// when it is a string. It then removes that chunk while keeping logic state, so the lookup
        /// leaves no text in the story output. Returns null when the story returns null, the chunk
        /// is empty, or the first item is not a string.
        /// </summary>
        public string TextFromInkAt(string lookUpKnot)
        {
            string useMe = null;
            var result = story.ContinueFrom(lookUpKnot, false);
            if (result != null)
            {
                var content = story.state.LatestChunk.Content; // list of stuff, which could be anything
                story.state.RemoveLastChunkPreservingLogic(); // preserve things like current function calls.
                if (content.Count > 0)
                {
                    useMe = content[0] as string; // hope it's the text we want (Knots only have one set text, through the design of the game).
                }
            }

            return useMe;
        }

        #region IMultiplayerData
        /// <summary>
        /// Snapshots the local player's route, incidents, position, clock time and completion state
        /// into a ghost marked as the local player; completionIndex is the lifetime completion
        /// count.
        /// </summary>
        public GameData.Multiplayer.Ghost CreatePlayerGhost()
        {
            var result = new GameData.Multiplayer.Ghost(player.routeHistory)
            {
                incidents = player.historyOfIncidents,
                lastUpdated = DateTime.UtcNow,
                parsePlaythrough = currentPlaythrough,
                completionIndex = numberOfCompletions,
                completedTrip = player.completedRunthrough,
                haveDied = player.haveDied,
                coordinates = player.coordinates,
                time = clock.currentTime,
                playerName = playerName,
                isLocalPlayer = true
            };

            return result;
        }

        /// <summary>
        /// Like CreatePlayerGhost, but also registers the snapshot with the multiplayer data.
        /// </summary>
        public GameData.Multiplayer.Ghost SavePlayerGhost()
        {
            var playerGhost = CreatePlayerGhost();
            multiplayerData.AddGhost(playerGhost);
            return playerGhost;
        }

        public GameData.Multiplayer.Ghost previousRouteGhost
        {
            get
            {
                return multiplayerData.MostRecentLocalCompletedPlaythrough();
            }
        }
        #endregion IMultiplayerData

        #region ICustomSave
        /// <summary>
        /// Handles both directions through the same helpers. The format version is checked first,
        /// so an incompatible save throws IncorrectSaveFormatException before any state changes; a
        /// missing key reads as -1 and is rejected. On load, the story state is restored first, and
        /// a player is created when none exists so the player data has an instance to load into.
        /// </summary>
        public void OnSaveOrLoad(ref JToken saveData, Utils.Save.Operation operation)
        {
            var ourFormatVersion = Constants.kSaveFormatVersion;
            if (operation == Utils.Save.Operation.Load)
            {
                var theirFormatVersion = saveData.TryChildAsObject<int>("formatVersion", -1);
                if (ourFormatVersion != theirFormatVersion)
                {
                    throw new IncorrectSaveFormatException(theirFormatVersion, ourFormatVersion);
                }
            }
            else
            {
                saveData["formatVersion"] = ourFormatVersion;
            }

            if (operation == Utils.Save.Operation.Save)
            {
                saveData["story"] = story.state.tokenOfData; // optimised to avoid mass commotion that happens when converting to and from objects
            }
            else
            {
                story.state.LoadFromToken(saveData["story"], story);
            }

            if ((operation == Utils.Save.Operation.Load) && (_player == null))
            {
                RecreatePlayer();
            }

            // Goes through the static journeyManager, so the globe view must exist during both
            // save and load.
            var customJourneysOfPlayer = journeyManager.customJourneyManagerMutable;
            Utils.Save.DoSaveOrLoadFor<ICustomJourneyManagerMutable>(ref customJourneysOfPlayer, saveData, "customJourneys", operation);
            Utils.Save.DoSaveOrLoadFor<Player.Player>(ref _player, saveData, "player", operation);
            // The helper's return value is assigned back, so on load the stored seed replaces the
            // current seed index.
            gameSeed = Utils.Save.DoSaveOrLoadFor<int>(gameSeed, saveData, "gameSeed", operation);
            // The app version and the description are only written; they are never read back on
            // load.
            if (operation == Utils.Save.Operation.Save) 
            {
                Utils.Save.DoSaveFor<string>(appVersion.versionNumberString, saveData, "appVersion");
                Utils.Save.DoSaveFor<string>(descriptionOfGame, saveData, "Description");
            }
            Utils.Save.DoSaveOrLoadFor(ref _multiplayerUploadsDisabled, saveData, "multiplayerUploadsDisabled", operation);
        }
        #endregion

        #region Debug
        string descriptionOfGame
        {
            get
            {
                return player.descriptionOfSituation;
            }
        }
        #endregion

        #region Game State
        int gameSeed
        {
            get
            {
                return gameData.random.seedIndex;
            }
            set
            {
                gameData.random.seedIndex = value;
            }
        }
        #endregion

        #region Saving
        private ICollection<Pair<string, EventHandler<DynamicEvent.Args>>> _eventHandlers = new HashSet<Pair<string, EventHandler<DynamicEvent.Args>>>();
        /// <summary>
        /// Each listed event only marks a save as pending, through SaveEventFired; the write itself
        /// happens in Update.
        /// </summary>
        private void SetSaveEvents(ICollection<string> saveEvents)
        {
            foreach (var saveEvent in saveEvents)
            {
                var handler = DynamicEvent.AddListener(saveEvent, (source, data) => SaveEventFired());
                _eventHandlers.Add(new Pair<string, EventHandler<DynamicEvent.Args>>(saveEvent, handler));
            }
        }

        void SaveEventFired()
        {
            // Skips the prologue and any time before safeToSave is set.
            if (!prologueActive && safeToSave)
            {
                SetNeedsSave();
            }
        }

        public void SetNeedsSave()
        {
            _needsSave = true;
        }

        string[] saveGameLocations
        {
            get
            {
                return UserData.EntriesMatching(saveGamesRegex);
            }
        }

        /// <summary>
        /// Matches save entries under Saves/ and captures their numeric index in group 1.
        /// </summary>
        static readonly Regex saveGamesRegex = new Regex("^Saves/Save([0-9]+).bson$");

        /// <summary>
        /// Parses the captured number of each matching entry, in the order UserData.EntriesMatching
        /// returns them.
        /// </summary>
        int[] saveGameIndices
        {
            get
            {
                var entries = saveGameLocations;
                var indices = new int[entries.Length];

                var i = 0;
                foreach (var entry in entries)
                {
                    var match = saveGamesRegex.Match(entry);
                    var index = int.Parse(match.Groups[1].Value);
                    indices[i++] = index;
                }

                return indices;
            }
        }

        /// <summary>
        /// Cached highest save index, where -1 means it has not been found or there are no saves.
        /// Save increments it, RevertSave lowers it, and DeleteSave resets it to -1.
        /// </summary>
        int _lasestSaveIndex = -1;
        int latestSaveIndex
        {
            get
            {
                // While no save exists, the value stays -1, so every read rescans.
                if (_lasestSaveIndex == -1)
                {
                    // lazily search for latest save index
                    foreach (var saveIndex in saveGameIndices)
                    {
                        _lasestSaveIndex = Mathf.Max(saveIndex, _lasestSaveIndex);
                    }
                }

                return _lasestSaveIndex;
            }
        }

        string latestSaveLocation
        {
            get
            {
                var index = latestSaveIndex;
                if (index >= 0)
                {
                    return SaveLocationForIndex(index);
                }
                return null;
            }
        }

        string SaveLocationForIndex (int index)
        {
            return "Saves/Save" + index + ".bson";
        }

        /// <summary>
        /// One past the latest index, so with no saves the first file is Save0.bson; a latest index
        /// of 5 gives Save6.bson.
        /// </summary>
        string nextSaveLocation
        {
            get
            {
                var index = latestSaveIndex + 1;
                return "Saves/Save" + index + ".bson";
            }
        }

        /// <summary>
        /// Writes a new numbered entry instead of overwriting one, advances the cached index to it,
        /// then prunes old entries. Example for a release build keeping 4: after writing Save10,
        /// firstSaveIndexToKeep is 10 - 4 = 6, so Save0 to Save5 are removed and Save6 to Save10
        /// remain.
        /// </summary>
        public void Save()
        {
            if (Utils.Test.isRunningTests)
            {
                // Saving requires Unity to be running in a runtime, which it is not, when running tests.
                return;
            }
            
            var saveTimer = new Timer();

            if (!Constants.kSkipSave)
            {
                var saveLocation = nextSaveLocation;
                // Auto-flush is paused so that the new save and the deletions are flushed together
                // when it resumes.
                Utils.UserData.DisableAutoFlush();
                Utils.Save.DoSaveToUserData(saveLocation, this);
                // nextSaveLocation has already filled the cache, so this moves the index from -1
                // to 0 for the first save, or from N to N+1 afterwards.
                ++_lasestSaveIndex;

                var numberOfSaves = Debug.isDebugBuild ? Constants.kDevelopmentBuildNumSavesInHistory : Constants.kReleaseBuildNumSavesInHistory;
                if (numberOfSaves > 0)
                {
                    var firstSaveIndexToKeep = latestSaveIndex - numberOfSaves;
                    RemoveSavesBefore(firstSaveIndexToKeep);
                }
                Utils.UserData.ResumeAutoFlush();
            }
        }

        void RemoveSavesBefore(int saveIndex)
        {
            // A cutoff of zero or less deletes nothing, so early saves stay until the history
            // count is exceeded.
            if (saveIndex > 0)
            {
                Utils.UserData.DisableAutoFlush();
                foreach (var index in saveGameIndices)
                {
                    if (index < saveIndex)
                    {
                        DeleteSaveAtLocation(SaveLocationForIndex(index));
                    }
                }
                Utils.UserData.ResumeAutoFlush();
            }
        }

        /// <summary>
        /// Gives the location followed by its stored description in parentheses, or "No save".
        /// </summary>
        public string currentSaveDescription
        {
            get
            {
                return GetSaveDescription(latestSaveLocation);
            }
        }

        /// <summary>
        /// Only the highest-numbered save is tried. On a format mismatch the entry is kept and
        /// false is returned. Other errors are rethrown in debug builds. Otherwise the entry is
        /// uploaded, deleted through RevertSave, and Load recurses on the next older save, stopping
        /// when one loads or the remaining candidate does not exist.
        /// </summary>
        public bool Load()
        {
            if (Utils.Test.isRunningTests)
            {
                return false;
            }

            var saveLocation = latestSaveLocation;
            bool success = false;

            if (saveLocation != null)
            {
                if (Utils.UserData.Exists(saveLocation))
                {
                    try
                    {
                        Utils.Save.DoLoadFromUserDataToInstance(this, saveLocation);
                        success = true;
                        if (Analytics.Instance != null)
                        {
                            Analytics.changeScreen("Save Game Successfully Loaded");
                        }
                    }
                    catch (IncorrectSaveFormatException)
                    {
                        if (Analytics.Instance != null)
                        {
                            Analytics.changeScreen("Save Game Discarded (File Format Change)");
                        }
                    }
                    catch (Exception e)
                    {
                        if (Analytics.Instance != null)
                        {
                            Analytics.changeScreen("Save Game Load Failure");
                        }
                        if (Debug.isDebugBuild)
                        {
                            throw;
                        }

                        // The upload reads the bytes synchronously before RevertSave deletes the
                        // entry; the network part continues in the background.
                        UploadFailedSaveDataToParse(saveLocation, e);
                        RevertSave();
                        success = Load();
                    }
                }
            }

            return success;
        }

        #region Restart Game
        /// <summary>
        /// Reloading and restarting are handled by GameController; these methods only choose the
        /// flags.
        /// </summary>
        public void Reload(ReloadFlags reloadFlags)
        {
            gameController.ReloadGame(reloadFlags);
        }

        public void Restart()
        {
            gameController.RestartGame(ReloadFlags.None);
        }

        public void Restart(ReloadFlags reloadFlags)
        {
            gameController.RestartGame(reloadFlags);
        }

        #endregion

        public void Exit()
        {
            gameController.ExitGame();
        }

        string GetSaveDescription(string saveLocation)
        {
            if (saveLocation != null)
            {
                return saveLocation + " (" + Utils.Save.DoLoadDescriptionFromUserData(saveLocation) + ")";
            }
            return "No save";
        }

        /// <summary>
        /// Same as GetSaveDescription but without the location prefix.
        /// </summary>
        public string GetSettingsMenuSaveDescription()
        {
            if (latestSaveLocation != null) 
            {
                return Utils.Save.DoLoadDescriptionFromUserData(latestSaveLocation);
            }
            return "No save";
        }

        /// <summary>
        /// Removes every matching save entry, resets the cached index so the next save is Save0,
        /// and drops any pending save. The completion and win counters are stored under other keys
        /// and survive.
        /// </summary>
        public void DeleteSave()
        {
            Utils.UserData.DisableAutoFlush();
            foreach (var saveLocation in saveGameLocations)
            {
                DeleteSaveAtLocation(saveLocation);
            }
            Utils.UserData.ResumeAutoFlush();

            _lasestSaveIndex = -1;
            _needsSave = false;
        }

        void DeleteSaveAtLocation(string currSaveLocation)
        {
            Utils.UserData.RemoveEntry(currSaveLocation);
        }

        /// <summary>
        /// Deletes the latest save, then walks the cached index down past gaps to the next existing
        /// save. Example: with Save3 and Save5, deleting Save5 steps to 4, which is missing, then
        /// to 3. The loop stops at 0 even when Save0 is missing, so latestSaveLocation stays
        /// non-null.
        /// </summary>
        public void RevertSave()
        {
            if (latestSaveLocation != null)
            {
                DeleteSaveAtLocation(latestSaveLocation);
                while ((_lasestSaveIndex > 0) && !Utils.UserData.Exists(latestSaveLocation))
                {
                    --_lasestSaveIndex;
                }
            }
        }

        public void InjectFeedbackUploadedSave(string saveRefId)
        {
            InjectSaveFromUploadAndRestartGame("FeedbackSaveUpload", saveRefId);
        }

        public void InjectFailedLoadUploadedSave(string saveRefId)
        {
            InjectSaveFromUploadAndRestartGame("LoadFailure", saveRefId);
        }

        /// <summary>
        /// Fetches an uploaded object by class name and id on a background task and downloads its
        /// SaveData file there. On the main thread it then replaces every local save with that data
        /// and reloads with multiplayer uploads disabled. DeleteSave resets the index first, so the
        /// data is written as Save0. A null result or a missing file leaves the local saves
        /// untouched.
        /// </summary>
        void InjectSaveFromUploadAndRestartGame(string uploadObjectClassName, string saveRefId)
        {
            _savesAreDisabled = true;
            Task.Run( 
                () =>
                {
                    var query = ParseObject.GetQuery(uploadObjectClassName);
                    query.GetAsync(saveRefId).ContinueWith( 
                        task1 =>
                        {
                            if (task1.IsCompleted)
                            {
                                var result = task1.Result;
                                if (result != null)
                                {
                                    var file = result["SaveData"] as ParseFile;
                                    if (file != null)
                                    {
                                        byte[] saveData;
                                        using (var client = new WebClient())
                                        {
                                            saveData = client.DownloadData(file.Url);
                                        }

                                        // The user data changes and the reload are moved back to
                                        // the main thread, because Reload drives Unity objects.
                                        TaskUtils.RunOnMainThread(
                                            () =>
                                            {
                                                DeleteSave();
                                                UserData.WriteBytes(nextSaveLocation, saveData);
                                                Reload(ReloadFlags.DisableMultiplayerUploads);
                                            });
                                    }
                                }
                            }
                        });
                });
        }

        /// <summary>
        /// Raw bytes of the highest-numbered save entry.
        /// </summary>
        public byte[] latestSaveData
        {
            get
            {
                return Utils.UserData.ReadBytes(latestSaveLocation);
            }
        }
		#endregion

		#region Unity Lifecycle

        /// <summary>
        /// Runs before Start, so the cached components exist when Start hooks up its listeners; the
        /// GlobeCamera and Audio children must be present.
        /// </summary>
        void Awake()
        {
            // we want the prefab version of the Game gameObject to be able to access all the statics
            _instance = this;

            numberOfCompletions = Utils.UserData.ReadInt(numberOfCompletionsUserDataLocation, 0);
            numberOfWins = Utils.UserData.ReadInt(numberOfWinsUserDataLocation, 0);

            _story = GetComponent<Story>();
            _globeController = GetComponent<GlobeController>();
            var globeCamera = gameObject.FindChildWithName("GlobeCamera");
            _globeCameraControls = globeCamera.GetComponent<GlobeCameraControls>();
            _globeControls = GetComponent<GlobeControls>();
            _gameAudio = gameObject.FindChildWithName("Audio").GetComponent<Audio.GameAudio>();
            _gameController = GetComponent<GameController>();
            _storeWrapper = GetComponent<StoreWrapper>();

            SetSaveEvents(new List<string>() { "PlayerChangedState", "PlayerInventoryModified" });
        }

        /// <summary>
        /// Login starts only outside tests; the refresh that follows waits in Update until login
        /// and game setup have both happened.
        /// </summary>
        void Start()
        {
            SetUpGameEvents();

            if (Constants.kEnableMultiplayer
                && !Test.isRunningTests)
            {
                multiplayerData.InitiateLogin();
            }
        }

        void OnDestroy()
        {
            ClearEvents();
            _instance = null;
        }

        /// <summary>
        /// Starts true, so the clock is not paused at launch; the second field holds the raw value
        /// from OnApplicationFocus until Update applies it.
        /// </summary>
        bool _applicationHasFocus = true;
        bool _backendApplicationHasFocus = true;

        void Update()
        {
            if (isMultiplayerLoggedIn && _tryMultiplayerRefresh)
            {
                multiplayerData.Refresh();
                _tryMultiplayerRefresh = false;
            }

            if (_needsSave)
            {
                _needsSave = false;
                Save();
            }

            // While travelling or before the game begins, the effective value differs from the raw
            // one, so the setter runs every frame. This re-evaluation is what pauses the clock
            // once a journey ends while the application is unfocused.
            if (applicationHasFocus != _backendApplicationHasFocus)
            {
                applicationHasFocus = _backendApplicationHasFocus;
            }

            // The upload trigger is created only after setup is complete and login has succeeded,
            // whichever of the two happens last.
            if (isGameSetupComplete && isMultiplayerLoggedIn && (_parseSaveUploadTrigger == null))
            {
                CreateParseSaveUploadTrigger();
            }

            if (!hasBegunGameAndVisitedMarketAndZoomedOut)
            {
                if (CheckIfHasBegunGameAndVisitedMarketAndZoomedOut())
                {
                    hasBegunGameAndVisitedMarketAndZoomedOut = true;
                }
            }

            // Runs once, after the route demonstration has finished: it slows the camera controls
            // view to 0.25, then shows the controls after a delay of 1.5, marking the speed to be
            // reset once the controls are fully shown.
            if (!hasBegunGameAndVisitedMarketAndZoomedOutAndFinishedDisplayingRoutes && hasBegunGameAndVisitedMarketAndZoomedOut && !globeController.journeyRevealController.routeDemonstrationIsActive)
            {
                hasBegunGameAndVisitedMarketAndZoomedOutAndFinishedDisplayingRoutes = true;
                GameViews.Static.cameraControlsView.speed = 0.25f;
                CoroutineHelper.Delay(() =>
                    {
                        GameViews.Static.cameraControlsView.resetSpeedOnFullyShown = true;
                        gameController.ShowCameraControls();
                    }, 1.5f);
            }
        }

        /// <summary>
        /// Only records the value; Update applies it, so focus changes take effect on the next
        /// frame.
        /// </summary>
        void OnApplicationFocus(bool hasFocus)
        {
            _backendApplicationHasFocus = hasFocus;
        }

        // This is one of those few situations where Game *must* know about the UI, because it has to wait until the UI is really visible and zoomed in and available (or they've travelled somewhere)
        // before doing stuff like telling settings.persistent_ui to start saving whether it's been shown or not.
        bool CheckIfHasBegunGameAndVisitedMarketAndZoomedOut()
        {
            // Past 44 clock hours the condition holds on its own. Otherwise the game must have
            // begun, and the player must either be away from London or have the globe camera out
            // of zoomed mode while player.firstMarketVisit is set.
            if (clock.currentTime.hours > 44)
            {
                // always true after explore panel has definitely been seen
                return true;
            }

            if (hasBegunGame)
            {
                if (player.currentCity == null || !player.currentCity.isLondon)
                {
                    // always true after departing from london
                    return true;
                }

                // for now these two are the same as Discard panel is removed for London, but just doing this for neatness 
                if (globeCameraControls.mode != GlobeCameraControls.Mode.Zoomed && player.firstMarketVisit)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Adds the trigger as a component of this object, then replays state it would have missed,
        /// the disabled-uploads flag and game setup completion, so it does not matter whether it is
        /// created before or after those happen.
        /// </summary>
        void CreateParseSaveUploadTrigger()
        {
            if ((_parseSaveUploadTrigger == null) && Constants.kEnableMultiplayer && GameData.Multiplayer.Constants.kEnableSaveToParse && multiplayerData.isLoggedIn)
            {
                _parseSaveUploadTrigger = gameObject.AddComponent<ParseSaveUploadTrigger>();
                _parseSaveUploadTrigger.transform.SetParentKeepingLocalTransform(gameObject.transform);
                if (_multiplayerUploadsDisabled)
                {
                    _parseSaveUploadTrigger.DisableUploads();
                }
                if (isGameSetupComplete)
                {
                    _parseSaveUploadTrigger.GameSetupComplete();
                }
            }
        }

        /// <summary>
        /// Creates the trigger on demand when the multiplayer conditions hold, so callers still get
        /// null otherwise.
        /// </summary>
        ParseSaveUploadTrigger parseSaveUploadTrigger
        {
            get
            {
                if (_parseSaveUploadTrigger == null)
                {
                    CreateParseSaveUploadTrigger();
                }

                return _parseSaveUploadTrigger;
            }
        }
		#endregion

		#region Utils
	    /// <summary>
	    /// Calls Destroy on the previous Player component, instantiates a fresh prefab, and sets it
	    /// as the story's variable observer so story variable changes reach the new player. It then
	    /// parents the player under this object and raises PlayerCreated.
	    /// </summary>
	    void RecreatePlayer()
	    {
        	if (_player != null)
      	    {
        	    Destroy(_player);
        	}

      	    _player = Instantiate(playerPrefab).GetComponent<Player.Player>();
      	    _story.state.storyVariableObserver = _player;
      	    _player.transform.parent = transform;

      	    DynamicEvent.Raise(Constants.kEvent_PlayerCreated);
	    }

        /// <summary>
        /// Reads the bytes synchronously, then saves the file and a LoadFailure record holding the
        /// exception text, the file and the build version, both asynchronously; the results are not
        /// acted on. InjectFailedLoadUploadedSave fetches such records by id.
        /// </summary>
        void UploadFailedSaveDataToParse(string loadLocation, Exception e)
        {
            var data = UserData.ReadBytes(loadLocation);
            var file = new ParseFile("SaveStateLoadFailure.data", data);
            file.SaveAsync().ContinueWith( task =>
                {
                    if (task.IsCompleted)
                    {
                        var uploadRef = ParseObject.Create("LoadFailure");
                        uploadRef.ACL = ParseHelpers.defaultACL;
                        uploadRef["Description"] = "Exception: " + e;
                        uploadRef["SaveData"] = file;
                        uploadRef["buildVersion"] = appVersion.versionWithTimeStamp;
                        uploadRef.SaveAsync().ContinueWith(
                            task2 =>
                            {
                                if (task2.IsCompleted)
                                {
                                    // do nothing
                                }
                            });
                    }
                });
        }

	    /// <summary>
	    /// Null when no globe view is registered.
	    /// </summary>
	    static IJourneyManager journeyManager
	    {
	        get
	        {
	        	if (GameViews.Static.globeView == null)
	        	{
	        		return null;
	        	}

	            return GameViews.Static.globeView.journeyManager;
	        }
	    }

		/// <summary>
		/// These accessors read the shared GameData and GameViews statics on every use, so they
		/// return whatever those hold at the time of the call.
		/// </summary>
		static IMultiplayerData multiplayerData
		{
			get
			{
                return GameData.Static.multiplayerData;
			}
		}

		static IMutableClock clock
		{
			get
			{
                return GameData.Static.clock;
			}
		}

		static IGameRandom random
		{
			get
			{
				return GameData.Static.random;
			}
		}

		IGameData gameData
		{
			get
			{
                return GameData.Static.gameData;
			}
		}

		IGlobeView globeView
		{
			get
			{
				return GameViews.Static.globeView;
			}
		}
		#endregion
    }
}
