/*
 * Lays out child word rects left to right in wrapping lines, moving each word to its place through
 * AnimatableRect, and reports the resulting height to Unity's layout system. The measure pass,
 * CalculateLayoutInputVertical, runs PerformLayout without moving words to get minHeight;
 * SetLayoutVertical runs it again and places the words. AnimateToIndent changes the first-line
 * indent and animates words to their new spots. Results are cached by width, indent and screen
 * size, and changing the children clears the cache and rebuilds the child list.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

[RequireComponent(typeof(RectTransform))]
public class SentenceLayoutController : MonoBehaviour, ILayoutGroup, ILayoutElement {

    public float spaceWidth = 10f;
    public float lineSpacing = 1.1f;
	public float indent;
	public bool startsNewParagraph = true;
	public bool pixelEdgeAlignment;
    public bool confirmed;

	public float trailingLineWidth { get; protected set; }
	public float lineHeight { get; protected set; }
	
	bool _animatablesDirty;
	List<AnimatableRect> _animatableChildren;
	float _measuredHeight;

	float _lastLayoutHeight;
	float _lastLayoutWidth;
	float _lastLayoutIndent;
	bool _lastLayoutPositionedWords;
	Vector2 _cachedScreenSize;

	public void SetLayoutHorizontal() {}
	/// <summary>
	/// Words are placed at once (zero duration) during Unity's vertical layout step.
	/// </summary>
	public void SetLayoutVertical() {
		PerformLayout(true, 0f);
	}
	
	protected float PerformLayout(bool positionWords, float animationDuration) {
		Vector2 screenSize = new Vector2(Screen.width, Screen.height);
		
		float width = rectTransform.rect.size.x;
		
		// Do layout early out if nothing has moved
		if (width == _lastLayoutWidth
		    && indent == _lastLayoutIndent
		    && screenSize == _cachedScreenSize && (!positionWords || _lastLayoutPositionedWords)) {
			return _lastLayoutHeight;
		}

        UpdateAnimatablesIfNecessary();

		float x = indent;
		float y = 0f;

		if (_animatableChildren != null) {
			foreach (var childRect in _animatableChildren) {
				RectTransform wordRect = childRect.rectTransform;

				float childWidth = LayoutUtility.GetPreferredWidth(wordRect);
				float childHeight = LayoutUtility.GetPreferredHeight(wordRect);

				// Line height is fixed once from the first child measured; with a child height of
				// 20 and lineSpacing 1.1 it is 22.
				if (lineHeight == 0) {
					lineHeight = childHeight * lineSpacing;
				}

				// xEnd adds a trailing space after the word, which also counts toward the wrap
				// test.
				float xEnd = x + spaceWidth + childWidth;

				// New line
				if (xEnd > width) {
					x = 0; // reset x to the beginning of the line
					y -= lineHeight;
					xEnd = childWidth + spaceWidth;
				}

				// The closure captures copies of x and y taken here, so the Animate callback
				// places the word at this position whenever it runs.
				float wordX = x;
				float wordY = y;
				// Words that are already animating keep their current animation and are not sent a
				// new target.
				if (positionWords && !childRect.animating) {
					childRect.Animate(
                        animationDuration, () => {
							wordRect.anchoredPosition = new Vector2(wordX, wordY);

							// The word's world position is rounded to whole units after it is
							// placed.
							if (pixelEdgeAlignment) {
								Vector3 roundPos = wordRect.position;
								roundPos.x = Mathf.Round(roundPos.x);
								roundPos.y = Mathf.Round(roundPos.y);
								wordRect.position = roundPos;
							}

							wordRect.sizeDelta = new Vector2(childWidth, childHeight);
						}
					);
				}

				x = xEnd;
		    }
		}

		// calculate total height, used by ILayoutElement
		float totalHeight = -y + lineHeight; // Add lineHeight so the height includes the last line

		// Because x includes the trailing space, trailingLineWidth is the last word's end plus
		// spaceWidth.
		trailingLineWidth = x;
		_lastLayoutHeight = totalHeight;
		_lastLayoutWidth = width;
		_lastLayoutIndent = indent;
		_lastLayoutPositionedWords = positionWords;
		_cachedScreenSize = screenSize;

		// used for self layout height calc
		return totalHeight;
	}

	/// <summary>
	/// Tell our words to animate to our given indent amount.
	/// </summary>
	public float AnimateToIndent(float newIndent, float duration) {
		// Words move only when the indent changes; the return value is the cached height, or the
		// current min height before any layout has produced a height.
		if (indent != newIndent) {
			indent = newIndent;

			PerformLayout(true, duration);
		}

		if (_lastLayoutHeight > 0) {
			return _lastLayoutHeight;
		} else {
			return LayoutUtility.GetMinHeight(rectTransform);
		}
	}

	#region ILayoutElement implementation
	/// <summary>
	/// The value comes from the last measure pass, which runs PerformLayout without moving words.
	/// </summary>
	public float minHeight { 
		get { return _measuredHeight; }
	}

	public float minWidth {
		get { return 50; }
	}

	public float preferredHeight {
		get { return minHeight; }
	}

	public float preferredWidth {
		get { return -1; }
	}

	public float flexibleHeight {
		get { return 0; }
	}	

	public float flexibleWidth {
		get { return 0; }
	}	

	public int layoutPriority {
		get { return 1; }
	}

	public void CalculateLayoutInputHorizontal() {
	}

	public void CalculateLayoutInputVertical() {
		_measuredHeight = PerformLayout(false, 0f);
	}
	#endregion // ILayoutElement

	/// <summary>
	/// Marking the list dirty and clearing the cache makes the next PerformLayout rebuild the child
	/// list and lay it out again.
	/// </summary>
	public void OnTransformChildrenChanged() {
		_animatablesDirty = true;
		ResetCachedLayout();
	}

	/// <summary>
	/// Only direct children that have an AnimatableRect are collected, in sibling order, which sets
	/// their order on the line.
	/// </summary>
	void UpdateAnimatablesIfNecessary() {
		if (_animatablesDirty) {
			if (_animatableChildren == null) _animatableChildren = new List<AnimatableRect>();
			else _animatableChildren.Clear ();

			foreach (RectTransform child in rectTransform) {
				AnimatableRect animatableRect = child.GetComponent<AnimatableRect>();
				if (animatableRect != null) {
					_animatableChildren.Add(animatableRect);
				}
			}

			_animatablesDirty = false;
		}
	}

	public void ResetCachedLayout() {
		_lastLayoutHeight = 0f;
		_lastLayoutWidth = 0f;
		_lastLayoutIndent = 0f;
		_lastLayoutPositionedWords = false;
	}

	protected RectTransform rectTransform {
		get { return transform as RectTransform; }
	}

}
