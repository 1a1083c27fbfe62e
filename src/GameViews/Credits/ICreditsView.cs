namespace GameViews.Credits {
	/// <summary>
	/// The credits screen.
	/// </summary>
	public interface ICreditsView : IShowHideView {
	}
}
