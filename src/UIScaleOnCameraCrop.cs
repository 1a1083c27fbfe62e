/*
 * On every render, multiplies the reference resolution captured in Awake by screen height over the
 * canvas's pixel height. Because the base is always that captured value, the scaling does not
 * compound from frame to frame.
 */
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.UI;

[RequireComponent(typeof(Canvas))]
[RequireComponent(typeof(CanvasScaler))]
public class UIScaleOnCameraCrop : MonoBehaviour
{
	void Awake () {
		 _canvas = GetComponent<Canvas>();
		 _canvasScaler = GetComponent<CanvasScaler>();
		_referenceResolution = _canvasScaler.referenceResolution;
	}
	
	void OnRenderObject () {
		
		// A 1080-pixel screen with a 900-pixel canvas gives 1.2, turning a 1920x1080 base into
		// 2304x1296.
		var proposedScale = calculateScaleMultiplier * _referenceResolution;
		proposedScale.x = Mathf.Floor(proposedScale.x);
		proposedScale.y = Mathf.Floor(proposedScale.y);
		
		if (proposedScale != _canvasScaler.referenceResolution) {
			_canvasScaler.referenceResolution = calculateScaleMultiplier * _referenceResolution;
		}
	}

	private float calculateScaleMultiplier {
		get {
			float canvasPixelHeight = _canvas.pixelRect.height;
			return Screen.height / canvasPixelHeight;
		}
	}
	
	private Canvas _canvas;
	private CanvasScaler _canvasScaler;
	private Vector2 _referenceResolution;
}
