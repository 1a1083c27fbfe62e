/*
 * Gives the base resizer a desired size equal to the target's current RectTransform width and
 * height, so this view follows the target's size.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class FoggSpeechBubbleViewAutoResizer : ViewAutoResizerBase {
	
    public UIBehaviour target;

    protected override void Awake() {
        base.Awake();
    }

    protected override Vector2 CalculateDesiredSize() {
        return new Vector2(target.GetComponent<RectTransform>().rect.width, target.GetComponent<RectTransform>().rect.height);
    }

}
