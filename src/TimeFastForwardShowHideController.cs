/*
 * On Awake, points the base show/hide logic at this object's Animator and keeps it updating while
 * hidden.
 */
using UnityEngine;

using GameViews;

public class TimeFastForwardShowHideController : ShowHideViewUsingAnimatorBase {

    private void Awake() {
        this.updateWhenHidden = true;
        this.showHideAnimator = GetComponent<Animator>();
    }

}
