namespace GameViews.Settings {
	/// <summary>
	/// The game menu, with the cog that opens it.
	/// </summary>
	public interface ISettingsView : IShowHideView {
		bool showSettingsCog { get; set; }

		void PressEnterKey();
		void PressBackKey();
	}
}
