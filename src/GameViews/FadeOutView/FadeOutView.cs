/*
 * Drives a fade-out overlay by giving the shared show/hide logic the Animator found under
 * Canvas/FadeOutView.
 */
using UnityEngine;

namespace GameViews.FadeOutView
{
    public class FadeOutView : ShowHideViewUsingAnimatorBase
    {
        private void Awake()
        {
            showHideAnimator = gameObject.FindChildWithName("Canvas").FindChildWithName("FadeOutView").GetComponent<Animator>();
        }
    }
}
