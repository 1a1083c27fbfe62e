/*
 * Gives callers each view only through its own interface, so they get its particular methods
 * without depending on the concrete class. Every member is get-only, so callers cannot replace a
 * view through this interface.
 */
namespace GameViews {
	/// <summary>
	/// The scene's registered views, as GameViews.Static hands them out. Implemented by GameViews.
	/// </summary>
	public interface IGameViews {
		BottomNav.IBottomNavView bottomNavView { get; }
		/// <summary>
		/// The clock and fade-out views are typed as plain IShowHideView, so callers can only show,
		/// hide or query them.
		/// </summary>
		IShowHideView clockView { get; }
		Cloud.ICloudView cloudView { get; }
		Converse.IConversationView converseView { get; }
		Departure.IDepartureView departureView { get; }
		IShowHideView fadeOutView { get; }
		FullScreenQuestion.IFullScreenQuestionView fullScreenQuestionView { get; }
		Globe.IGlobeView globeView { get; }
		InfoCard.IInfoCardsView infoCardView { get; }
		Intro.IIntroView introView { get; }
		LargeTitle.ILargeTitleView largeTitleView { get; }
		Settings.ISettingsView settingsView { get; }
		Credits.ICreditsView creditsView { get; }
		Market.IMarketAndLuggageView marketAndLuggageView { get; }
		Overview.IOverviewView overviewView { get; }
		Story.IStoryView storyView { get; }
		UIBackground.IUIBackgroundView uiBackgroundView { get; }
		CameraControls.ICameraControlsView cameraControlsView { get; }
		Tooltip.ITooltipManagerView tooltipManagerView { get; }
		Screenshot.IScreenshotView screenshotView { get; }
		/// <summary>
		/// The debug controller is the only member whose type lies outside the GameViews namespace.
		/// </summary>
		Utils.Debug.Views.IDebugViewController debugViewController { get; }
	}
}
