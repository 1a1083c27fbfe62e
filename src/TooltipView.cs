/*
 * A tooltip panel that caches its animator, rect and first child Text in Awake. SetTooltipText
 * keeps the given info, copies its content into the Text and shows the panel via the base class
 * Show.
 */
using GameViews;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class TooltipView : ShowHideViewUsingAnimatorBase {
	[HideInInspector] public RectTransform rectTransform;
	public RectTransform container;

	Text text;

	public TooltipInfo tooltipInfo;

	void Awake() {
        showHideAnimator = GetComponent<Animator>();
        rectTransform = GetComponent<RectTransform>();
        text = GetComponentInChildren<Text>();
    }

	public void SetTooltipText(TooltipInfo info) {
		tooltipInfo = info;
		text.text = tooltipInfo.content;
		Show();
	}

}
