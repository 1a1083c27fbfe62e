/*
 * Every frame, copies the color reported by a source CanvasRenderer onto a target Image, so the
 * image follows the source's tint.
 */
using UnityEngine;
using UnityEngine.UI;

public class CopyColor : MonoBehaviour {
    
    public CanvasRenderer sourceRenderer;
    public Image destImage;

    void Update() {
        this.destImage.color = this.sourceRenderer.GetColor();
    }
}
