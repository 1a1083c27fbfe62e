using System.Collections.Generic;
using System;
using UnityEngine;

using Utils;

namespace GameViews {
	
	// just what you'd expect -- a class to handle the base show/hiding functionality,
	// otherwise everything is just the same as the interface
	// mostly this should just handle the light-weight state management, but the actual
	// view should be responsible for how it goes about showing and hiding itself
	// easier and less laggy to transition to a quick gameobject activate/deactivate
	// since the view can still capture that and show things iwth a more interesting transitin
	//
	// the one tricky thing to that is the goal of setting the bits in a way that's conducive
	// to a mecanim animator -- eg. can feed essentially a slider value

	public abstract class ShowHideViewUsingAnimatorBase : ShowHideViewBase {

		// some code shared between a few views -- just a mecanim animator that has "show" and "hide" states
		// It would be either easier to maintain if standardized across all other views, but that would limit what animators could be re-used
		// just to make sure these states are what we want all over the place
		protected static readonly int kAnimatorShowParameterNameHash = Animator.StringToHash("Show");
		protected static readonly int kAnimatorHiddenStateNameHash = Animator.StringToHash("Hidden");
		protected static readonly int kAnimatorShownStateNameHash = Animator.StringToHash("Shown");

		protected static readonly int kAnimatorShowStateNameHash = Animator.StringToHash("Show");
		protected static readonly int kAnimatorHideStateNameHash = Animator.StringToHash("Hide");

		Animator _showHideAnimator;
		protected Animator showHideAnimator {
			set {
				_showHideAnimator = value;
			}
			get {
				return _showHideAnimator;
			}
		}

		// Someitmes we want to reuse an animator and just have a longer delay between the end states, but activate
		// something extra at some points in between
		private ICollection<int> _extraShowStateNameHashes;
		private ICollection<int> _extraHideStateNameHashes;


		// IShowHideViewUsingAnimatorBase

		// overriding these, since we're working directly with the mecanim animator settings
		// we know how to tell is we're hidden, showing, etc

		public override float GetShownAlpha() {

			// An inactive animator reports 0, which lets the view settle into Hidden.
			if (showHideAnimator.isActiveAndEnabled) {
				AnimatorStateInfo state = showHideAnimator.GetCurrentAnimatorStateInfo(0);
				int animStateShortNameHash = state.shortNameHash;
				float animNormalizedTime = state.normalizedTime;

				if (animStateShortNameHash == kAnimatorHiddenStateNameHash) {
					return 0;
				}
				else if (animStateShortNameHash == kAnimatorShownStateNameHash) {
					return 1;
				}
				else if (IsShowNameHash(animStateShortNameHash)) {
					// In a show state the normalized time is used as the fraction. In any other
					// unlisted state the fraction is 1 minus the normalized time. For example, a
					// time of 0.25 gives 0.25 while showing and 0.75 otherwise.
					return Mathf.Clamp01(animNormalizedTime);
				}
				else {
					return Mathf.Clamp01(1 - animNormalizedTime);
				}
			}
			else {
				return 0;
			}
		}

		// for convenience to keep animations in sync
		public float speed {
			get {
				return showHideAnimator.speed;
			}
			set {
				showHideAnimator.speed = value;
			}
		}
		
		
		// ShowHideViewBase Overrides

		override protected void OnShownValueChanged() {
			// Mirrors isShown into the animator's Show bool. The animator's transitions then move
			// between states.
			showHideAnimator.SetBool(kAnimatorShowParameterNameHash, isShown);
		}


		// Extra states

		protected void AddShowStateNameHash(int stateNameHash) {
			if (_extraShowStateNameHashes == null) {
				_extraShowStateNameHashes = new HashSet<int>();
			}
			_extraShowStateNameHashes.Add(stateNameHash);
		}

		protected void AddHideStateNameHash(int stateNameHash) {
			if (_extraHideStateNameHashes == null) {
				_extraHideStateNameHashes = new HashSet<int>();
			}
			_extraHideStateNameHashes.Add(stateNameHash);
		}


		// private

		bool IsShowNameHash(int nameHash) {
			if (nameHash == kAnimatorShowStateNameHash) { return true; }
			if (_extraShowStateNameHashes != null && _extraShowStateNameHashes.Contains(nameHash)) { return true; }
			return false;
		}

		bool IsHideNameHash(int nameHash) {
			if (nameHash == kAnimatorHideStateNameHash) { return true; }
			if (_extraHideStateNameHashes != null && _extraHideStateNameHashes.Contains(nameHash)) { return true; }
			return false;
		}
	}
}
