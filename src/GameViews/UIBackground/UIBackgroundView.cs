/*
 * Background panel whose visibility state follows its canvas group's opacity. An Animator on the
 * UIBackgroundViewCanvas child drives it, and it can jump straight to the end state.
 */
using UnityEngine;
using UnityEngine.UI;

namespace GameViews.UIBackground {
	public class UIBackgroundView : ShowHideViewBase, IUIBackgroundView {

		// Private member variables / animation stuff
		Animator _animator;

		private static readonly int animatorShowParamNameHash = Animator.StringToHash("Show");
		private static readonly int animatorJumpToStateParamNameHash = Animator.StringToHash("JumpToState");

		// canvas group for changing opacity
		CanvasGroup _canvasGroup;

		// ShowHideViewBase

		public override float GetShownAlpha() {
			// The base state machine finishes showing only at alpha exactly 1 and finishes hiding
			// only at 0, so the animation must reach those values.
			return _canvasGroup.alpha;
		}

		public void ShowInstantly() {
			SetIsShownInstant(true);
		}

		public void HideInstantly() {
			SetIsShownInstant(false);
		}

		public void SetIsShownInstant(bool isShown) {
			this.isShown = isShown;
			// isShown is set first, which updates the Show bool only if the value changed, and
			// then the JumpToState trigger fires.
			_animator.SetTrigger(animatorJumpToStateParamNameHash);
		}

		// ShowHideViewBase Overrides

		override protected void OnShownValueChanged() {
			_animator.SetBool(animatorShowParamNameHash, isShown);
		}

		// Unity Events

		void Awake() {
			// The animator and the canvas group both come from this one child object.
			var canvasObject = this.gameObject.FindChildWithName("UIBackgroundViewCanvas");
			_animator = canvasObject.GetComponent<Animator>();
			_canvasGroup = canvasObject.GetComponent<CanvasGroup>();
		}
	}
}
