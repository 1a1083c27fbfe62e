/*
 * Drives the cloud menu shown over the globe. On each view update while shown, it decides from the
 * camera target and the player's state whether city icons, travel icons or none should appear.
 * When that choice changes, it rebuilds the icon row through CloudViewIcons. Awake finds the
 * clouds, transport image and icons children by name and subscribes one shared handler to a fixed
 * list of dynamic events; each of those events only sets a flag, and the next refresh rebuilds the
 * current menu without fading. Show and hide are forwarded to the three children, and the view's
 * shown alpha is the largest of theirs.
 */
using UnityEngine;
using System;

namespace GameViews.Cloud
{
	public class CloudView: ShowHideViewBase, ICloudView
	{
		// These events result in the icons in the game needing to be regenerated
		private static readonly string[] _menuDirtyEvents = new string[] {
			"PlayerChangedState",
			"PlayerPassingNightInCity",
			"PlayerFinishedNightInCity",
			"PlayerFinishedIntermediateJourneyTimeSegment",
			"PlayerJourneyTimeSegmentContinued",
			"PlayerArrivedAtCity",
			"PlayerSkippedClock",
			"ClockHourPassed",
			"VisitedFirstMarket",
			"PlayerExploredCurrentCity"
		};
		/// <summary>
		/// One delegate instance is kept so that OnDestroy removes exactly the listener Awake added
		/// for every event in the list.
		/// </summary>
		private EventHandler<DynamicEvent.Args> _menuDirtyEventHandler;

		/// <summary>
		/// Starts Hidden, so the first refresh that picks City or Travel counts as a change and
		/// builds icons.
		/// </summary>
		private MenuMode _menuMode = MenuMode.Hidden;
		private Clouds _clouds = null;
		private CloudViewIcons _icons = null;
		private TransportImage _transportImage = null;
		/// <summary>
		/// Set by any listed event and cleared when SetMenuMode rebuilds; it forces a rebuild even
		/// when the mode has not changed.
		/// </summary>
		private bool _menuDirtyEventReceived = false;
		private string _transportDisplayTitle;
		private Icon _bankIcon;
		private Icon _planIcon;

		/// <summary>
		/// Slowing the drift also scales the transport image's amplitude to a tenth, and turning it
		/// off restores 1; this needs the children that Awake finds.
		/// </summary>
		public bool slowDownAnimation
		{
			get { return _clouds.slowDrift; }
			set
			{
				_clouds.slowDrift = value;
				_transportImage.amplitudeMultiplier = value ? 0.1f : 1f;
			}
		}

		/// <summary>
		/// Hides the base member with the menu chosen by the most recent refresh.
		/// </summary>
		public new MenuMode mode { get { return _menuMode; } }
		/// <summary>
		/// Holds the title taken the last time the player dot was selected; other targets leave it
		/// unchanged, and it becomes null if no journey is active at that moment.
		/// </summary>
		public new string transportDisplayTitle { get { return _transportDisplayTitle; } }

		public override float GetShownAlpha()
		{
			return Mathf.Max(_clouds.GetShownAlpha(), _icons.GetShownAlpha(), _transportImage.GetShownAlpha());
		}

		#region MonoBehaviour functions
		private void Awake()
		{
			// Children are found by name, so renaming CloudsCanvas, Clouds, TransportImage,
			// IconsCanvas or Icons in the hierarchy breaks these lookups.
			var cloudsCanvas = gameObject.FindChildWithName("CloudsCanvas");

			var cloudswrapper = cloudsCanvas.FindChildWithName("Clouds");
			_clouds = cloudswrapper.GetComponentWhichImplements<Clouds>();

			var transportImageGameObject = cloudsCanvas.FindChildWithName("TransportImage");
			_transportImage = transportImageGameObject.GetComponent<TransportImage>();

			var iconsGameObject = gameObject.FindChildWithName("IconsCanvas").FindChildWithName("Icons");
			_icons = iconsGameObject.GetComponentWhichImplements<CloudViewIcons>();

			_menuDirtyEventHandler = delegate(System.Object source, DynamicEvent.Args args)
			{
				OnMenuDirtyEvent();
			};

			// Every event in the list shares the same handler, so each of them only marks the menu
			// dirty.
			foreach (string action in _menuDirtyEvents)
			{
				DynamicEvent.AddListener(action, _menuDirtyEventHandler);
			}
		}

		private void OnDestroy()
		{
			foreach (string action in _menuDirtyEvents)
			{
				DynamicEvent.RemoveListener(action, _menuDirtyEventHandler);
			}
		}

		private void Start()
		{
			// Starts hidden, so OnViewUpdate refreshes no menu until something shows the view.
			isShown = false;
		}
		#endregion

		#region Event handling
		override protected void OnShownValueChanged()
		{
			_clouds.isShown = isShown;
			_icons.isShown = isShown;
			_transportImage.isShown = isShown;
		}

		private void OnMenuDirtyEvent()
		{
			// The rebuild is deferred to the next refresh instead of happening inside the event.
			_menuDirtyEventReceived = true;
		}
		#endregion

		#region IGameViewTechniques implementation

		override protected void OnViewUpdate()
		{
			// Menu state is recomputed only while shown, so events received while hidden wait in
			// the flag.
			if (isShown)
			{
				RefreshVisibleMenu();
			}
		}

		/// <summary>
		/// Icons are suppressed only while a market view exists and is visible; with no market view
		/// they are allowed.
		/// </summary>
		bool shouldShowIcons { get { return !(marketView == null ? false : marketView.isVisible); } }

		private void RefreshVisibleMenu()
		{
			var newMenuMode = MenuMode.Hidden;

			var cameraTarget = game.globeCameraControls.targetObject;
			// A null target counts as neither the player dot nor a city marker being selected.
			var playerDotSelected = cameraTarget != null && cameraTarget.GetComponentWhichImplements<Globe.PlayerDot>() != null;
            var city = cameraTarget != null ? cameraTarget.GetComponentWhichImplements<Globe.ICity>() : null;
			var cityMarkerSelected = (city != null);

			// Counts as being in a city outside a night, or at any time once the player is back in
			// London.
			var playerIsInACity = player.state == Game.Player.PlayerState.City && ( !player.nightActive || player.backInLondon );
			// Travel mode needs the player dot selected as well as the travelling state.
			var playerIsTravelling = player.state == Game.Player.PlayerState.Travelling && playerDotSelected;

			if (shouldShowIcons)
			{
				// City mode needs the selected marker to be the player's current city, compared by
				// name, so selecting any other city marker leaves the menu Hidden.
				if (playerIsInACity && cityMarkerSelected && city.cityInfo.name == player.currentCity.name)
				{
					newMenuMode = MenuMode.City;
				}
				else if (playerIsTravelling && player.allowJourneyUI)
				{
					newMenuMode = MenuMode.Travel;
				}
			}

			// The mode is applied on every refresh; SetMenuMode decides whether anything is
			// rebuilt.
			SetMenuMode(newMenuMode);

			var transportType = player.mostRecentTransportType;

			if (playerDotSelected)
			{
				_transportDisplayTitle = player.activeJourney != null ? player.activeJourney.transportTitle.ToUpper() : null;
			}

			// The image always shows the most recent transport type and is held still unless the
			// player is travelling with the dot selected.
			_transportImage.stationary = !playerIsTravelling;
			_transportImage.transportName = transportType;
		}

		private void SetMenuMode(MenuMode newMenuMode)
		{
			// A dirty event with an unchanged mode swaps the icons without fading, while a real
			// mode change fades them. Example: ClockHourPassed in City mode rebuilds the city
			// icons with skipFade true, while moving from City to Travel rebuilds with skipFade
			// false.
			var menuDirtyContinuation = _menuDirtyEventReceived && newMenuMode == _menuMode;

			if (newMenuMode != _menuMode || menuDirtyContinuation)
			{
				// Cleared here, so a flag raised alongside a mode change is consumed by this
				// rebuild as well.
				_menuDirtyEventReceived = false;

				_icons.ClearIcons(skipFade: menuDirtyContinuation);

				// Cleared along with the icons they refer to; only the city menu sets them again.
				_bankIcon = null;
				_planIcon = null;

				// Hidden adds nothing, which leaves the row empty.
				_menuMode = newMenuMode;

				if (_menuMode == MenuMode.City)
				{
					AddCityMenuItems(skipFade: menuDirtyContinuation);
				}
				else if (_menuMode == MenuMode.Travel)
				{
					AddTravelMenuItems(skipFade: menuDirtyContinuation);
				}
			}
		}

		/// <summary>
		/// Adds icons in a fixed order: market or pack, bank or beg, then explore, return, begin,
		/// hotel or sleep, then depart or plan. Each icon has its own conditions, and the row is
		/// laid out once at the end.
		/// </summary>
		private void AddCityMenuItems(bool skipFade)
		{
			var city = player.currentCity;
			var time = gameData.clock.currentTime;
			var hoursPart = time.hoursPart;
            bool isLondon = city.isLondon;
			// Day 0 or 1 in London counts as the first day, which swaps market for pack and
			// explore for begin.
			bool firstDayInLondon = time.days <= 1 && isLondon;

			if (player.marketIsAvailableInCurrentCity && player.money > GameData.MoneyValue.zero
				&& !player.withoutFogg && !player.allTravelDisabled)
			{
				var marketIsShut = player.marketIsShut;
				var marketIsEmpty = player.marketForCurrentCity.items.Count == 0;
				var buyIconKey = firstDayInLondon ? "pack" : "market";

				// In London the market is never shown as shut. Elsewhere, a shut market that still
				// has stock gets a greyed icon showing the opening hour.
				if( !marketIsEmpty && marketIsShut && !isLondon )
				{
					var extraString = string.Format("(Opens {0}am)", GameData.Constants.kMarketOpeningTime.hours.ToString());
					player.TutorialiseTimeSkip();
					var icon = _icons.AddIcon(buyIconKey, extraString);
					icon.available = false;
				} else {
					var icon = _icons.AddIcon(buyIconKey);
					// An open but empty market is shown greyed, with no subtitle.
					icon.available = !marketIsEmpty;
				}
			}

            if ((city.hasBank && !player.cityBankDisabled) || player.canBeg)
			{
				if (!player.withoutFogg && !player.backInLondon && !player.allTravelDisabled)
				{
					// The bank icon is greyed only when the bank is unavailable and begging is
					// also impossible.
					var makeTransferDisabled = !player.bankIsAvailable && !player.canBeg;

					// Add a fancy-looking icon that gives the player some feedback
					// about bank transfer in progress or bank closed status.
					if (player.bankTransferInProgress)
					{
						int days = player.bankDaysToWait;

						// Example: 1 day gives "(Wait 1 day)" and 3 gives "(Wait 3 days)".
						var extraString = string.Format( "(Wait {0} day{1})", days.ToString(), days > 1 ? "s" : "" );

						_bankIcon = _icons.AddIcon("bank", extraString);
					}
					else if( player.canBeg )
					{
						_bankIcon = _icons.AddIcon("beg", Game.Player.Constants.kTimeToPassForBegging);
						
						
						// Begging stays visible, but its component is disabled after bank closing
						// time or before the player's morning time.
						if( hoursPart > GameData.Constants.kBankClosingTime || hoursPart < Game.Player.Constants.kPlayerMorningTime )
						{
							_bankIcon.enabled = false;
						}
					}
					else if (player.bankIsShut)
					{
						// At weekends, display when the bank is open
						string extraString = "";

						// Saturday, Sunday, or Friday after closing time all show the Monday
						// opening.
						if( player.dayOfWeek == GameData.Constants.Weekday.Saturday || player.dayOfWeek == GameData.Constants.Weekday.Sunday || ( player.dayOfWeek == GameData.Constants.Weekday.Friday && hoursPart > GameData.Constants.kBankClosingTime) )
						{
							extraString = "(Opens Monday)";
						}
						else
						{
							int bankOpeningHour = (int) gameData.cities.BankOpeningTimeForCity(player.currentCity).hoursPart.hours;
							// Converts a 24-hour opening hour to 12-hour text; for example, 9
							// gives "9am" and 14 gives 14 % 12 = 2, which gives "2pm".
							string timeString = Utils.Maths.Wrap( bankOpeningHour % 12, 1, 13 ).ToString() + ( bankOpeningHour < 12 ? "am" : "pm" );
							
							if( player.bankFundsReady )
							{
								extraString = "(Funds at " + timeString + ")";
							}
							else
							{
								extraString = "(Opens " + timeString + ")";
							}
							
							// The time-skip tutorial is prompted only for a weekday closure, as it
							// is for a shut market outside London.
							player.TutorialiseTimeSkip();
						}
						
						_bankIcon = _icons.AddIcon("bank", extraString);
					}
					else if (player.bankFundsReady)
					{
						_bankIcon = _icons.AddIcon("bank", "(Funds are ready)");
					}
					else
					{
						_bankIcon = _icons.AddIcon("bank", Game.Player.Constants.kTimeToPassForBanking);
					}
					
					// Applied after every branch, so an in-progress transfer or a funds-ready icon
					// is also greyed when transfer is disabled.
					_bankIcon.available = !makeTransferDisabled;
				}
			}

			// Outside London, explore appears only between the forced rough-sleeping time and
			// hotel opening; in London it appears at any hour. When this fails outside London,
			// hotel or sleep is offered instead, and in London nothing is added.
			if ( ((hoursPart > Game.Player.Constants.kTimeToForceRoughSleeping && hoursPart < GameData.Constants.kHotelOpeningTime) || isLondon) && !player.storyContentSeenForExplore && !player.allTravelDisabled)
			{
				if (player.backInLondon)
				{
					_icons.AddIcon("return");
				}
				else if (firstDayInLondon)
				{
					_icons.AddIcon("begin");
				}
				else
				{
					_icons.AddIcon("explore", Game.Player.Constants.kTimeToPassForExploreContent);
				}
			}
            else if (!isLondon)
            {
                string iconKey = player.canStayInHotel ? "hotel" : "sleep";

                _icons.AddIcon(iconKey, "(+1 day)");
            }

			if ((player.availableDestinationCities.Count > 0) && !player.backInLondon && !player.allTravelDisabled)
			{
				// Depart replaces plan when at least one journey can leave now.
				var planIconKey = player.journeysAvailableToLeaveNow.Count > 0 ? "depart" : "plan";
				_planIcon = _icons.AddIcon(planIconKey);
				// In London, planning stays greyed until the first market visit.
				if (!player.firstMarketVisit && isLondon)
				{
					_planIcon.available = false;
				}
			}

			// skipFade is passed through so that a rebuild caused by a dirty event does not
			// restart the staggered fade-in.
			_icons.LayoutIcons(skipFade);
		}

		/// <summary>
		/// Reads the active journey directly, so Travel mode relies on a journey being active; the
		/// newspaper wait appears only after day 1.
		/// </summary>
		private void AddTravelMenuItems(bool skipFade)
		{
			var player = Game.Static.player;

			if( player.activeJourney.journey.providesNewspaper && player.dayNumber > 1 )
			{
				_icons.AddIcon("wait");
			}
			if (player.canConverseToday)
			{
                _icons.AddIcon("converse");
			}
			if (player.canAttendToFogg)
			{
				_icons.AddIcon("fogg");
			}

			_icons.LayoutIcons(skipFade);
		}
		#endregion

		#region Convenience properties
		/// <summary>
		/// These accessors read the static holders on every use rather than caching them.
		/// </summary>
		private static GameData.IGameData gameData {
			get { return GameData.Static.gameData; }
		}

		private static Game.Player.IPlayer player {
			get { return Game.Static.player; }
		}

		private static Game.IGame game {
			get { return Game.Static.game; }
		}

		private static IShowHideView marketView {
			get { return Static.marketAndLuggageView; }
		}
        #endregion
	}
}
