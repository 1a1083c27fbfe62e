/*
 * Central game contract: setup state, the story, the player, scene components such as the globe
 * camera and audio, multiplayer status, playthrough flags, stats, and save, load and restart
 * actions. Other code reaches it through Static.game. MusicController, for example, reads
 * globeCameraControls, gameController and gameAudio from it, and treats a null game as silence.
 */
using GameData.Journeys;
using GameData.Multiplayer;
using GameResources.Items;
using GameResources.MapData;
using Teltedor;
using Utils;
using GameResources.Conversation;
using Game;

namespace Game
{
    public interface IGame
    {
        // Control:
        bool isGameSetupComplete { get; }

        // Core:
        Story story { get; }

        // Data:
        Player.IPlayer player { get; }
        /// <summary>
        /// IVersionNumber supplies major and minor numbers, build type and string forms.
        /// </summary>
        IVersionNumber appVersion { get; }
        
        // State:
        bool applicationHasFocus { get; }

        // External components:
        GlobeController globeController { get; }
        GlobeCameraControls globeCameraControls { get; }
        GlobeControls globeControls { get; }
        Audio.GameAudio gameAudio { get; }
        GameController gameController { get; }
        StoreWrapper store { get; }
        
        // Multiplayer:
        bool isMultiplayerLoggedIn { get; }
        bool areMultiplayerUploadsDisabled { get; }
        void DisableMultiplayerUploads();
        
        // Playthrough:
        string currentPlaythroughId { get; }
        bool prologueActive { get; set; }
        bool hasBegunGame { get; }
        bool hasBegunGameAndVisitedMarketAndZoomedOut { get; set; }
        bool hasBegunGameAndVisitedMarketAndZoomedOutAndFinishedDisplayingRoutes { get; set; }
        bool epilogueActive { get; set; }
        /// <summary>
        /// Returned as the mutable manager, so any holder of IGame can change custom journeys.
        /// </summary>
        ICustomJourneyManagerMutable customJourneys { get; }
        
        // Stats:
        int numberOfCompletions { get; }
        int numberOfWins { get; }
        string playerName { get; }
        bool safeToSave { get; set; }

        // UI Actions:
        void SetupNewTrip();

        void Reset();
        void SetNeedsSave();
        string GetSettingsMenuSaveDescription();
        bool Load();
        
        /*!
         * @brief Sets up game components and data.
         */
        void Reload(ReloadFlags reloadFlags);

        /// <summary>
        /// The parameterless Restart sits beside an overload that takes ReloadFlags.
        /// </summary>
        void Restart();
        void Restart(ReloadFlags reloadFlags);
        void Exit();

        void DeleteSave();
        void RevertSave();

        void Save();
        void InjectFeedbackUploadedSave(string saveRefId);
        void InjectFailedLoadUploadedSave(string saveRefId);
        /// <summary>
        /// Raw bytes of the latest save.
        /// </summary>
        byte[] latestSaveData { get; }

        // ghosts

        Ghost CreatePlayerGhost();
        /// <summary>
        /// CreatePlayerGhost and SavePlayerGhost both return a Ghost; previousRouteGhost is
        /// read-only.
        /// </summary>
        Ghost SavePlayerGhost();
        Ghost previousRouteGhost { get; }

        //calling text from ink
        string TextFromInkAt(string lookUpKnot);
    }
}
