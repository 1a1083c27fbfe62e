/*
 * On pointer down, tweens a PositionTween's content by scrollVector using the chosen easing curve
 * and time. Two pointer handlers track whether the pointer is hovering.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Button))]
public class ScrollButton : MonoBehaviour {

    public Vector2 scrollVector = new Vector2(100, 0);
    public float easingTime = 0.5f;
    public AnimationCurve easingCurve = AnimationCurveX.easeOut;

    public PositionTween positionTween;
    public bool hovering = false;

    public void OnPointerDown() { 
        if (this.positionTween.tween.tweening) {
            // During a tween, the new target stacks onto the old one, starting from the current
            // value. Two quick presses of (100, 0) therefore aim 200 past the first starting
            // point.
            this.positionTween.tween.Tween(this.positionTween.tween.currentValue, this.positionTween.tween.targetValue + scrollVector, easingTime, easingCurve);
        }
        else {
            // When no tween is running, it starts from the content's actual local position.
            this.positionTween.tween.Tween((Vector2)this.positionTween.content.localPosition, (Vector2)this.positionTween.content.localPosition + this.scrollVector, easingTime, easingCurve);
        }
    }
    
    public void OnPointerEnter() {
        this.hovering = true;
    }
    
    public void OnPointerExit() {
        this.hovering = false;
    }
}
