namespace GameViews.BottomNav {
    /// <summary>
    /// The companion's panel and speech bubbles.
    /// </summary>
    public interface IFoggPanelView {
        void InitialiseFoggAlpha();
        void ClearFoggBubbles();
    }
}
