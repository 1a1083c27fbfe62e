using UnityEngine;

namespace Utils.Debug.Views
{
	/// <summary>
	/// Holds the debug overlays as children. Showing one by its viewName (any case) activates it
	/// and deactivates the rest; hiding deactivates them all. An unknown name hides them all.
	/// </summary>
	public class DebugViewController : MonoBehaviour, IDebugViewController
	{
		DebugViewTextBase[] _debugViews;

		void Awake()
		{
			_debugViews = GetComponentsInChildren<DebugViewTextBase>(true);
			HideDebugView();
		}

		public void ShowDebugView(string viewName)
		{
			foreach (var debugView in _debugViews) {
				bool show = string.Equals(debugView.viewName, viewName, System.StringComparison.OrdinalIgnoreCase);
				debugView.gameObject.SetActive(show);
			}
		}

		public void HideDebugView()
		{
			foreach (var debugView in _debugViews) {
				debugView.gameObject.SetActive(false);
			}
		}
	}
}
