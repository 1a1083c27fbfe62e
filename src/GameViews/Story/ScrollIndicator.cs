using UnityEngine;
using UnityEngine.EventSystems;

namespace GameViews.Story {
	/// <summary>
	/// The "more below" marker of the story panel. Fades in while there is unread text below the
	/// visible part; clicking it scrolls the story to the bottom.
	/// </summary>
	public class ScrollIndicator : MonoBehaviour, IPointerClickHandler {
		public CanvasGroup canvasGroup;
		public float fadeDuration = 0.25f;

		private bool _visible;

		public bool visible {
			set { _visible = value; }
		}

		void Awake() {
			if (canvasGroup == null) {
				canvasGroup = GetComponent<CanvasGroup>();
			}
			canvasGroup.alpha = 0;
		}

		void Update() {
			canvasGroup.alpha = Mathf.MoveTowards(canvasGroup.alpha, _visible ? 1f : 0f, Time.unscaledDeltaTime / fadeDuration);
			// Hidden, it lets clicks through to the text beneath it.
			canvasGroup.blocksRaycasts = _visible;
		}

		public void OnPointerClick(PointerEventData eventData) {
			if (!_visible) {
				return;
			}
			var contents = GetComponentInParent<StoryViewContents>();
			if (contents != null) {
				contents.OnScrollIndicatorClicked();
			}
		}
	}
}
