/*
 * Registry of the game's UI views. On enable it records itself as the current instance and looks
 * up each view by child name, storing the component for that view. On disable it clears the
 * instance (if it still points here) and drops the stored views. Each public property returns what
 * the last lookup found, which is null when a child or component was missing. Lookups run on every
 * enable, so the views are refreshed whenever the object is re-enabled.
 */
using UnityEngine;


namespace GameViews {
	public class GameViews : MonoBehaviour, IGameViews {

		// Singleton
		static WeakReference<GameViews> _instance = new WeakReference<GameViews>();
		/// <summary>
		/// Returns the most recently enabled GameViews, or null after that instance has been
		/// disabled.
		/// </summary>
		public static IGameViews instance {
			get {
				return _instance.Target;
			}
		}


		private BottomNav.IBottomNavView _bottomNavView;
		public BottomNav.IBottomNavView bottomNavView { get { return _bottomNavView; } }

		private ClockView _clockView;
		/// <summary>
		/// Stored as the concrete ClockView but exposed only as a show/hide view.
		/// </summary>
		public IShowHideView clockView { get { return _clockView; } }

		private Cloud.ICloudView _cloudView;
		public Cloud.ICloudView cloudView { get { return _cloudView; } }

		private Converse.IConversationView _conversationView;
		public Converse.IConversationView converseView { get { return _conversationView; } }

		private Departure.IDepartureView _departureView;
		public Departure.IDepartureView departureView { get { return _departureView; } }

		private IShowHideView _fadeOutView;
		public IShowHideView fadeOutView { get { return _fadeOutView; } }

		private FullScreenQuestion.IFullScreenQuestionView _fullScreenQuestionView;
		public FullScreenQuestion.IFullScreenQuestionView fullScreenQuestionView { get { return _fullScreenQuestionView; } }

		private Globe.GlobeView _globeView;
		public Globe.IGlobeView globeView { get { return _globeView; } }

		private InfoCard.InfoCardsView _infoCardView;
		public InfoCard.IInfoCardsView infoCardView { get { return _infoCardView; } }

		private Intro.IntroView _introView;
		public Intro.IIntroView introView { get { return _introView; } }

		private LargeTitle.ILargeTitleView _largeTitleView;
		public LargeTitle.ILargeTitleView largeTitleView { get { return _largeTitleView; } }

		private Settings.ISettingsView _settingsView;
		public Settings.ISettingsView settingsView { get { return _settingsView; } }

        private Credits.ICreditsView _creditsView;
        public Credits.ICreditsView creditsView { get { return _creditsView; } }

        private Market.IMarketAndLuggageView _marketAndLuggageView;
		public Market.IMarketAndLuggageView marketAndLuggageView { get { return _marketAndLuggageView; } }

				private Overview.IOverviewView _overviewView;
		public Overview.IOverviewView overviewView { get { return _overviewView; } }

		private Story.IStoryView _storyView;
		public Story.IStoryView storyView { get { return _storyView; } }

		private UIBackground.IUIBackgroundView _uiBackgroundView;
		public UIBackground.IUIBackgroundView uiBackgroundView { get { return _uiBackgroundView; } }

		private CameraControls.ICameraControlsView _cameraControlsView;
		public CameraControls.ICameraControlsView cameraControlsView { get { return _cameraControlsView; } }

		private Tooltip.ITooltipManagerView _tooltipManagerView;
		public Tooltip.ITooltipManagerView tooltipManagerView { get { return _tooltipManagerView; } }

		private Screenshot.IScreenshotView _screenshotView;
		public Screenshot.IScreenshotView screenshotView { get { return _screenshotView; } }

		private Utils.Debug.Views.IDebugViewController _debugViewController;
		public Utils.Debug.Views.IDebugViewController debugViewController { get { return _debugViewController; } }
		

		// Unity events

		void OnEnable() {
			// found case where sometimes when coming back from a build on ios the views can
			// become null, so wired both of these instance calls to do whatever view lookup needed
			_instance.Target = this;

			// Each name is resolved with FindChildWithName, starting from this object.
			_bottomNavView = FindView<BottomNav.IBottomNavView>("BottomNavView");
			_clockView = FindView<ClockView>("ClockView");

			_cloudView = FindView<Cloud.ICloudView>("CloudView");
			_conversationView = FindView<Converse.IConversationView>("ConversationView");
			_departureView = FindView<Departure.IDepartureView>("DepartureView");
			_fadeOutView = FindView<IShowHideView>("FadeOutView");
			_fullScreenQuestionView = FindView<FullScreenQuestion.IFullScreenQuestionView>("FullScreenQuestionView");
			_globeView = FindView<Globe.GlobeView>("GlobeView");
			_infoCardView = FindView<InfoCard.InfoCardsView>("InfoCardView");
			_introView = FindView<Intro.IntroView>("IntroView");
			_largeTitleView = FindView<LargeTitle.ILargeTitleView>("LargeTitleView");
			// The two-element path walks two levels: first an object named MarketAndLuggageView,
			// then within it another object of the same name, whose component is taken.
			_marketAndLuggageView = FindView<Market.IMarketAndLuggageView>(new string[] { "MarketAndLuggageView", "MarketAndLuggageView" });
			_overviewView = FindView<Overview.IOverviewView>(new string[] { "OverviewView", "OverviewView" });
			_settingsView = FindView<Settings.ISettingsView>(new string[] { "SettingsView", "SettingsView" });
			_creditsView = FindView<Credits.ICreditsView>("CreditsView");
			_storyView = FindView<Story.IStoryView>("StoryView");
			_uiBackgroundView = FindView<UIBackground.IUIBackgroundView>("UIBackgroundView");
			_cameraControlsView = FindView<CameraControls.ICameraControlsView>("CameraControlsView");
			_tooltipManagerView = FindView<Tooltip.ITooltipManagerView>("TooltipManagerView");
			_screenshotView = FindView<Screenshot.IScreenshotView>(new string[] { "ScreenshotView", "ScreenshotView" });

			// The debug controller is looked up only in debug builds. In other builds it keeps
			// whatever value it already had, which is null by default.
			if (Debug.isDebugBuild) {
				_debugViewController = FindView<Utils.Debug.Views.IDebugViewController>("DebugViews");
			}
			
		}

		void OnDisable() {
			// Clears the registration only if it still points here, so disabling an older instance
			// does not unregister a newer enabled one.
			if (GameViews._instance.Target == this) {
				GameViews._instance.Target = null;
			}

			// Dropping the references makes the view properties return null until the next
			// OnEnable lookup.
			_bottomNavView = null;
			_clockView = null;

			_cloudView = null;
			_conversationView = null;
			_departureView = null;
			_fadeOutView = null;
			_fullScreenQuestionView = null;
			_globeView = null;
			_infoCardView = null;
			_introView = null;
			_largeTitleView = null;
			_marketAndLuggageView = null;
			_overviewView = null;
			_settingsView = null;
            _creditsView = null;
            _storyView = null;
            _uiBackgroundView = null;
			_cameraControlsView = null;
			_tooltipManagerView = null;
			_screenshotView = null;
			// don't null debugViewController
		}


		// Private interface
		ViewType FindView<ViewType>(string viewName) where ViewType : class {
			// Convenience overload in which a single name is a one-step path.
			return FindView<ViewType>(new string[] { viewName });
		}

		/// <summary>
		/// ViewType is limited to reference types so that null can signal a missing object or
		/// component.
		/// </summary>
		ViewType FindView<ViewType>(string[] viewPath) where ViewType : class {
			GameObject viewGameObject = this.gameObject;
			// Each step searches under the object found by the previous step. Once a step finds
			// nothing, the walk stops and the result is null.
			foreach (string viewName in viewPath) {
				if (viewGameObject == null) {
					break;
				}
				viewGameObject = viewGameObject.FindChildWithName(viewName);
			}

			if (viewGameObject != null) {
				// The final object in the path supplies the component through
				// GetComponentWhichImplements.
				return viewGameObject.GetComponentWhichImplements<ViewType>();
			}
			else {
				return null;
			}
		}
	}
}
