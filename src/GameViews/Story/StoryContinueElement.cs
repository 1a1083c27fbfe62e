using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace GameViews.Story {
	/// <summary>
	/// The button at the end of a story section. It fades in after the last text, plus
	/// additionalDelay; clicking it (once) tells the contents the section was read.
	/// </summary>
	public class StoryContinueElement : StoryViewElement, IPointerClickHandler {
		public TMP_Text label;
		public Image background;
		public Color darkSkinBackgroundColor = new Color(0.15f, 0.15f, 0.15f, 1f);
		public Color lightSkinBackgroundColor = new Color(0.95f, 0.92f, 0.85f, 1f);

		[SerializeField]
		private float _additionalDelay = 0.5f;

		private bool _selected;

		public StoryViewContents storyViewContents { private get; set; }

		public Color color {
			set { label.color = value; }
		}

		public bool useDarkSkin {
			set { background.color = value ? darkSkinBackgroundColor : lightSkinBackgroundColor; }
		}

		public float simpleFadeDuration {
			get { return fadeDuration; }
			set { fadeDuration = value; }
		}

		public float additionalDelay {
			get { return _additionalDelay; }
			set { _additionalDelay = value; }
		}

		/// <summary>
		/// Ignored until the button has begun to fade in, and after the first click, so the
		/// section is completed only once.
		/// </summary>
		public void OnPointerClick(PointerEventData eventData) {
			if (_selected || alpha <= 0) {
				return;
			}
			_selected = true;
			storyViewContents.OnContinueSelected();
		}
	}
}
