using System;

namespace GameViews {
	/// <summary>
	/// Where a view is in its show/hide cycle. Hidden comes first, so a new view starts hidden.
	/// </summary>
	public enum ViewState {
		Hidden,
		Showing,
		Shown,
		Hiding,
	}

	/// <summary>
	/// A view that can be shown and hidden, with callbacks once a transition has finished.
	/// Implemented by ShowHideViewBase.
	/// </summary>
	public interface IShowHideView {
		bool isShown { get; set; }
		bool isVisible { get; }

		void Show();
		void Hide();
		void ShowAndThenDoAction(Action func);
		void HideAndThenDoAction(Action func);

		float GetShownAlpha();
	}
}
