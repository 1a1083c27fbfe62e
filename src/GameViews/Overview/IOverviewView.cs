namespace GameViews.Overview {
	/// <summary>
	/// The trip overview screen, opened to share a trip or at the end of the game.
	/// </summary>
	public interface IOverviewView : IShowHideView {
		bool showOverviewButton { get; set; }

		void OpenInShareMode();
		void OpenInGameCompleteMode();
	}
}
