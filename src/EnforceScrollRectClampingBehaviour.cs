/*
 * Each LateUpdate pulls a ScrollRect's horizontal and vertical normalized positions back into
 * 0..1, so content that has gone past either end snaps to that edge. For example, 1.3 becomes 1
 * and -0.2 becomes 0. Because it runs in LateUpdate, it acts after movement made during Update in
 * the same frame.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(ScrollRect))]
public class EnforceScrollRectClampingBehaviour : MonoBehaviour {

    private ScrollRect scrollRect;

    void Awake() {
        this.scrollRect = GetComponent<ScrollRect>();
    }

    void LateUpdate() {
        if (this.scrollRect.horizontalNormalizedPosition > 1) {
            this.scrollRect.horizontalNormalizedPosition = 1;
        }
        else if (this.scrollRect.horizontalNormalizedPosition < 0) {
            this.scrollRect.horizontalNormalizedPosition = 0;
        }

        if (this.scrollRect.verticalNormalizedPosition > 1) {
            this.scrollRect.verticalNormalizedPosition = 1;
        }
        else if (this.scrollRect.verticalNormalizedPosition < 0) {
            this.scrollRect.verticalNormalizedPosition = 0;
        }
    }

}
