namespace GameViews.BottomNav {
    /// <summary>
    /// The bottom bar that holds the companion panel.
    /// </summary>
    public interface IBottomNavView : IShowHideView {
        IFoggPanelView foggPanelView { get; }
    }
}
