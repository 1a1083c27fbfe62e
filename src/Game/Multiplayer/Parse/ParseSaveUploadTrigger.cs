/*
 * Uploads the player's playthrough as a ghost and records leaderboard incidents in response to
 * game events. Construction and StartNewPlaythrough both reset listeners to a single
 * "GameSetupComplete" handler, which removes itself and then subscribes to the upload events
 * together with the incident events. Uploads need a non-empty route history and are limited to one
 * per 30 seconds of unscaled time; DisableUploads also stops incident reporting.
 */
using System;
using System.Collections.Generic;

using UnityEngine;
using Utils;
using Game.Player;
using GameData.Multiplayer;
using GameResources.MapData;

namespace Game.Multiplayer.Parse {
    public class ParseSaveUploadTrigger : MonoBehaviour {

        /// <summary>
        /// Sentinel meaning no upload has happened yet.
        /// </summary>
        const float kInvalidTimeOfLastUpload = -1;
        const float kMinTimeBetweenUploads = 30;


        private bool _disableUploads;
        public void DisableUploads() { _disableUploads = true; }

        float _timeOfLastUpload = kInvalidTimeOfLastUpload;

        DynamicEventHelper _eventHelper = new DynamicEventHelper();


        public ParseSaveUploadTrigger() {
            ResetGameEvents();
        }

        public void OnDestroy() {
            // Removes every registered handler so none are left pointing at a destroyed component.
            _eventHelper.RemoveAllListeners();
        }


        public void StartNewPlaythrough() {
            ResetGameEvents();
        }


        private void ResetGameEvents() {

            // Clears the upload listeners from an earlier playthrough, so a new game waits for its
            // own setup again.
            _eventHelper.RemoveAllListeners();

            // wait for game setup to complete (only once) -->
            _eventHelper.AddListener("GameSetupComplete", (object source, DynamicEvent.Args args) => { GameSetupComplete(); });
            // <-- wait for game setup to complete (only once)

        }


        public void GameSetupComplete() {
            
            // Removing the setup listener makes it fire once per reset.
            _eventHelper.RemoveListeners("GameSetupComplete");

            SetupUploadCausingGameEvents();
        }
        

        private void SetupUploadCausingGameEvents() {

            // One handler serves every event; it checks the event name to decide between uploading
            // and incident reporting.
            _eventHelper.AddListeners(allEvents, (object source, DynamicEvent.Args data) => { GameEventTriggeredUpload(data); });
        }


        private void GameEventTriggeredUpload(DynamicEvent.Args eventData) {

            if (!_disableUploads) {

                // should we upload our playthrough?
                if (uploadCausingGameEvents.Contains(eventData.name) && player.routeHistory.historyItems.Count > 0) {
                    UploadUpdatedPlaythrough();
                }

                // should we report an incident for the the multiplayer leaderboard?
                Incident localIncident = Incident.IncidentWithGameEvent(eventData);
                // Incident checking runs for every event, upload-causing ones included.
                if (localIncident != null) {
                    // and add to the leaderboard
                    multiplayerData.AddLocalIncident(localIncident);
                }

            }

        }


        private bool GetIfShouldUploadPlaythroughAndUpdateTimer() {
            float currentTime = UnityEngine.Time.unscaledTime;
            // The first call treats the gap as exactly the minimum, so it passes. Example: last
            // upload at 100 s; at 125 s the gap is 25, refused; at 131 s it passes and 131 becomes
            // the new mark.
            float timeDeltaSinceLastUpload = _timeOfLastUpload == kInvalidTimeOfLastUpload ? kMinTimeBetweenUploads : currentTime - _timeOfLastUpload;

            bool shouldUploadPlaythrough = timeDeltaSinceLastUpload >= kMinTimeBetweenUploads;
            // The mark moves only on a permitted upload, so refused events do not push the next
            // one back.
            if ( shouldUploadPlaythrough )
                _timeOfLastUpload = currentTime;

            return shouldUploadPlaythrough;
        }


        private void UploadUpdatedPlaythrough() {
            if (GetIfShouldUploadPlaythroughAndUpdateTimer()) {
                // The ghost is built only after the throttle passes.
                GameData.Multiplayer.Ghost ghost = game.CreatePlayerGhost();

                multiplayerData.UploadUpdatedPlaythrough(ghost);
            }
        }



        /// <summary>
        /// A fresh list is built on each access.
        /// </summary>
        private ICollection<string> uploadCausingGameEvents {
            get {
                return new List<string>{
                Player.Constants.kEvent_PlayerArrivedAtCity, "ClockDayChanged", // So don't get triggered on new games
                       GameViews.Share.Constants.kEvent_GameDidTapShare, // shared the current state
                    "GameCompleted" // completed game 

                };
            }
        }


        private ICollection<string> incidentEvents { get { return Incident.supportedGameEventNames; } }

        /// <summary>
        /// Upload event names come first, followed by the incident event names.
        /// </summary>
        private ICollection<string> allEvents { get { return uploadCausingGameEvents.Concat( incidentEvents ); } }

        private static IGame game { get { return global::Game.Static.game; } }
		private static IPlayer player { get { return global::Game.Static.player; } }
		private static IMultiplayerData multiplayerData { get { return GameData.Static.multiplayerData; } }

    }

}
