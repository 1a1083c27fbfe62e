/*
 * Each Update, moves a RectTransform by the tween's per-frame change instead of setting a
 * position, so movement from other code adds to it.
 */
using UnityEngine;
using UnityEngine.UI;

public class PositionTween : MonoBehaviour {

    public RectTransform content;
    public Vector2Tween tween;

    void Start() {
        this.tween = new Vector2Tween();
    }

    void Update() {
        if (this.tween != null) {
            this.tween.Loop();
            content.localPosition += (Vector3)this.tween.deltaValue;
        }
    }
}
