/*
 * Static shortcuts to the registered GameViews. Each property reads the current instance and
 * returns null when none is registered, which is the case before the first enable or after a
 * disable. Otherwise it forwards to the matching view property. Callers must therefore treat every
 * view as possibly null, both when the registry is absent and when its lookup found nothing.
 */
using UnityEngine;


namespace GameViews {
	public static class Static {
		public static IGameViews gameViews {
			get {
				// This is read on every access, so it follows whichever GameViews instance is
				// currently registered.
				return GameViews.instance;
			}
		}

		public static BottomNav.IBottomNavView bottomNavView {
			get {
				// The null check guards the forward, and each property below repeats it.
				if (gameViews == null) { return null; }
				return gameViews.bottomNavView;
			}
		}

		public static IShowHideView clockView {
			get {
				if (gameViews == null) { return null; }
				// Exposed only through the show/hide interface, matching GameViews.clockView.
				return gameViews.clockView;
			}
		}

		public static Cloud.ICloudView cloudView {
			get {
				if (gameViews == null) { return null; }
				return gameViews.cloudView;
			}
		}

		public static Converse.IConversationView converseView {
			get {
				if (gameViews == null) { return null; }
				return gameViews.converseView;
			}
		}

		public static Departure.IDepartureView departureView {
			get {
				if (gameViews == null) { return null; }
				return gameViews.departureView;
			}
		}
		
		public static IShowHideView fadeOutView {
			get {
				if (gameViews == null) { return null; }
				return gameViews.fadeOutView;
			}
		}

		public static FullScreenQuestion.IFullScreenQuestionView fullScreenQuestionView {
			get {
				if (gameViews == null) { return null; }
				return gameViews.fullScreenQuestionView;
			}
		}

		/// <summary>
		/// Returned through its interface even though GameViews stores the concrete GlobeView.
		/// </summary>
		public static Globe.IGlobeView globeView {
			get {
				if (gameViews == null) { return null; }
				return gameViews.globeView;
			}
		}

		public static InfoCard.IInfoCardsView infoCardView {
			get {
				if (gameViews == null) { return null; }
				return gameViews.infoCardView;
			}
		}

		public static Intro.IIntroView introView {
			get {
				if (gameViews == null) { return null; }
				return gameViews.introView;
			}
		}

		public static LargeTitle.ILargeTitleView largeTitleView {
			get {
				if (gameViews == null) { return null; }
				return gameViews.largeTitleView;
			}
		}

		public static Settings.ISettingsView settingsView {
			get {
				if (gameViews == null) { return null; }
				return gameViews.settingsView;
			}
		}

        public static Credits.ICreditsView creditsView {
            get {
                if (gameViews == null) { return null; }
                return gameViews.creditsView;
            }
        }

        /// <summary>
        /// GameViews finds this view through a two-level path, so null here may mean that either
        /// level was missing.
        /// </summary>
        public static Market.IMarketAndLuggageView marketAndLuggageView {
			get {
				if (gameViews == null) { return null; }
				return gameViews.marketAndLuggageView;
			}
		}

				public static Overview.IOverviewView overviewView {
					get {
						if (gameViews == null) { return null; }
						return gameViews.overviewView;
					}
				}

				public static Story.IStoryView storyView {
			get {
				if (gameViews == null) { return null; }
				return gameViews.storyView;
			}
		}

		public static UIBackground.IUIBackgroundView uiBackgroundView {
			get {
				if (gameViews == null) { return null; }
				return gameViews.uiBackgroundView;
			}
		}

		public static CameraControls.ICameraControlsView cameraControlsView {
			get {
				if (gameViews == null) { return null; }
				return gameViews.cameraControlsView;
			}
		}

		public static Tooltip.ITooltipManagerView tooltipManagerView {
			get {
				if (gameViews == null) { return null; }
				return gameViews.tooltipManagerView;
			}
		}

		public static Screenshot.IScreenshotView screenshotView {
			get {
				if (gameViews == null) { return null; }
				return gameViews.screenshotView;
			}
		}


		public static Utils.Debug.Views.IDebugViewController debugViewController {
			get {
				// GameViews keeps its debug controller across a disable, but this still returns
				// null then because the registry itself is cleared.
				if (gameViews == null) { return null; }
				return gameViews.debugViewController;
			}
		}
	}
}
