namespace GameViews.LargeTitle {
	/// <summary>
	/// A large title over the globe.
	/// </summary>
	public interface ILargeTitleView : IShowHideView {
		string titleText { get; set; }
		float scale { get; set; }
	}
}
