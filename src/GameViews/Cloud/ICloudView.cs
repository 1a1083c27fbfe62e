namespace GameViews.Cloud {
	/// <summary>
	/// The action menu over the globe, in a city or on a journey.
	/// </summary>
	public interface ICloudView : IShowHideView {
		bool slowDownAnimation { get; set; }
	}
}
