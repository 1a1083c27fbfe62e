/*
 * Turns named game events into globe selection, highlighting and camera moves. Awake registers the
 * listeners and OnDestroy removes them, so the handlers run only while the component exists.
 * Handlers reach the shared game, player, globe controller and camera controls through static
 * accessors, which return null when no game exists. Focusing tracks the player while a journey is
 * active and otherwise zooms on the current city. Zooming out highlights the available routes and
 * frames the reachable destinations, unless new journeys are being demonstrated or exactly one
 * journey can be taken now; in that case the travel-menu path selects its destination.
 */
using System.Collections.Generic;
using System.Linq;
using GameData.Clues;
using GameData.Multiplayer;
using GameResources.MapData;
using Game.Player;
using GameViews.Globe;
using UnityEngine;
namespace Game
{
    public class GlobeControls : MonoBehaviour
    {
        //MonoBehaviour methods
        void Awake()
        {
            SetupGameEvents();
        }

        void OnDestroy()
        {
            UnregisterGameEvents();
        }

        /// <summary>
        /// Holds every listener added in SetupGameEvents so that UnregisterGameEvents can remove
        /// them all in one call.
        /// </summary>
        private DynamicEventHelper _eventHelper = new DynamicEventHelper();
        private void SetupGameEvents()
        {
            _eventHelper.AddListener("GameSetupComplete", (object source, DynamicEvent.Args data) => { GameSetupComplete(); }); 
            _eventHelper.AddListener("PlayerLeftCity", (object source, DynamicEvent.Args data) => { PlayerLeftCity(); });
            _eventHelper.AddListener("PlayerBeganTravellingTo", (object source, DynamicEvent.Args data) => { PlayerBeganTravelling(); });
            _eventHelper.AddListener("CityMenuTravelChosen", (object source, DynamicEvent.Args data) => { CityMenuTravelChosen(); });
            // The payload is cast directly from the "clue" key, so whoever raises this event must
            // supply a Clue under that key; the ghost event below has the same rule for "ghost".
            _eventHelper.AddListener("InfoCardTappedClue",
                (object source, DynamicEvent.Args data) => {InfoCardTappedClue((Clue) data.data["clue"]);});
            _eventHelper.AddListener("InfoCardTappedGhost", 
                (object source, DynamicEvent.Args data) => {InfoCardTappedGhost((Ghost) data.data["ghost"]);});
            _eventHelper.AddListener("MultiplayerCollectionPlayersUpdated",
                (object source, DynamicEvent.Args data) => {MultiplayerCollectionUpdated();});
        }
        
        private void UnregisterGameEvents()
        {
            _eventHelper.RemoveAllListeners();
        }
        
        private void GameSetupComplete()
        {
            // During the prologue the camera is left where it is; otherwise it moves to the player
            // once setup ends.
            if (!game.prologueActive)
            {
                FocusOnPlayer();
            }
        }
        
        /// <summary>
        /// False when the globe controller or its reveal controller is absent, so callers need no
        /// null checks of their own.
        /// </summary>
        public bool routeDemonstrationIsActive => journeyRevealController != null && journeyRevealController.routeDemonstrationIsActive;

        void PlayerLeftCity()
        {
            // The selection and the route highlights are cleared together, so no destination stays
            // marked once the player has left the city.
            SelectCity(null);
            UnhighlightAvailableJourneysAndDestinations();
        }

        void PlayerBeganTravelling()
        {
            FocusOnPlayer();
        }

        public void FocusOnPlayer()
        {
            // The cast picks the IMutableCity overload of SelectCity, so null clears the city
            // selection. The ghost group is also cleared before a camera target is chosen.
            globeController.SelectCity((IMutableCity)null);
            globeController.selectedGhostGroup = null;
            // An active journey takes priority, and the camera tracks the player's globe object.
            // The current city is zoomed only when no journey is active. With neither, the camera
            // is not moved.
            if (player.activeJourney != null)
            {
                globeCameraControls.SetTargetObject(globeController.globeView.player.gameObject, GlobeCameraControls.Mode.TravelTrack);
            }
            else if (player.currentCity != null)
            {
                // The view city is looked up by the player's city name through the indexer, so
                // that name is expected to be in the dictionary.
                ICity city = globeController.globeView.cityManager.cities[player.currentCity.name];
                TryZoomOnCity(city);
            }
        }

        public bool TryZoomOnCity(ICity city)
        {
            // Only the player's current city can be zoomed. Any other city, or null, returns false
            // and leaves the camera alone.
            if (city != null && city.cityInfo == player.currentCity)
            {
                globeCameraControls.SetTargetObject(city.GetGameObject(), GlobeCameraControls.Mode.Zoomed);
                return true;
            }

            return false;
        }

        void CityMenuTravelChosen()
        {
            CityZoomOutSequence();

            ICollection<IJourneyInfo> journeysAvailableNow = player.journeysAvailableToLeaveNow;
            // With exactly one journey leaving now, its destination is selected at once. This is
            // the same case in which CityZoomOutSequence skips framing the destinations.
            if (journeysAvailableNow.Count == 1)
            {
                ICityInfo selected = journeysAvailableNow.First().destinationCity;
                SelectCity(selected);
            }
        }

        void InfoCardTappedClue(Clue clue)
        {
            List<ICityInfo> cities = clue.citiesOfClue;
            if (!cities.IsNullOrEmpty())
            {
                // The last city in the clue's list is chosen. A null or empty list does nothing.
                ICityInfo newDestination = cities.Last();
                game.globeCameraControls.SetLookAtCoordinates(newDestination.location, 0.2f, true);
                game.globeController.SelectCity(newDestination);
            }
        }

        void InfoCardTappedGhost(Ghost ghost)
        {
            globeController.selectedGhost = ghost;
        }

        public void MultiplayerCollectionUpdated()
        {
            // Copies the game's previous-route ghost into the globe controller each time the
            // multiplayer player collection changes.
            globeController.previousRouteGhost = game.previousRouteGhost;
        }

        public void CityArrivalSequence()
        {
            FocusOnPlayer();
            // The route history is refreshed after the camera has been refocused on the arrival
            // city.
            globeController.RefreshRouteHistory();
        }

        public void CityZoomOutSequence()
        {
            HighlightAvailableJourneysAndDestinations();
            
            // While new journeys are being demonstrated, the camera is left to the demonstration,
            // but the highlighting above still applies.
            if (!globeController.isDemonstratingNewJourneys)
            {
                if (player.journeysAvailableToLeaveNow.Count != 1) //and not automatically going to a city
                {
                    FrameDestinationsWithCamera();
                }
            }
        }

        void SelectCity(ICityInfo city)
        {
            globeController.SelectCity(city);
        }

        public void DidSelectCity(ICityInfo city)
        {
            if (city != null)
            {
                // The camera targets the journey only when CurrentAvailableJourneyFor returns one.
                // A null city, or a city with no available journey, leaves the camera unchanged.
                IJourneyInfo availableJourney = player.CurrentAvailableJourneyFor(city);
                if (availableJourney != null)
                {
                    globeCameraControls.SetTargetJourney(availableJourney);
                }
            }
        }
        
        void HighlightAvailableJourneysAndDestinations()
        {
            globeController.highlightAvailableJourneys = true;
            globeController.highlightAvailableDestinationCities = true;
        }
        
        void UnhighlightAvailableJourneysAndDestinations()
        {
            globeController.highlightAvailableJourneys = false;
            globeController.highlightAvailableDestinationCities = false;
        }

        void FrameDestinationsWithCamera()
        {
            ICollection<ICityInfo> destinations = player.availableDestinationCities;
            IList<Vector2> coordinates = new List<Vector2>();
            // Destinations are framed when there are any. With a null or empty collection, only
            // the current city is framed, and with no current city either, nothing is framed.
            // Example: three destinations give three coordinates to FrameCoordinatesInArray.
            if (destinations != null && destinations.Count > 0)
            {
                foreach (ICityInfo destination in destinations)
                {
                    coordinates.Add(destination.location);
                }
            }
            else if (player.currentCity != null)
            {
                coordinates.Add(player.currentCity.location);
            }

            if (coordinates.Count > 0)
            {
                globeCameraControls.FrameCoordinatesInArray(coordinates, true);
            }
        }
        
        //Convenience Accessors
        private static GameData.IGameData gameData
        {
            get
            {
                return GameData.Static.gameData;
            }
        }

        private static IGame game
        {
            get
            {
                return Static.game;
            }
        }

        private static IPlayer player
        {
            get
            {
                return Static.player;
            }
        }

        private static GlobeController globeController
        {
            get
            {
                // Null when no game exists; routeDemonstrationIsActive depends on this through
                // journeyRevealController.
                if (game == null)
                {
                    return null;
                }

                return game.globeController;
            }
        }

        private static GlobeCameraControls globeCameraControls
        {
            get
            {
                if (game == null)
                {
                    return null;
                }

                return game.globeCameraControls;
            }
        }

        private static JourneyRevealController journeyRevealController
        {
            get
            {
                // Chains through globeController, so a missing game or controller gives null
                // rather than an exception.
                if (globeController != null)
                {
                    return globeController.journeyRevealController;
                }

                return null;
            }
        }
    }
}
