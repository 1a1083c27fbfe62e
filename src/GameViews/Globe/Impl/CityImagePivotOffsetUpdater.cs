/*
 * Keeps this object raised by half the scaled height of the sprite on its WithCustomOffset child,
 * recomputed every frame, and puts it back at the origin when there is no sprite.
 */
using UnityEngine;
using Utils;
using GameObject = UnityEngine.GameObject;
using Vector3 = UnityEngine.Vector3;

namespace GameViews.Globe.Impl {
	public class CityImagePivotOffsetUpdater : MonoBehaviour {

		GameObject _withCustomOffsetObj;
		SpriteRenderer _spriteRenderer;

		void Awake() {
			_withCustomOffsetObj = gameObject.FindChildWithName("WithCustomOffset");
			_spriteRenderer = _withCustomOffsetObj.GetComponent<SpriteRenderer>();
		}

		void Update() {
			if (_spriteRenderer.sprite != null) {
				float origSpriteHeight = _spriteRenderer.sprite.bounds.size.y;
				Vector3 transPos = transform.localPosition;
				// Example: sprite height 2 with child Y scale 0.5 gives a local Y of 0.5; X and Z
				// are kept.
				transPos.y = 0.5f * origSpriteHeight * _withCustomOffsetObj.transform.localScale.y;
				transform.localPosition = transPos;
			}
			else {
				transform.localPosition = Vector3.zero;
			}
		}
	}
}
