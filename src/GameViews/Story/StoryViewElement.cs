using UnityEngine;

namespace GameViews.Story {
	/// <summary>
	/// Base of the elements in the story view (sentences, headings, dividers, the continue
	/// button). Each fades itself in: its alpha rises from 0 to its full alpha between
	/// fadeStartTime and fadeCompleteTime, counted in seconds from when the element was made (or
	/// its fade restarted), so the contents can chain elements one after another. Setting alpha
	/// changes the full alpha, which greys out confirmed content.
	/// </summary>
	public class StoryViewElement : MonoBehaviour {
		public float fadeDuration = 0.5f;

		private CanvasGroup _canvasGroup;
		private float _fullAlpha = 1f;
		private float _timingStart;

		public float fadeStartTime { get; set; }

		public virtual float fadeCompleteTime {
			get { return fadeStartTime + fadeDuration; }
		}

		public float alpha {
			get { return _fullAlpha * fadeProgress; }
			set { _fullAlpha = value; }
		}

		protected float fullAlpha {
			get { return _fullAlpha; }
		}

		/// <summary>
		/// Seconds since the element was made or its fade restarted.
		/// </summary>
		protected float timeSinceTimingStart {
			get { return Time.time - _timingStart; }
		}

		protected float fadeProgress {
			get {
				float duration = fadeCompleteTime - fadeStartTime;
				float elapsed = timeSinceTimingStart - fadeStartTime;
				if (duration <= 0) {
					return elapsed >= 0 ? 1f : 0f;
				}
				return Mathf.Clamp01(elapsed / duration);
			}
		}

		/// <summary>
		/// Counts fadeStartTime from now, so the element fades in again.
		/// </summary>
		internal void RestartFade() {
			_timingStart = Time.time;
		}

		protected virtual void Awake() {
			_timingStart = Time.time;
			_canvasGroup = GetComponent<CanvasGroup>();
			if (_canvasGroup == null) {
				_canvasGroup = gameObject.AddComponent<CanvasGroup>();
			}
			ApplyAlpha();
		}

		protected virtual void Update() {
			ApplyAlpha();
		}

		protected virtual void ApplyAlpha() {
			_canvasGroup.alpha = alpha;
		}
	}
}
