namespace Utils.Debug.Views
{
	/// <summary>
	/// Shows one debug view at a time, by its name.
	/// </summary>
	public interface IDebugViewController
	{
		void ShowDebugView(string viewName);
		void HideDebugView();
	}
}
