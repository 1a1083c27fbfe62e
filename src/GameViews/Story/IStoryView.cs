namespace GameViews.Story {
	/// <summary>
	/// The look the story panel takes for a section.
	/// </summary>
	public enum StorySkin {
		Default,
		Prologue,
		White,
	}

	/// <summary>
	/// The story panel: runs an ink story from a knot and shows its text and choices.
	/// </summary>
	public interface IStoryView : IShowHideView {
		bool hasStory { get; }
		string currentText { get; }
		bool useRotationTransitionIn { get; set; }

		void SetupStory(string knot, StorySkin skin);
		void ClearStory();
		void EnableDebugFastMode();
	}
}
