/*
 * Sizes a panel vertically to fit its scroll contents, capped at maximumHeight. SizeToFit or
 * AnimateExpansion flag a pending resize and mark the layout for rebuild. The layout system later
 * calls SetLayoutVertical, which applies the new height through the panel's AnimatableRect.
 */
using UnityEngine;
using UnityEngine.UI;

public class StoryViewPanelLayoutSelfController : MonoBehaviour, ILayoutSelfController
{
    public float maximumHeight = 450;

    private RectTransform _scrollOuterRect;
    private RectTransform _scrollContentsRect;

    /// <summary>
    /// The next applied resize uses this duration, and it is then reset to 0.
    /// </summary>
    private float _animationDuration = 0;
    private bool _needsLayout;

    private void Start()
    {
        var scrollView = gameObject.FindChildWithName("ScrollView");
        _scrollOuterRect = scrollView.transform as RectTransform;
        _scrollContentsRect = scrollView.FindChildWithName("ScrollContents").transform as RectTransform;
    }

    public void AnimateExpansion(float animationDuration)
    {
        _animationDuration = animationDuration;
        SizeToFit();
    }

    /// <summary>
    /// The StoryView has changed, so we need to layout the panel.
    /// </summary>
    public void SizeToFit()
    {
        _needsLayout = true;
        LayoutRebuilder.MarkLayoutForRebuild(transform as RectTransform);
    }

    /// <summary>
    /// For example, contents needing 600 with maximumHeight 450 give 450, while 200 gives 200; a
    /// min height of 0 or less gives 0.
    /// </summary>
    public float ScrollViewTargetHeight()
    {
        var minHeightForContents = LayoutUtility.GetMinHeight(_scrollContentsRect);
        if (minHeightForContents > 0)
        {
            var targetHeight = minHeightForContents;

            if (targetHeight > maximumHeight)
            {
                targetHeight = maximumHeight;
            }

            return targetHeight;
        }

        return 0;
    }

    public void SetLayoutHorizontal()
    {
    }

    public void SetLayoutVertical()
    {
        // While the panel is animating, or while the contents report no height, _needsLayout stays
        // true so a later rebuild retries.
        if (!_needsLayout) return;
        var animatableComponent = GetComponent<AnimatableRect>();
        if (animatableComponent.animating) return;

        var targetHeight = ScrollViewTargetHeight();
        if (targetHeight <= 0)
        {
            return;
        }

        var panelHeight =
            _scrollOuterRect.SizeOfParentToFitSize(targetHeight,
                RectTransform.Axis.Vertical);

        animatableComponent.Animate(_animationDuration, delegate () {
            (transform as RectTransform).SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, panelHeight);
        });

        _needsLayout = false;
        _animationDuration = 0;
    }
}
