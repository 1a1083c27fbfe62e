namespace GameViews.UIBackground {
	/// <summary>
	/// The backdrop behind the full-screen views.
	/// </summary>
	public interface IUIBackgroundView : IShowHideView {
		void SetIsShownInstant(bool isShown);
	}
}
