using UnityEngine;

namespace GameViews.Cloud
{
	/// <summary>
	/// The clouds behind the city and travel menus. Fades its canvas group in and out with the
	/// view and drifts the cloud images sideways, slowly while slowDrift is set (the game is
	/// paused).
	/// </summary>
	public class Clouds : ShowHideViewBase
	{
		public CanvasGroup canvasGroup;
		public float fadeDuration = 0.5f;

		public RectTransform[] cloudImages;
		public float driftSpeed = 12f;
		public float slowDriftMultiplier = 0.1f;
		/// <summary>
		/// A cloud that has drifted this far right of its start wraps back by twice the distance.
		/// </summary>
		public float driftRange = 200f;

		private float _alpha;
		private Vector2[] _startPositions;

		public bool slowDrift { get; set; }

		/// <summary>
		/// Moves in steps that land exactly on 0 and 1, as the base class needs.
		/// </summary>
		public override float GetShownAlpha()
		{
			return _alpha;
		}

		void Awake()
		{
			if (canvasGroup == null) {
				canvasGroup = GetComponent<CanvasGroup>();
			}

			if (cloudImages != null) {
				_startPositions = new Vector2[cloudImages.Length];
				for (int i = 0; i < cloudImages.Length; i++) {
					_startPositions[i] = cloudImages[i].anchoredPosition;
				}
			}
		}

		protected override void OnViewUpdate()
		{
			_alpha = Mathf.MoveTowards(_alpha, isShown ? 1f : 0f, Time.unscaledDeltaTime / fadeDuration);
			if (canvasGroup != null) {
				canvasGroup.alpha = _alpha;
			}

			Drift();
		}

		void Drift()
		{
			if (cloudImages == null) return;

			float step = driftSpeed * (slowDrift ? slowDriftMultiplier : 1f) * Time.unscaledDeltaTime;
			for (int i = 0; i < cloudImages.Length; i++) {
				Vector2 position = cloudImages[i].anchoredPosition;
				position.x += step;
				if (position.x > _startPositions[i].x + driftRange) {
					position.x -= 2f * driftRange;
				}
				cloudImages[i].anchoredPosition = position;
			}
		}
	}
}
