/*
 * Drives the luggage view's show and hide through the Animator on this object.
 */
using UnityEngine;

namespace GameViews.Market {
	public class LuggageViewShowHideController : ShowHideViewUsingAnimatorBase {

		void Awake () {
			showHideAnimator = GetComponent<Animator> ();
		}
	}
}
