using UnityEngine;

/// <summary>
/// Keep a UI shadow object's size and transform in sync with its target.
/// </summary>
[RequireComponent(typeof(RectTransform))]
public class ShadowSizer : MonoBehaviour {

	[SerializeField] RectTransform _target;
	[SerializeField] float expandOffset;

	RectTransform _rectTransform;
	
	void Awake() {
		_rectTransform = GetComponent<RectTransform>();
	}

	void LateUpdate () {
		// Offsets, world position and rotation are copied every LateUpdate, so the shadow follows
		// the target after its own updates.
		_rectTransform.offsetMin = _target.offsetMin;
		_rectTransform.offsetMax = _target.offsetMax;
		transform.position = _target.position;
		transform.rotation = _target.rotation;

		// Expand the shadow rect by N pixels if needed
		if (expandOffset > 0f) {
			Vector2 vec = new Vector2(expandOffset, expandOffset);

			_rectTransform.offsetMin -= vec;
			_rectTransform.offsetMax += vec;
		}
	}
}
