namespace GameViews.Tooltip {
	/// <summary>
	/// Shows hover tooltips.
	/// </summary>
	public interface ITooltipManagerView {
	}
}
