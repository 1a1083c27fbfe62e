/*
 * Base class for components whose RectTransform sizeDelta follows a size computed by a subclass,
 * plus padding. Start sets the size at once, while each Update steps toward the current target
 * instead.
 */
using UnityEngine;
using UnityEngine.UI;

using Utils;
using Time = UnityEngine.Time;

public abstract class ViewAutoResizerBase : MonoBehaviour {

	public float resizeSpeed = .25f;
	public Vector2 padding = Vector2.zero;

	protected RectTransform transform;

	protected virtual void Awake() {
		transform = GetComponent<RectTransform>();
	}

	protected virtual void Start() {
		SetDesiredSize();
	}

	protected virtual void Update() {
		var targetSize = CalculateDesiredSize() + padding;
		Debug.Log(targetSize);
		var lerpSize = GetLerpedTargetSize(targetSize);

		UpdateSizeTo(lerpSize);
	}

	public virtual void SetDesiredSize() {
		var targetSize = CalculateDesiredSize() + padding;

		UpdateSizeTo(targetSize);
	}

	protected abstract Vector2 CalculateDesiredSize();

	protected virtual void UpdateSizeTo(Vector2 newSizeDelta) {
		transform.sizeDelta = newSizeDelta;
	}

	protected virtual Vector2 GetLerpedTargetSize(Vector2 targetSize) {
		// For example, resizeSpeed 0.25 with a 0.02 s frame gives a step of 0.005 per axis; a
		// resizeSpeed of 0 or less snaps straight to the target. Unscaled time keeps resizing
		// going while timeScale is 0.
		if (resizeSpeed > 0) {
			// The step scales with Time.unscaledDeltaTime, the time since the last frame, so the
			// resize speed stays constant.
			return new Vector2(Maths.MoveTowards(transform.sizeDelta.x, targetSize.x, resizeSpeed * Time.unscaledDeltaTime), Maths.MoveTowards(transform.sizeDelta.y, targetSize.y, resizeSpeed * Time.unscaledDeltaTime));

		}
		return targetSize;
	}
}
