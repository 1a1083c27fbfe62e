using GameResources.MapData;

namespace GameViews.Departure {
	/// <summary>
	/// The departure dialog for one journey, from which the player embarks.
	/// </summary>
	public interface IDepartureView : IShowHideView {
		IJourneyInfo journey { get; set; }

		void PressEnterKey();
		void PressBackKey();
	}
}
