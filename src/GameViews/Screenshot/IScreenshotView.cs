namespace GameViews.Screenshot {
	/// <summary>
	/// Takes a postcard screenshot and previews it.
	/// </summary>
	public interface IScreenshotView : IShowHideView {
		bool showScreenshotButton { get; set; }

		void TakeScreenshotAndDisplay();
	}
}
