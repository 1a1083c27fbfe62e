/*
 * Plays a capture sound and fades a full-white overlay image along an animation curve.
 */
using UnityEngine;
using UnityEngine.UI;

public class ScreenshotCameraFlash : MonoBehaviour {

    public Image image;
    public AnimationCurve flashCurve;
    private FloatTween flashTween;
    public AudioClip cameraCaptureSFX;

	// Use this for initialization
	void Start () {
        flashTween = new FloatTween();
	}
	

    [ContextMenu("Flash")]
    public void Flash() {
        if(Game.Static.gameAudio != null) {
            Game.Static.gameAudio.sfxController.PlaySound(cameraCaptureSFX, false);
        }
        // The tween runs from 0 to 1 over the time of the curve's last key; Update then turns the
        // tween's value each frame, driven by unscaled time, into the image's alpha.
        flashTween.Tween(0, 1, flashCurve.keys.Last().time, flashCurve);
    }

    void Update() {
        image.color = ColorX.SetAlpha(Color.white, flashTween.Loop(Time.unscaledDeltaTime));
    }
}
