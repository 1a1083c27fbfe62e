/*
 * Maps key presses to globe and view actions: Tab, Left/A and Right/D step through the player's
 * available destination cities; Backspace goes back or closes a view; Escape toggles the settings
 * view; Enter confirms. Update handles at most one key per frame, in a fixed order of priority,
 * and ignores every key while the intro view is shown. Each handler checks the open views in turn
 * and stops at the first that applies, so an open overlay takes the key before the globe does.
 * City stepping finds the selected city's index in the destination list and selects a neighbouring
 * entry.
 */
using UnityEngine;

using System.Collections.Generic;
using System.Linq;
 using GameResources.MapData;

public class KeyboardControls : MonoBehaviour {

    /// <summary>
    /// These accessors read the global instances again on every use, so no references are held
    /// between frames.
    /// </summary>
    static GameViews.IGameViews gameViews { get { return GameViews.Static.gameViews; } }
    static GameData.IGameData gameData { get { return GameData.Static.gameData; } }
    static Game.IGame game { get { return Game.Static.game; } }
    static Game.Player.IPlayer player { get { return Game.Static.player; } }

    void Update() {

        if (gameViews.introView != null && gameViews.introView.isShown) {
            return;
        }

        // Each branch returns, so when several keys go down in the same frame only the first one
        // in this order is handled.
        if(Input.GetKeyDown(KeyCode.Tab)) {
            PressTab();
            return;
        }

        if (Input.GetKeyDown(KeyCode.LeftArrow) || Input.GetKeyDown(KeyCode.A)) {
            PressLeft();
            return;
        }

        if (Input.GetKeyDown(KeyCode.RightArrow) || Input.GetKeyDown(KeyCode.D)) {
            PressRight();
            return;
        }

        if (Input.GetKeyDown(KeyCode.Backspace)) {
            PressBackspace();
            return;
        }

        if(Input.GetKeyDown(KeyCode.Escape)) {
            PressEscape();
            return;
        }

        // enter pressed
        if (Input.GetKeyDown(KeyCode.KeypadEnter) || Input.GetKeyDown(KeyCode.Return)) {
            PressReturn();
        }
    }

    private void PressLeft() {

        // City stepping only works while the player is in a city and the globe camera has no
        // target object.
        if (player.currentCity != null && game.globeCameraControls.targetObject == null) {

            // An open settings, market or departure view blocks city stepping.
            if (gameViews.settingsView.isShown || gameViews.marketAndLuggageView.isShown || gameViews.departureView.isShown)
                return;

            GetPreviousCity();
        }
    }


    private void PressRight() {

        if (player.currentCity != null && game.globeCameraControls.targetObject == null) {

            if (gameViews.settingsView.isShown || gameViews.marketAndLuggageView.isShown || gameViews.departureView.isShown)
                return ;

            GetNextCity();
        }

    }

    private void PressTab() {

        if (player.currentCity != null && game.globeCameraControls.targetObject == null) {

            if (gameViews.settingsView.isShown || gameViews.marketAndLuggageView.isShown || gameViews.departureView.isShown)
                return;

            // Shift+Tab steps backwards, and plain Tab steps forwards.
            if (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift)) {
                GetPreviousCity();
            }
            else {
                GetNextCity();
            }
        }
    }

    private void GetPreviousCity() {

        // With no available journeys nothing is selected.
        if (player.currentAvailableJourneys.IsEmpty())
            return;

        int currentIndex = GetCurrentCityIndex();
        IList<ICityInfo> destinationCities = player.availableDestinationCities.ToList();

        // An index of -1 means no city is selected or the selected city is not in the destination
        // list; the first destination is selected instead.
        if (currentIndex == -1) {
            SelectCity(destinationCities[0]); // Select first city if none selected
            return;
        }


        // currentIndex - 1 is -1 when the first destination is selected, and it is passed to
        // GetRepeating unchanged.
        SelectCity(destinationCities.GetRepeating(currentIndex - 1));
    }

    private void GetNextCity() {

        if (player.currentAvailableJourneys.IsEmpty())
            return;

        int currentIndex = GetCurrentCityIndex();
        IList<ICityInfo> destinationCities = player.availableDestinationCities.ToList();

        if (currentIndex == -1) {
            SelectCity(destinationCities[0]); // Select first city if none selected
            return;
        }

        SelectCity(destinationCities.GetRepeating(currentIndex + 1));
    }



    /// <summary>
    /// The destination list is rebuilt here, so the index refers to the same order that
    /// GetPreviousCity and GetNextCity build.
    /// </summary>
    private int GetCurrentCityIndex() {
        int currentIndex = -1;
        IList<ICityInfo> destinationCities = player.availableDestinationCities.ToList();

        if (game.globeController.selectedCity != null) {
            currentIndex = destinationCities.FindIndex(game.globeController.selectedCity.cityInfo);
        }

        return currentIndex;
    }

    /// <summary>
    /// Backspace is passed to the first open view in this order; with no view open, a selected city
    /// is deselected.
    /// </summary>
    private void PressBackspace() {
        if (gameViews.settingsView.isShown) {
            gameViews.settingsView.PressBackKey();
            return;
        }

        if(gameViews.overviewView.isShown) {
            Debug.Log ("Enter Pressed: Overview Shown");
            return;
        }

        if(gameViews.marketAndLuggageView.isShown) {
            gameViews.marketAndLuggageView.Hide();
            return;
        }

        if(gameViews.departureView.isShown) {
            gameViews.departureView.PressBackKey();
            return;
        }

        // if a city is selected
        if (game.globeController.selectedCity != null) {
            Debug.Log(game.globeController.selectedCity);
            // raise event to tell globe camera controls to zoom out a little
            DynamicEvent.Raise(
                "Zoom", new Dictionary<string, object> {
                    {"zoom", -0.1f}
                }
            );

            game.globeController.DeselectCity();
        }


    }

    private void PressEscape() {
        // Escape does nothing while the full-screen question view is shown.
        if (!gameViews.fullScreenQuestionView.isShown) {
            gameViews.settingsView.isShown = !gameViews.settingsView.isShown;
        }
    }

    /// <summary>
    /// Enter goes to the settings or departure view when one is open, is ignored when the overview,
    /// story or market view is shown, and otherwise acts on the globe selection.
    /// </summary>
    private void PressReturn() {

        if (gameViews.settingsView.isShown) {
            gameViews.settingsView.PressEnterKey();
            return;
        }

        if(gameViews.overviewView.isShown) {
            Debug.Log ("Enter Pressed: Overview Shown");
            return;
        }

        if (gameViews.storyView.isShown)
            return;

        if(gameViews.marketAndLuggageView.isShown) {
            Debug.Log ("Enter Pressed: Market/Lugagge Shown");
            return;
        }

        if (gameViews.departureView.isShown) {
            gameViews.departureView.PressEnterKey();
            return;
        }

        // if a city is selected
        if (game.globeController.selectedCity != null) {
            // if it's the current city
            if (game.globeController.selectedCity.cityInfo == player.currentCity) {
                SelectCity(player.currentCity);
            } else {
                // If we have an available journey, go thru with departure
                GameResources.MapData.IJourneyInfo journeyInfo = player.CurrentAvailableJourneyFor(game.globeController.selectedCity.cityInfo);
                // The departure view opens only when the journey to the selected city can be taken
                // now.
                if(player.journeysAvailableToLeaveNow.Contains(journeyInfo)) {
                    game.gameController.ShowDepartureViewControllerForJourney(journeyInfo);
                }
            }
        } else if(game.globeController.selectedCity == null && player.currentCity != null) {
            SelectCity(player.currentCity);
        }

    }

    /// <summary>
    /// Selects the specified the city.
    /// </summary>
    /// <param name="cityInfo">City info.</param>
    private void SelectCity(ICityInfo cityInfo) {
        game.globeController.SelectCity(cityInfo);
    }
}
