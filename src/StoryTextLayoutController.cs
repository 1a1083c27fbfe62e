/*
 * Lays out story text as a vertical stack inside a UI LayoutGroup. Sentences flow like prose, with
 * continuation sentences starting on the last line of the previous one, and a block of choices
 * follows from the first choice element. RefreshContentLists rebuilds the ordered child list
 * whenever the children change. The layout system calls CalculateLayoutInputVertical to measure
 * and SetLayoutVertical to position; both go through PerformLayoutVerticalAnimated, which lays out
 * the main content, then the choices, and reports the total height. Results are cached by width
 * and screen size, and each frame confirmed sentences outside the parent's visible span are
 * deactivated.
 */
using System;
using System.Collections.Generic;
using GameViews.Story;
using UnityEngine;
using UnityEngine.UI;

public class StoryTextLayoutController : LayoutGroup
{
    private bool _pixelEdgeAlignment;
    public float paragraphIndent = 30f;
    public float paragraphSpacing = 5f;
    /// <summary>
    /// The fraction of the layout width that a trailing line may reach while choices can still sit
    /// inline after it.
    /// </summary>
    public float maxIndentProportion = 0.55f;

    /// <summary>
    /// These are the cache keys for the vertical pass; ResetCachedLayout sets them to -1 and false
    /// to force a recompute.
    /// </summary>
    private float _lastLayoutWidth;
    private float _lastLayoutHeight;
    private bool _lastLayoutPositionedChildren;
    private Vector2 _lastLayoutScreenSize;
    private float _lastHorizontalLayoutWidth;

    /// <summary>
    /// The parent rect's height serves as the visible depth when deactivating offscreen sentences.
    /// </summary>
    private RectTransform _parentScrollRect;

    /// <summary>
    /// Kept in hierarchy order and holding sentence controllers, enabled choice elements, or the
    /// RectTransform of any other child. It stays null until the children first change.
    /// </summary>
    private List<Component> _layoutChildren;


    public bool choicesAreInline { get; set; }

    /// <summary>
    /// Scans in order and returns the bottom edge (offsetMin.y) of the first choice or the top edge
    /// (offsetMax.y) of the first unconfirmed sentence, whichever comes first, otherwise 0.
    /// </summary>
    public float latestContentY
    {
        get
        {
            foreach (var child in _layoutChildren)
            {
                if (child is StoryChoiceElement)
                {
                    return (child.transform as RectTransform).offsetMin.y;
                }
                var sentence = child as SentenceLayoutController;
                if (sentence && !sentence.confirmed)
                {
                    return (child.transform as RectTransform).offsetMax.y;
                }
            }
            return 0;
        }
    }

    public bool pixelEdgeAlignment
    {
        get
        {
            return _pixelEdgeAlignment;
        }

        set
        {
            _pixelEdgeAlignment = value;
            // Pushes the value to every current sentence, including those on choice elements;
            // RefreshContentLists copies it to sentences added later.
            IterateSentenceLayouts(delegate(SentenceLayoutController s) {
                s.pixelEdgeAlignment = value;
            });
        }
    }

    protected override void Awake()
    {
        _parentScrollRect = transform.parent as RectTransform;
    }

    public void AnimateLayout(float duration)
    {
        // A positive duration gets past the width cache, so the animated layout always runs.
        PerformLayoutVerticalAnimated(true, duration);
    }

    public override void CalculateLayoutInputHorizontal()
    {
        base.CalculateLayoutInputHorizontal();
    }

    /// <summary>
    /// This is the measure-only pass: it computes sentence heights and sets this group's height
    /// without moving any children.
    /// </summary>
    public override void CalculateLayoutInputVertical()
    {
        PerformLayoutVerticalAnimated(false, 0);
    }

    public override void SetLayoutHorizontal()
    {
        // Non-choice children are stretched to the full width, and the pass is skipped when the
        // width is unchanged since last time; choices get their narrower width in
        // PerformChoicesLayout.
        if (_layoutChildren == null) return;
        if (_lastHorizontalLayoutWidth == rectTransform.rect.size.x) return;

        var childWidth = rectTransform.rect.size.x;

        foreach (var child in _layoutChildren)
        {
            if (child is StoryChoiceElement) continue;
            var childRect = child.transform as RectTransform;
            SetChildAlongAxis(childRect, 0, 0, childWidth);
        }

        _lastHorizontalLayoutWidth = rectTransform.rect.size.x;
    }

    public override void SetLayoutVertical()
    {
        PerformLayoutVerticalAnimated(true, 0);
    }

    public void Update()
    {
        UpdateScrollChildDeactivations();
    }

    public void ForceRefreshLayout()
    {
        // Cached sizes are cleared here and on every sentence before marking the rebuild, so the
        // next pass recalculates even at an unchanged width.
        ResetCachedLayout();
        IterateSentenceLayouts(delegate(SentenceLayoutController s) {
            s.ResetCachedLayout();
        });
        LayoutRebuilder.MarkLayoutForRebuild(transform as RectTransform);
    }

    private void UpdateScrollChildDeactivations()
    {
        if (_layoutChildren == null) return;

        // With anchoredPosition.y at 500 and a parent height of 300, topBound is -500 and the
        // visible window runs down to -800.
        float topBound = -rectTransform.anchoredPosition.y;
        float boundDepth = _parentScrollRect.rect.size.y;

        foreach (var child in _layoutChildren)
        {
            var sentence = child as SentenceLayoutController;
            if (sentence == null) continue;
            // Unconfirmed sentences are never toggled here.
            if (sentence.confirmed == false) continue;

            var childRect = sentence.transform as RectTransform;
            bool childShouldBeActive = true;

            float childY = childRect.anchoredPosition.y;
            float childHeight = childRect.rect.size.y;

            // With topBound -500 and a depth of 300, a child at y -100 with height 50 gives -150,
            // which is above -500, so it is hidden; a child at -900 is below -800 and is hidden; a
            // child at -600 stays active.
            if (childY - childHeight > topBound || childY < topBound - boundDepth)
            {
                childShouldBeActive = false;
            }

            // An inactive sentence is later measured by its existing rect height and is not
            // repositioned by PerformMainContentLayout.
            childRect.gameObject.SetActive(childShouldBeActive);
        }
    }

    /// <param name="positionChildren">When true this method also repositions the children appropriately, when false it only computes and returns the total height required by the layout.</param>
    /// <param name="duration">The length of the animation.</param>
    private void PerformLayoutVerticalAnimated(bool positionChildren, float duration)
    {
        if (_layoutChildren == null || _layoutChildren.Count == 0)
        {
            return;
        }

        float layoutWidth = rectTransform.rect.size.x;
        Vector2 currentScreenSize = new Vector2(Screen.width, Screen.height);

        // Skips the work when the width and screen size match the last pass and the request is not
        // animated, unless that last pass only measured and this one must position children.
        if (layoutWidth == _lastLayoutWidth && duration <= 0 &&
            currentScreenSize == _lastLayoutScreenSize)
        {
            if (positionChildren == true &&
                _lastLayoutPositionedChildren == false)
            {
                // Do not return early!
            }
            else
            {
                return;
            }
        }

        var yOffset = 0f;

        var childIdx = 0;

        // childIdx is left at the first choice element, where the choices layout continues.
        yOffset = PerformMainContentLayout(ref childIdx, positionChildren, duration);

        float choicesIndent = paragraphIndent;
        var lastChild = childIdx - 1;
        SentenceLayoutController lastSentence = null;
        if (lastChild >= 0)
        {
            lastSentence = _layoutChildren[lastChild] as SentenceLayoutController;
        }

        var choicesInline = choicesAreInline;
        // Inline example: a width of 800 and maxIndentProportion 0.55 give 440. A trailing line of
        // 200, which is above paragraphIndent 30, puts the choices at indent 200 and moves up one
        // line height so they share that line. A trailing line of 500 drops them to a new line
        // after paragraphSpacing.
        if (choicesAreInline && lastSentence != null)
        {
            float trailingLineWidth = lastSentence.trailingLineWidth;
            float maxIndentWidth = maxIndentProportion * layoutWidth;
            if (trailingLineWidth > paragraphIndent && trailingLineWidth < maxIndentWidth)
            {
                choicesIndent = trailingLineWidth;
                yOffset -= lastSentence.lineHeight;
            }
            else
            {
                choicesInline = false;
            }
        }

        if (!choicesInline)
        {
            yOffset += paragraphSpacing;
        }

        yOffset = PerformChoicesLayout(ref childIdx, positionChildren, duration, choicesIndent, yOffset);

        _lastLayoutWidth = layoutWidth;
        _lastLayoutHeight = yOffset;
        _lastLayoutPositionedChildren = positionChildren;
        _lastLayoutScreenSize = currentScreenSize;

        // Reports the total as both the min and preferred height on the vertical axis, with no
        // flexible height.
        SetLayoutInputForAxis(_lastLayoutHeight, _lastLayoutHeight, 0, 1);
    }

    /// <summary>
    /// Walks the children from childIdx until the first choice element, accumulating yOffset
    /// downward from the top.
    /// </summary>
    private float PerformMainContentLayout(ref int childIdx, bool positionChildren, float duration)
    {
        var yOffset = 0f;
        bool isFirstParagraph = true;

        // A first sentence that does not start a paragraph is indented by paragraphIndent.
        float sentenceTrailingWidth = paragraphIndent;
        while (childIdx < _layoutChildren.Count)
        {
            var child = _layoutChildren[childIdx];
            var childRect = child.transform as RectTransform;
            var childHeight = 0f;

            var choice = child as StoryChoiceElement;
            if (choice != null)
            {
                // Reached the choices block:
                break;
            }

            bool childrenEnabled = childRect.gameObject.activeSelf;

            var sentenceLayout = child as SentenceLayoutController;
            var sentenceIndent = 0f;
            if (sentenceLayout)
            {
                sentenceIndent = sentenceTrailingWidth;
                // A new paragraph gets paragraphIndent and, except for the very first child, extra
                // paragraphSpacing above it.
                if (sentenceLayout.startsNewParagraph)
                {
                    sentenceIndent = paragraphIndent;

                    if (!isFirstParagraph)
                    {
                        yOffset += paragraphSpacing;
                    }
                }
                else
                {
                    // A continuation moves up one line and is indented by the previous sentence's
                    // trailing width, so it continues on that line; e.g. a sentence from 0 to 60
                    // with line height 20 and trailing width 150 makes the next one start at 40
                    // with indent 150.
                    yOffset -= sentenceLayout.lineHeight;
                }
            }

            if (!childrenEnabled || sentenceLayout == null)
            {
                // Inactive children and non-sentences keep their current rect height.
                childHeight = childRect.rect.size.y;
            }
            else
            {
                // In a positioning pass, an active sentence's height comes from AnimateToIndent
                // inside positionAct instead.
                if (sentenceLayout && !positionChildren)
                {
                    sentenceLayout.indent = sentenceIndent;
                    sentenceLayout.CalculateLayoutInputVertical();
                    childHeight = LayoutUtility.GetMinHeight(childRect);
                }
            }

            if (positionChildren && childrenEnabled)
            {
                var animatable = childRect.GetComponent<AnimatableRect>();
                var positionAct = new AnimatableRect.AnimationCallback(delegate() {
                    if (sentenceLayout)
                    {
                        childHeight = sentenceLayout.AnimateToIndent(sentenceIndent, duration);
                    }

                    SetChildAlongAxis(childRect, 1, yOffset, childHeight);
                });
                // Without an AnimatableRect the callback runs at once, so childHeight is set
                // before it is added to yOffset.
                if (animatable)
                {
                    animatable.Animate(duration, positionAct);
                }
                else
                {
                    positionAct();
                }
            }

            if (sentenceLayout)
            {
                // The next continuation sentence is indented from this sentence's trailing line.
                sentenceTrailingWidth = sentenceLayout.trailingLineWidth;
            }

            yOffset += childHeight;
            isFirstParagraph = false;

            childIdx++;
        }

        return yOffset;
    }

    /// <summary>
    /// Places every child from childIdx onward; choice elements are offset by choiceIndent and
    /// narrowed to the remaining width, e.g. 800 wide with an indent of 200 gives 600.
    /// </summary>
    private float PerformChoicesLayout(ref int childIdx, bool positionChildren, float duration, float choiceIndent, float yOffset)
    {
        float layoutWidth = rectTransform.rect.size.x;
        var choicesWidth = layoutWidth - choiceIndent;

        while (childIdx < _layoutChildren.Count)
        {
            var child = _layoutChildren[childIdx];
            var childRect = child.transform as RectTransform;

            var choice = child as StoryChoiceElement;
            if (choice != null)
            {
                var choiceSentence = choice.GetComponent<SentenceLayoutController>();
                // Choices are redone on a positioning pass or whenever their width no longer
                // matches.
                if (positionChildren || childRect.rect.size.x != choicesWidth)
                {
                    childRect.GetComponent<AnimatableRect>().Animate(duration, delegate() {
                        // Important to set the indent of choice sentences to 0,
                        // as the indent is also affected by the element offset set in the choicesLayout step.
                        choiceSentence.indent = 0;
                        SetChildAlongAxis(childRect, 0, choiceIndent, choicesWidth);
                        choiceSentence.CalculateLayoutInputVertical();
                        float height = LayoutUtility.GetMinHeight(childRect);
                        SetChildAlongAxis(childRect, 1, yOffset, height);
                    });
                }
            }
            else
            {
                // Children stored as a RectTransform are moved to yOffset at their current height;
                // other non-choice children only add their height.
                var choicesContainer = child as RectTransform;
                if (choicesContainer != null)
                {
                    SetChildAlongAxis(choicesContainer, 1, yOffset, choicesContainer.rect.size.y);
                }
            }

            // Uses the child's current rect height.
            yOffset += childRect.rect.size.y;

            childIdx++;
        }
        return yOffset;
    }

    protected override void OnTransformChildrenChanged()
    {
        base.OnTransformChildrenChanged();
        // The cache is reset before the refresh so the changed children are measured on the next
        // pass.
        ResetCachedLayout();
        RefreshContentLists();
    }

    private void ResetCachedLayout()
    {
        _lastLayoutHeight = -1f;
        _lastLayoutWidth = -1f;
        _lastHorizontalLayoutWidth = -1f;
        _lastLayoutPositionedChildren = false;
    }

    private void IterateSentenceLayouts(Action<SentenceLayoutController> action)
    {
        if (_layoutChildren == null) return;

        foreach (var child in _layoutChildren)
        {
            var sentence = child as SentenceLayoutController;
            // A choice element carries a sentence controller on the same object, and that
            // controller is visited too.
            if (!sentence)
            {
                var choice = child as StoryChoiceElement;
                if (choice)
                {
                    sentence = choice.GetComponent<SentenceLayoutController>();
                }
            }
            if (sentence)
            {
                action(sentence);
            }
        }
    }

    /// <summary>
    /// Separates the content sentences from the choices for this story element.
    /// </summary>
    private void RefreshContentLists()
    {
        if (_layoutChildren == null)
        {
            _layoutChildren = new List<Component>();
        }
        else
        {
            _layoutChildren.Clear();
        }

        // An enabled StoryChoiceElement takes precedence over the sentence controller on the same
        // child, which is how children are sorted into content and choices; a disabled one leaves
        // the child in the content flow.
        foreach (Transform child in transform)
        {
            RectTransform childRect = child as RectTransform;
            SentenceLayoutController sentenceLayout = childRect.GetComponent<SentenceLayoutController>();
            if (sentenceLayout != null)
            {
                StoryChoiceElement choiceElement = childRect.GetComponent<StoryChoiceElement>();
                if (choiceElement != null && choiceElement.enabled)
                {
                    _layoutChildren.Add(choiceElement);
                }
                else
                {
                    _layoutChildren.Add(sentenceLayout);
                }

                sentenceLayout.pixelEdgeAlignment = pixelEdgeAlignment;
            }
            else
            {
                _layoutChildren.Add(childRect);
            }
        }
    }
}
