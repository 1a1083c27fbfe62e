/*
 * Scales and spaces a city's name and info labels by the label's distance from the main camera,
 * and switches font sizes when City asks for a large name or a small info line. The scaling only
 * runs while the text canvas is active, which City turns off once both labels have faded out.
 */
using TMPro;
using UnityEngine;
using Utils;
using Vector3 = UnityEngine.Vector3;

namespace GameViews.Globe.Impl {
	public class CityText : MonoBehaviour {
		//===================Public properties below=====================//
		public City city = null;
		public int fontSize = 16;
		public int largeNameFontSize = 32;
		public int smallInfoFontSize = 12;
		public float maxTextScaleDist = 1.0f;
		public float minTextScale = 1.0f;
		public float maxTextScale = 10.0f;
		public float minDistTextOffset = 30.0f;
		/// <summary>
		/// Offsets run opposite to scale: 30 at the near distance and 15 at the far one, so close
		/// labels sit further from the dot.
		/// </summary>
		public float maxDistTextOffset = 15.0f;
		/// <summary>
		/// With the defaults, distance is clamped to 0..1; e.g. 0.5 gives a scale of 5.5 and an
		/// offset of 22.5.
		/// </summary>
		public float minTextScaleDist = 0f;
		public float infoTextOffsetScaleMultiplier = 0.5f;

		public bool useLargeNameText {
			get { return _useLargeNameText; }
			set {
				// Font size is written only on change; the false default matches the base size set
				// in Awake.
				if(value != useLargeNameText) {
					_useLargeNameText = value;
					nameText.fontSize = value ? largeNameFontSize : fontSize;
				}
			}
		}
		public bool useSmallInfoText {
			get { return _useSmallInfoText; }
			set {
				if (value != useSmallInfoText) {
					_useSmallInfoText = value;
					infoText.fontSize = value ? smallInfoFontSize : fontSize;
				}
			}
		}

		//==================PRIVATE IMPLEMENTATIONS BELOW==================//
		private bool _useLargeNameText;
		private bool _useSmallInfoText;
		[SerializeField]
		private Canvas _textCanvas;
		[SerializeField]
		private TMP_Text _nameText;
		[SerializeField]
		private TMP_Text _infoText;

		public TMP_Text nameText {
			get { return _nameText; }
		}
		public TMP_Text infoText {
			get { return _infoText; }
		}
		public Canvas textCanvas {
			get { return _textCanvas; }
		}

		private float distanceFromCamera {
			get { return (transform.position - UnityEngine.Camera.main.transform.position).magnitude; }
		}

		private void Awake() {
			// Both labels start at the base size, matching the false flags for the large and small
			// variants.
			nameText.fontSize = fontSize;
			infoText.fontSize = fontSize;
		}

		// Use this for initialization
		void Start () {
			UpdateText();
		}
	
		// Update is called once per frame
		void Update() {
			UpdateText();
		}

		private void UpdateText() {
			if (textCanvas.gameObject.activeSelf) {
				float clampedDistance = Mathf.Clamp(distanceFromCamera, minTextScaleDist, maxTextScaleDist);

				float desiredScale = Maths.ConvertBetweenRanges(clampedDistance, minTextScaleDist, maxTextScaleDist, minTextScale, maxTextScale);
				transform.localScale = new Vector3(desiredScale, desiredScale, desiredScale);

				float desiredYOffset = Maths.ConvertBetweenRanges(clampedDistance, minTextScaleDist, maxTextScaleDist, minDistTextOffset, maxDistTextOffset);
				_nameText.transform.localPosition = _nameText.transform.localPosition.WithY(desiredYOffset);
				// The info label is moved the other way, below the anchor, by half the name offset
				// by default.
				_infoText.transform.localPosition = _infoText.transform.localPosition.WithY(-desiredYOffset * infoTextOffsetScaleMultiplier);
			}
		}
	}
}
