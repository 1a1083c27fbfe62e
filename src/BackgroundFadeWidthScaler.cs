using UnityEngine;

/// <summary>
/// Scale up the width of the fade background to bleed off the screen edges while the RectTransform is width anchored.
/// </summary>
public class BackgroundFadeWidthScaler : MonoBehaviour {

    UnityEngine.UI.Image _image;

    void Awake() {
        _image = GetComponent<UnityEngine.UI.Image>();
    }

    void Update() {
        Rect canvasPixelRect = _image.canvas.pixelRect;

        // The width is 20% wider than the canvas in pixels, so a 1920 pixel canvas gives 2304 and
        // the fade runs past both edges.
        _image.rectTransform.sizeDelta = new Vector2(canvasPixelRect.width * 1.2f, _image.rectTransform.sizeDelta.y);
    }
}
