/*
 * Drives the journey overview screen. Opening sets a mode that chooses which buttons appear. The
 * show animation's hooks then build statistic titles from the player's route history and game
 * state, fill the header, and switch the globe to an auto-spinning overview look. While fully
 * shown, a timer rotates the titles through one statistic entry at a time, and clicking an entry
 * skips ahead and restarts the timer. Hiding restores the globe, detaches the timer handler and
 * destroys the current entry, while the share and continue buttons lead to a link dialog or back
 * to the game.
 */
using UnityEngine;
using UnityEngine.Assertions;

using System;
using System.Collections.Generic;

using TMPro;

using GameViews.Globe;

namespace GameViews.Overview
{
	public class OverviewView : ShowHideViewUsingAnimatorBase, IOverviewView
	{
		public enum OverviewViewMode
		{
			Share,
			GameComplete
		};
		/// <summary>
		/// Only changed through the private mode setter, which also applies the button layout.
		/// </summary>
		OverviewViewMode _mode = OverviewViewMode.Share;

		public OverviewButton overviewButton;

		/// <summary>
		/// Carousel texts, rebuilt each time the view starts showing; titlesIndex points at the one
		/// on screen.
		/// </summary>
		List<string> titles = new List<string>();
		int titlesIndex;
		
		/// <summary>
		/// Seconds each statistic stays up before the timer advances to the next.
		/// </summary>
		float advanceStatisticTime = 2.25f;
		Timer advanceStatisticTimer;

		CanvasGroup canvasGroup;
		public GameObject cancelButton;
		public GameObject shareButton;
		public GameObject continueButton;
		public GameObject loading;

		static GameData.IGameData gameData { get { return GameData.Static.gameData; } }
		static Game.IGame game { get { return Game.Static.game; } }
		static Game.Player.IPlayer player { get { return Game.Static.player; } }
		static GameResources.MapData.IMapData mapData { get { return GameResources.Static.mapData; } }

		/// <summary>
		/// These game-derived accessors return null when no game exists.
		/// </summary>
		static Game.GameController gameController { get { if (game == null) return null; return game.gameController; } }
		static Game.GlobeController globeController { get { if (game == null) return null; return game.globeController; } }
		static Game.GlobeCameraControls globeCameraControls { get { if (game == null) return null; return game.globeCameraControls; } }
		static IGlobeView globeView {get {return Static.globeView;}}
		static global::GameViews.FullScreenQuestion.IFullScreenQuestionView fullScreenQuestionView {get {return Static.fullScreenQuestionView;}}

		TMP_Text aroundTheWorldInText;
		TMP_Text inXDaysText;
		TMP_Text andCountingText;
		Transform statisticPanel;

		/// <summary>
		/// The entry currently on screen; each advance replaces it with a new instance instead of
		/// reusing it.
		/// </summary>
		OverviewStatistic statistic;
		public OverviewStatistic statisticPrefab;

		public OverviewViewMode mode
		{
			get
			{
				return _mode;
			}
			// Setting the mode applies its button layout at once, so the open methods set it
			// before calling Show.
			private set
			{
				_mode = value;

				if(mode == OverviewViewMode.Share)
				{
					ShowShareMode();
				}
				else if(mode == OverviewViewMode.GameComplete)
				{
					ShowCompleteMode();
				}
			}
		}

		public bool showOverviewButton
		{
			get
			{
				return overviewButton.isShown;
			}
			set
			{
				overviewButton.isShown = value;
			}
		}
		
		public void OpenInShareMode()
		{
			mode = OverviewViewMode.Share;
			Show ();
		}

		public void OpenInGameCompleteMode()
		{
			mode = OverviewViewMode.GameComplete;
			Show();
		}

		/// <summary>
		/// Share mode offers cancel and share, and game-complete mode swaps cancel for continue.
		/// Both hide the loading indicator, which only HideButtonsAndDisplayLoading turns on.
		/// </summary>
		void ShowShareMode()
		{
			cancelButton.SetActive (true);
			shareButton.SetActive (true);
			continueButton.SetActive (false);
			loading.SetActive (false);
		}

		void ShowCompleteMode()
		{
			cancelButton.SetActive (false);
			shareButton.SetActive (true);
			continueButton.SetActive (true);
			loading.SetActive (false);
		}
		
		/// <summary>
		/// Finds the animator, canvas group, header texts and stats panel by child name, so those
		/// object names in the hierarchy must match. The canvas takes no input until showing
		/// begins.
		/// </summary>
		void Awake ()
		{
			GameObject overviewView = gameObject.FindChildWithName ("OverviewViewCanvas").FindChildWithName ("OverviewViewView");
			showHideAnimator = overviewView.GetComponent<Animator>();
			canvasGroup = overviewView.GetComponent<CanvasGroup>();

			GameObject header = overviewView.FindChildWithName("Header");

			GameObject aroundTheWorld = header.FindChildWithName ("Around the world in");
			GameObject inXDays = header.FindChildWithName ("In X Days");
			GameObject andCounting = header.FindChildWithName ("And counting");

			aroundTheWorldInText = aroundTheWorld.GetComponent<TMP_Text> ();
			inXDaysText = inXDays.GetComponent<TMP_Text> ();
			andCountingText = andCounting.GetComponent<TMP_Text> ();

			GameObject footer = overviewView.FindChildWithName("Footer");

			statisticPanel = footer.FindChildWithName ("Stats").transform;

			advanceStatisticTimer = new Timer();

			canvasGroup.interactable = false;
			canvasGroup.blocksRaycasts = false;
		}

		/// <summary>
		/// Enables input, rebuilds the titles, shows the first one, writes the header and moves the
		/// globe into overview settings. If there is no player the titles are null, and it returns
		/// before the globe changes and the base hook run.
		/// </summary>
		protected override void OnFullyHiddenEnd ()
		{
			canvasGroup.interactable = true;
			canvasGroup.blocksRaycasts = true;

			titles = GenerateCarouselTitles();
			if(titles == null)
			{
				return;
			}

			titlesIndex = 0;
			
			ShowStatistic( titles[titlesIndex] );

			// The header reads ENDED AFTER once the player has died. The day count pluralises, so
			// 1 gives "1 DAY" and 3 gives "3 DAYS". AND COUNTING is blanked once the run is
			// completed.
			aroundTheWorldInText.text = player.haveDied ? "ENDED AFTER" : "AROUND THE WORLD IN";
			inXDaysText.text = player.dayNumberAdjustedForDateLine.ToString() + " DAY" + (player.dayNumberAdjustedForDateLine == 1 ? "" : "S");
			andCountingText.text = player.completedRunthrough ? "" : "AND COUNTING...";

			TransitionGlobeSettingsIn();
			
			base.OnFullyHiddenEnd ();
		}

		/// <summary>
		/// Removes the on-screen entry outright instead of animating it out.
		/// </summary>
		protected override void OnFullyHiddenBegin ()
		{
			canvasGroup.interactable = false;
			canvasGroup.blocksRaycasts = false;

			if(statistic)
			{
				Destroy(statistic.gameObject);
			}

			base.OnFullyHiddenBegin();
		}

		/// <summary>
		/// Pairs with OnFullyShownBegin. The timer handler is removed here so repeated show cycles
		/// never stack it, and the globe settings are restored.
		/// </summary>
		protected override void OnFullyShownEnd ()
		{
			canvasGroup.interactable = false;
			canvasGroup.blocksRaycasts = false;

			advanceStatisticTimer.OnComplete -= HandleOnCompleteAdvanceStatisticTimer;

			TransitionGlobeSettingsOut();
			
			base.OnFullyShownEnd ();
		}
		
		/// <summary>
		/// The timer handler is attached only for the fully shown period, and the countdown starts
		/// fresh from advanceStatisticTime.
		/// </summary>
		protected override void OnFullyShownBegin ()
		{
			canvasGroup.interactable = true;
			canvasGroup.blocksRaycasts = true;

			advanceStatisticTimer.OnComplete += HandleOnCompleteAdvanceStatisticTimer;

			SetAndStartAdvanceStatisticTimer();
			
			base.OnFullyShownBegin();
		}

		protected override void OnViewUpdate ()
		{
			base.OnViewUpdate ();
			
			// The timer only advances through Loop, so the carousel stalls whenever this component
			// is inactive or disabled.
			if(isActiveAndEnabled)
			{
				advanceStatisticTimer.Loop();
			}
		}

		public void OnClickCancelButton()
		{
			if(game != null)
			{
				game.gameAudio.sfxController.PlayUIClickSFX();
			}

			gameController.HideOverview();
		}

		public void OnClickShareButton()
		{
			if(game != null)
			{
				game.gameAudio.sfxController.PlayUIClickSFX();
			}


			// Without a playthrough id there is no journey page to link, so an apology dialog
			// replaces the share prompt and the method stops.
			string currentPlaythroughId = gameData.multiplayerData.currentPlaythroughId;
			if(currentPlaythroughId == null) {
				var questionData = new FullScreenQuestion.QuestionData ();
				questionData.titleText = "Apologies!";
				questionData.contentText = "Your journey could not be shared because the server could not be reached. Please try again later.";
				questionData.possibleResponses = new List<FullScreenQuestion.PossibleResponseData> {
					new FullScreenQuestion.PossibleResponseData("Okay", () => {
						fullScreenQuestionView.isShown = false;
						if(game != null) {
							game.gameAudio.sfxController.PlayUIClickSFX();
						}
					})
				};
				fullScreenQuestionView.ShowWithQuestion (questionData);
				return;
			}


			// Builds the journey page link from the playthrough id, then adds the optional player
			// name and a fixed platform parameter.
			var domainSuffix = "www.journeyshare.example";
			var displayName = game != null ? game.store.userDisplayName : null;

			var unescapedUrl = "http://" + domainSuffix + "/80days/journeys/?id=" + currentPlaythroughId;
			if(displayName != null) {
				// Only the display name is escaped, so it cannot alter the other parameters.
				unescapedUrl += "&playerName=" + Utils.WWW.EscapeURL(displayName);
			}
			unescapedUrl += "&platform=desktop";

			var questionData2 = new FullScreenQuestion.QuestionData ();
			questionData2.titleText = "Share";
			questionData2.contentText = "This will open your personal journey page in your browser. You can share this link, ";
			// The prompt calls the page a record once the run has ended by death or completion;
			// otherwise it says the page keeps updating.
			if(player.haveDied || player.completedRunthrough) {
				questionData2.contentText += "or bookmark it as a record of this trip.";
			} else {
				questionData2.contentText += "and it will be kept updated as you travel.";
			}
			questionData2.possibleResponses = new List<FullScreenQuestion.PossibleResponseData> {
				new FullScreenQuestion.PossibleResponseData("Okay", () => {
					// Okay opens the link in the system browser and closes the dialog, while
					// Cancel only closes it.
					Application.OpenURL(unescapedUrl);
					fullScreenQuestionView.isShown = false;
				}),
				new FullScreenQuestion.PossibleResponseData("Cancel", () => {
					fullScreenQuestionView.isShown = false;
				})
			};
			fullScreenQuestionView.ShowWithQuestion (questionData2);
		}
		
		public void OnClickContinueButton()
		{
			// During an epilogue, the share and continue buttons are deactivated and a loading
			// indicator shown before the overview hides, so neither can be pressed again.
			if(game.epilogueActive)
			{
				HideButtonsAndDisplayLoading ();
			}

			gameController.HideOverview();
		}

		void HideButtonsAndDisplayLoading()
		{
			shareButton.SetActive (false);
			continueButton.SetActive (false);
			loading.SetActive (true);
		}

		void UpdateAutoStatisticScroll()
		{
			advanceStatisticTimer.Loop ();
		}
		
		/// <summary>
		/// Starts the old entry's hide animation, which destroys it when done, and instantiates a
		/// fresh one. SetParent with false keeps the prefab's local layout under the stats panel.
		/// </summary>
		void ShowStatistic(string text)
		{
			HideStatistic();

			statistic = Instantiate(statisticPrefab);

			statistic.transform.SetParent(statisticPanel, false);
			statistic.overviewView = this;
			statistic.text.text = text;
			statistic.Show();
		}
		
		void HideStatistic()
		{
			if(statistic == null)
			{
				return;
			}
			statistic.Hide();
		}

		/// <summary>
		/// A click skips to the next title and restarts the full countdown, so the new title gets
		/// the whole interval.
		/// </summary>
		public void ClickedOverviewStatistic(OverviewStatistic statistic)
		{
			ShowNextStatistic();
			SetAndStartAdvanceStatisticTimer();

			if(Game.Static.gameAudio != null)
			{
				Game.Static.gameAudio.sfxController.PlayUIClickSFX();
			}
		}
		
		void HandleOnCompleteAdvanceStatisticTimer ()
		{
			ShowNextStatistic();
			SetAndStartAdvanceStatisticTimer ();
		}
		
		void SetAndStartAdvanceStatisticTimer()
		{
			advanceStatisticTimer.Stop();
			advanceStatisticTimer.Set(advanceStatisticTime, 1);
			advanceStatisticTimer.Start();
		}
		
		void ShowNextStatistic()
		{
			// GetLoopingIndex maps the incremented index back into the list, so the carousel can
			// continue past the last title.
			titlesIndex = titles.GetLoopingIndex (titlesIndex + 1);
			ShowStatistic( titles[titlesIndex] );
		}

		/// <summary>
		/// Builds titles in a fixed order: cities visited, total miles, favourite transport,
		/// finishing balance (completed runs only), and miles per medium. Then come total spent
		/// (completed runs only) and character lines. Returns null only when there is no player.
		/// </summary>
		List<string> GenerateCarouselTitles()
		{
			if(player == null)
				return null;
			
			List<string> titles = new List<string> ();
			
			GameData.Journeys.IRouteHistory routeHistory = player.routeHistory;
			bool hasCompleted = player.completedRunthrough;

			int numberOfCitiesVisited = player.numberOfCitiesVisited;
			int numberOfCities = gameData.cities.visibleCities.Count;
			
			// Counts against visible cities only, for example "VISITED 12/150 CITIES".
			string cityTitle = string.Format ("VISITED {0}/{1} CITIES", numberOfCitiesVisited, numberOfCities);
			titles.Add (cityTitle);

			float totalSurfaceDistance = 0f;
			Dictionary<string, float> categoriesSurfaceDistances = new Dictionary<string, float>();
			Dictionary<string, float> mediumsSurfaceDistances = new Dictionary<string, float>();
			// Every item adds to the total distance, but only items with a transport type feed the
			// category and medium sums. Types that map to no category or medium are pooled under
			// "unknown".
			foreach(GameData.Journeys.RouteHistoryItem item in routeHistory.historyItems)
			{
				float distance = item.surfaceDistance;
				totalSurfaceDistance += distance;

				if(item.transportType != null)
				{
					string category = mapData.TransportCategoryFromTransportType(item.transportType);
					if(category == null) category = "unknown";

					if(categoriesSurfaceDistances.ContainsKey(category))
						categoriesSurfaceDistances[category] += distance;
					else
						categoriesSurfaceDistances.Add(category, distance);
					
					string medium = mapData.TransportMediumFromTransportType(item.transportType);
					if(medium == null) medium = "unknown";
					
					if(mediumsSurfaceDistances.ContainsKey(medium))
						mediumsSurfaceDistances[medium] += distance;
					else
						mediumsSurfaceDistances.Add(medium, distance);
				}
			}
			
			// Surface distance is converted to miles and rounded to a whole number before
			// formatting.
			float totalMilesFloat = GlobeMaths.SurfaceDistanceInMiles(totalSurfaceDistance);
			totalMilesFloat = Mathf.Round(totalMilesFloat);
			string totalMiles = totalMilesFloat.ToString();
			string distanceTitle = string.Format("TRAVELLED {0} MILES", totalMiles);
			titles.Add (distanceTitle);

			// Picks the category with the largest summed distance. The strict comparison keeps the
			// first one met on ties and skips categories totalling zero, so no title is added when
			// nothing was travelled.
			float mostTransportUsedByDistance = 0f;
			string mostTransportUsedByDistanceName = null;
			foreach(var categoryKey in categoriesSurfaceDistances.Keys)
			{
				float distanceForThisCategory = categoriesSurfaceDistances[categoryKey];
				if(distanceForThisCategory > mostTransportUsedByDistance)
				{
					mostTransportUsedByDistance = distanceForThisCategory;
					mostTransportUsedByDistanceName = categoryKey;
				}
			}
			if(mostTransportUsedByDistanceName != null)
			{
				string favouriteTitle = string.Format("FAVOURITE TRANSPORT: {0}", mostTransportUsedByDistanceName.ToUpper());
				titles.Add (favouriteTitle);
			}

			if(player != null && hasCompleted)
			{
				int finalFinancesAmount = player.ValueOfInkCounter("final_finances");
				// The sign moves into the words: -1234 gives "FINISHING BALANCE: £1,234 IN DEBT"
				// with comma grouping, while a non-negative balance leaves a trailing space.
				string amountString = string.Format("{0:N0}", Mathf.Abs(finalFinancesAmount));
				string debtString = (finalFinancesAmount < 0) ? "IN DEBT" : "";
				string endingBalance = string.Format("FINISHING BALANCE: £{0} {1}", amountString, debtString);
				titles.Add (endingBalance);
			}

			// One line per medium in dictionary enumeration order, each rounded to whole miles
			// like the total.
			foreach(var mediumKey in mediumsSurfaceDistances.Keys)
			{
				float distanceForThisMedium = mediumsSurfaceDistances[mediumKey];

				float roundedNumberOfMiles = Mathf.Round(GlobeMaths.SurfaceDistanceInMiles(distanceForThisMedium));
				string howManyMilesTravelled = roundedNumberOfMiles.ToString();
				string mediumTitle = string.Format("TRAVELLED {0} MILES BY {1}", howManyMilesTravelled, mediumKey.ToUpper());
				titles.Add (mediumTitle);
			}

			if(hasCompleted)
			{
				string spentAmount = player.amountSpentOnTrip.ToStringWithCommas();
				string spentTitle = string.Format("TOTAL AMOUNT SPENT: {0}", spentAmount);
				titles.Add (spentTitle);
			}
			
			// Character lines need a current character. Manner, valeting and relations are read
			// from story text and parsed for markup. A dead player gets a fixed valeting line and
			// no relations line.
			if(player.currentCharacter != null)
			{
				string characterTitle = string.Format("CHARACTER: {0}", player.currentCharacter.ToString().ToUpper());
				titles.Add (characterTitle);

				string mannerTitle = string.Format("MANNER: {0}", TextMarkup.Parse(game.TextFromInkAt(":character_levels:stylecheck")).ToUpper());
				titles.Add (mannerTitle);
				if(player.haveDied)
				{
					string valetingTitle = "VALETING: NO MORE";
					titles.Add (valetingTitle);
				}
				else
				{
					string valetingTitle = string.Format("VALETING: {0}", TextMarkup.Parse(game.TextFromInkAt(":character_levels:skillcheck")).ToUpper());
					titles.Add (valetingTitle);

					string phileasTitle = string.Format("RELATIONS WITH FOGG: {0}", TextMarkup.Parse(game.TextFromInkAt(":character_levels:tensioncheck")).ToUpper());
					titles.Add (phileasTitle);
				}
			}
			
			return titles;
		}
		

		/// <summary>
		/// Each setting changed here is restored by TransitionGlobeSettingsOut, so additions must
		/// be mirrored there. It also pauses the player's clock while the overview is up.
		/// </summary>
		void TransitionGlobeSettingsIn()
		{
			globeController.ShowGradientNamed("overview", 1f);
			globeCameraControls.CancelAutomaticMovement();
			globeCameraControls.autoSpin = true;
			globeView.cityManager.showCities = false;
			globeController.globeInteractionEnabled = false;
			globeView.showLocalPlayerIncidentBreadcrumbTrail = true;
			globeView.showMultiplayerGhosts = false;
			globeView.player.hidden = true;
			player.SetClockPaused (true);
		}

		/// <summary>
		/// Returns the globe to normal play: default gradient, cities and player marker visible,
		/// ghosts back, interaction on and clock running.
		/// </summary>
		void TransitionGlobeSettingsOut()
		{
			globeController.ShowGradientNamed(null, 1f);
			globeCameraControls.autoSpin = false;
			globeView.cityManager.showCities = true;
			globeController.globeInteractionEnabled = true;
			globeView.showLocalPlayerIncidentBreadcrumbTrail = false;
			globeView.showMultiplayerGhosts = true;
			globeView.player.hidden = false;
			player.SetClockPaused (false);
		}
	}
}
