using System.Collections.Generic;
using System;
using UnityEngine;

using Utils;

namespace GameViews {

	/// <summary>
	/// Serializable wrapper so an IShowHideView reference can be assigned in the inspector.
	/// </summary>
	[System.Serializable]
	public class IShowHideViewContainer : IUnifiedContainer<IShowHideView> { }

	// just what you'd expect -- a class to handle the base show/hiding functionality,
	// otherwise everything is just the same as the interface
	// mostly this should just handle the light-weight state management, but the actual
	// view should be responsible for how it goes about showing and hiding itself
	// easier and less laggy to transition to a quick gameobject activate/deactivate
	// since the view can still capture that and show things iwth a more interesting transitin
	//
	// the one tricky thing to that is the goal of setting the bits in a way that's conducive
	// to a mecanim animator -- eg. can feed essentially a slider value

	public abstract class ShowHideViewBase : MonoBehaviour, IShowHideView {

		// State

		private ViewState _viewState;
		private bool _isShown;

		IList<Action> _onFullyShownActions = new List<Action>();
		IList<Action> _onFullyHiddenActions = new List<Action>();

		/// <summary>
		/// Must return exactly 1 when fully shown and exactly 0 when fully hidden. Any other value
		/// keeps the view in Showing or Hiding indefinitely.
		/// </summary>
		abstract public float GetShownAlpha();

		// base show hide bits

		public bool isShown {
			get {
				return _isShown;
			}
			set {
				// The change hook and activation run only on an actual change, so repeated Show
				// calls are cheap.
				bool dirty = !(_isShown == value);
				_isShown = value;
				if (dirty) {
					if (value) {
						// Activation is required because Update, which advances the state, does
						// not run on an inactive object.
						updating = true;
					}
					OnShownValueChanged();
				}
			}
		}

		// handles more intermediate and fractional states of visibility, if the view wants to rely on this instead of managing
		// its own state

		private bool _updateWhenHidden;

		public ViewState viewState {
			get {
				return _viewState;
			}
			private set {
				_viewState = value;
			}
		}

		public bool isVisible {
			get {
				return viewState != ViewState.Hidden;
			}
		}

		public bool isFullyVisible {
			get {
				return viewState == ViewState.Shown;
			}
		}

		public bool isFullyHidden {
			get {
				return viewState == ViewState.Hidden;
			}
		}

		public void Show() {
			isShown = true;
		}

		public void Hide() {
			isShown = false;
		}

		/// <summary>
		/// The callback runs once, on the next arrival at Shown. If the view is hidden first, the
		/// callback stays queued until a later full show.
		/// </summary>
		public void ShowAndThenDoAction(Action func) {
			_onFullyShownActions.Add(func);
			Show();
		}

		public void HideAndThenDoAction(Action func) {
			_onFullyHiddenActions.Add(func);
			Hide();
		}
		// allows for simple callbacks on simple opaque animations


		// accessors

		protected virtual void OnShownValueChanged() {

		}

		protected virtual void OnFullyShownBegin() { }
		protected virtual void OnFullyShownEnd() { }

		protected virtual void OnFullyHiddenBegin() { }
		protected virtual void OnFullyHiddenEnd() { }

		protected virtual void OnViewUpdate() { }

		protected bool updateWhenHidden {
			set {
				_updateWhenHidden = value;
				// Turning this on reactivates a hidden object so it keeps getting updates.
				if (value && !updating) {
					this.updating = value;
				}
			}
			get {
				return _updateWhenHidden;
			}
		}

		// allows us to not update (but still render) this game object -- useful for animators that may update asynchronously


		// Unity events

		private void Update() {

			// continually transition the viewState, until we get to a steady state
			// eg. if we're fully hidden and then we set to show on the next frame
			// it still skips the shown state for a frame, so we're only updating one
			// step at a time
			while (UpdateState());

			// OnViewUpdate runs during Showing, Shown and Hiding.
			if (viewState != ViewState.Hidden) {

				OnViewUpdate();
			}
		}

		private bool UpdateState() {
			// keep track of whether we transitioned viewState, and let's us loop until state is
			// steady
			bool transitioned = false;

			switch (viewState) {
				case ViewState.Hidden:

					// start
					if (isShown) {

						viewState = ViewState.Showing;
						transitioned = true;
						OnFullyHiddenEnd();

					}
					// no animation
					else if (!this.updateWhenHidden) {
						// Deactivates the object once it is hidden, which stops Update until
						// isShown is set again.
						updating = false;
					}
					break;

				case ViewState.Showing:

					// finish
					if (isShown) {

						// This is an exact comparison, so the subclass must clamp to reach exactly
						// 1.
						if (GetShownAlpha() == 1) {
							viewState = ViewState.Shown;
							transitioned = true;
							OnFullyShownBegin();

							CallFullyShownActions();
						}

					}
					// still OK to change direction in the middle of an animation
					else {

						viewState = ViewState.Hiding;
						transitioned = true;

					}

					break;

				case ViewState.Shown:
					if (!isShown) {
						// OnFullyShownEnd runs before the state leaves Shown, mirroring
						// OnFullyHiddenEnd on the way out of Hidden.
						OnFullyShownEnd();
						viewState = ViewState.Hiding;
						transitioned = true;
					}
					break;

				case ViewState.Hiding:

					// finish hiding
					if (!isShown) {

						if (GetShownAlpha() == 0) {
							viewState = ViewState.Hidden;
							transitioned = true;
							OnFullyHiddenBegin();

							CallFullyHiddenActions();
						}

					}
					// still OK to turn back on half way
					else {
						viewState = ViewState.Showing;
						transitioned = true;

					}
					break;
			}

			return transitioned;
		}

		void CallFullyShownActions() {
			// create a copy we can iterate through since callers will be wanting to add more
			// as they make their calls
			List<Action> callbacks = _onFullyShownActions.CopyShallow();
			_onFullyShownActions.Clear();

			// iterate through and callback
			foreach (Action func in callbacks) {
				func();
			}
		}

		void CallFullyHiddenActions() {
			// create a copy we can iterate through since callers will be wanting to add more
			// as they make their calls
			List<Action> callbacks = _onFullyHiddenActions.CopyShallow();
			_onFullyHiddenActions.Clear();

			// iterate through and callback
			foreach (Action func in callbacks) {
				func();
			}
		}

		// private

		bool updating {
			set {
				this.gameObject.SetActive(value);
			}
			get {
				return this.gameObject.activeSelf;
			}
		}
	}
}
