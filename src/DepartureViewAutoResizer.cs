/*
 * Keeps this RectTransform's height equal to the summed heights of its direct children. When
 * enabled, it waits for two end-of-frame points and then snaps straight to that total. After that,
 * each Update moves the current height toward the total by a bounded step based on unscaled frame
 * time, so changes animate regardless of time scale.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using Utils;
using Time = UnityEngine.Time;

public class DepartureViewAutoResizer : MonoBehaviour {

    public float moveSpeed = 0.25f;
    public VerticalLayoutGroup extraContents;

    private RectTransform ourTransform;

    void Awake() {
        this.ourTransform = (RectTransform)this.transform;
    }

    void OnEnable() {
        StartCoroutine(WaitFrameAndUpdateHeightToDesiredHeight());
    }

    private IEnumerator WaitFrameAndUpdateHeightToDesiredHeight() {
        // The height is measured only after two frame ends have passed, and it is then set
        // directly rather than eased toward.
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();
        float desiredHeight = CalculateDesiredHeight();
        UpdateHeightTo(desiredHeight);
    }

    void Update() {
        float desiredHeight = CalculateDesiredHeight();
        // The step limit is moveSpeed times unscaled frame time; for example, 0.25 × 0.02 gives
        // 0.005 per frame.
        float newHeight = Maths.MoveTowards(this.ourTransform.sizeDelta.y, desiredHeight, this.moveSpeed * Time.unscaledDeltaTime);
        UpdateHeightTo(newHeight);
    }

    private float CalculateDesiredHeight() {
        float totalHeight = 0;
        for (int i = 0; i < this.transform.childCount; i++) {
            // Only direct children count, and each must carry a RectTransform.
            RectTransform child = this.transform.GetChild(i).GetComponent<RectTransform>();
            totalHeight += child.GetHeight();
        }
        return totalHeight;
    }

    private void UpdateHeightTo(float newHeight) {
        RectTransform rectTransform = (RectTransform)this.transform;
        rectTransform.sizeDelta = new Vector2(rectTransform.sizeDelta.x, newHeight);
    }

}
