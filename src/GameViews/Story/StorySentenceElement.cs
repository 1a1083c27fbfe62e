using System.Collections.Generic;
using TMPro;
using UnityEngine;

namespace GameViews.Story {
	/// <summary>
	/// A sentence of story text, made of one child object per word so that its
	/// SentenceLayoutController can flow the words into lines. The words fade in from left to
	/// right at fadeInHorizontalSpeed characters per second, starting at fadeStartTime. A pulsing
	/// sentence (a choice) throbs gently once it has faded in.
	/// </summary>
	public class StorySentenceElement : StoryViewElement {
		/// <summary>
		/// One word: a text on a RectTransform with an AnimatableRect, as the layout expects.
		/// </summary>
		public TMP_Text wordPrefab;

		public float fadeInHorizontalSpeed = 60f;
		public float wordFadeDuration = 0.3f;
		public float pulsePeriod = 2f;
		public float pulseDepth = 0.35f;

		[SerializeField]
		private Color _color = Color.black;
		[SerializeField]
		private int _fontSize = 24;

		private string _text = "";
		private bool _pulsing;

		private List<TMP_Text> _words = new List<TMP_Text>();
		private List<int> _wordCharacterOffsets = new List<int>();

		public string text {
			get { return _text; }
			set {
				_text = value != null ? value : "";
				RebuildWords();
			}
		}

		public Color color {
			set {
				_color = value;
				ApplyAlpha();
			}
		}

		public int fontSize {
			set {
				_fontSize = value;
				foreach (var word in _words) {
					word.fontSize = value;
				}
			}
		}

		public bool pulsing {
			set { _pulsing = value; }
		}

		/// <summary>
		/// The last word starts fading once the reveal has passed all the characters before it.
		/// </summary>
		public override float fadeCompleteTime {
			get { return fadeStartTime + _text.Length / fadeInHorizontalSpeed + wordFadeDuration; }
		}

		void RebuildWords() {
			foreach (var word in _words) {
				// Detached first, since Destroy only happens at the end of the frame.
				word.transform.SetParent(null);
				Destroy(word.gameObject);
			}
			_words.Clear();
			_wordCharacterOffsets.Clear();

			int offset = 0;
			foreach (var wordText in _text.Split(' ')) {
				if (wordText.Length > 0) {
					var word = Instantiate(wordPrefab);
					word.transform.SetParent(transform, false);
					word.text = wordText;
					word.fontSize = _fontSize;
					_words.Add(word);
					_wordCharacterOffsets.Add(offset);
				}
				offset += wordText.Length + 1;
			}

			ApplyAlpha();
		}

		protected override void ApplyAlpha() {
			float elapsed = timeSinceTimingStart - fadeStartTime;

			float pulse = 1f;
			if (_pulsing && fadeProgress >= 1f) {
				pulse = 1f - pulseDepth * 0.5f * (1f - Mathf.Cos(2f * Mathf.PI * elapsed / pulsePeriod));
			}

			for (int i = 0; i < _words.Count; i++) {
				float wordStart = _wordCharacterOffsets[i] / fadeInHorizontalSpeed;
				float wordAlpha = wordFadeDuration > 0 ? Mathf.Clamp01((elapsed - wordStart) / wordFadeDuration) : (elapsed >= wordStart ? 1f : 0f);

				var wordColor = _color;
				wordColor.a = _color.a * fullAlpha * wordAlpha * pulse;
				_words[i].color = wordColor;
			}
		}
	}
}
