namespace GameViews.Market {
    /// <summary>
    /// What the market and luggage view is showing: the market beside the luggage, or the luggage
    /// alone.
    /// </summary>
    public enum MarketAndLuggageViewMode {
        MarketAndLuggage,
        Luggage,
    }

    /// <summary>
    /// The market and luggage screen.
    /// </summary>
    public interface IMarketAndLuggageView : IShowHideView {
        MarketAndLuggageViewMode mode { get; }

        void ShowMarketAndLuggageViews();
        void ShowLuggageView();
    }
}
