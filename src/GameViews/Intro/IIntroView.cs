namespace GameViews.Intro {
	/// <summary>
	/// The timed title sequence after the prologue.
	/// </summary>
	public interface IIntroView : IShowHideView {
		float sequenceLength { get; }
	}
}
