/*
 * Draws a city's marker sprite, choosing its sprite and colour from the CityState that City pushes
 * in, and resizing it every frame by distance from the main camera. The colour's alpha is stored
 * as a base opacity and multiplied by drawOpacity, which City eases up and down, so state changes
 * and fades both end in the SpriteRenderer colour without overwriting each other.
 */
using UnityEngine;
using Utils;
using Vector3 = UnityEngine.Vector3;


namespace GameViews.Globe.Impl {
	public class CityDot : MonoBehaviour {
		// Public
		public Sprite dot_Normal;
		public Sprite dot_AvailableDestination;
		public Sprite dot_CurrentLocation;
		public Sprite dot_HasClue;

		public Color dot_normalColour;
		public Color dot_availableDestinationColour;
		public Color dot_currentLocationColour;
		public Color dot_hasClueColour;

		public float minCameraDistForScaling = 1.0f;
		public float maxCameraDistForScaling = 25.0f;
		public float minScaleFromCamera = 0.2f;
		// Private
		private float m_colourBaseOpacity = 1.0f;

		private CityState m_cityDotState = CityState.Normal;
		private bool m_isSelected = false;
		private bool m_isHovered = false;

		// References to objects in the scene to change state later on.
		private SpriteRenderer m_cityDotSpriteRenderer;

		/// <summary>
		/// Starts at 0, so a new dot is invisible until City fades it in.
		/// </summary>
		private float m_drawOpacity = 0f;

		/// <summary>
		/// Captured in Awake; each frame scales from this value, so scaling never compounds.
		/// </summary>
		public Vector3 originalLocalScale;

		public bool isSelected {
			get { return m_isSelected; }
			set {
				m_isSelected = value;
				UpdateDotAppearance();
			}
		}

		public bool isHovered {
			get { return m_isHovered; }
			set {
				m_isHovered = value;
				UpdateDotAppearance();
			}
		}

		public CityState cityDotState {
			get { return m_cityDotState; }
			set {
				// Unchanged values skip the refresh, so setting Normal on a fresh dot does nothing
				// and the prefab's own sprite and colour stay until selection, hover or another
				// state triggers one.
				if (value != m_cityDotState) {
					m_cityDotState = value;
					UpdateDotAppearance();
				}
			}
		}

		public float drawOpacity {
			get { return m_drawOpacity; }
			set {
				if(m_drawOpacity != value) {
					// Keeps the state colour and replaces only the alpha, using the stored base
					// opacity.
					Color newColour = m_cityDotSpriteRenderer.color.WithA(m_colourBaseOpacity * value);
					m_cityDotSpriteRenderer.color = newColour;
				}
				m_drawOpacity = value;
			}
		}

		private void UpdateDotAppearance() {
			switch (cityDotState) {
				case CityState.Normal:
					m_cityDotSpriteRenderer.sprite = dot_Normal;
					break;
				case CityState.AvailableDestination:
					m_cityDotSpriteRenderer.sprite = dot_AvailableDestination;
					break;
				case CityState.CurrentLocation:
					m_cityDotSpriteRenderer.sprite = dot_CurrentLocation;
					break;
				case CityState.HasClue:
					m_cityDotSpriteRenderer.sprite = dot_HasClue;
					break;
			}

			SetCityColour(GetCurrentColour());
		}

		private Color GetCurrentColour() {
			// Green remains only if the state matches no case.
			Color newColour = Color.green;
			switch (cityDotState) {
				case CityState.Normal:
					newColour = dot_normalColour;
					break;
				case CityState.AvailableDestination:
					newColour = dot_availableDestinationColour;
					break;
				case CityState.CurrentLocation:
					newColour = dot_currentLocationColour;
					break;
				case CityState.HasClue:
					newColour = dot_hasClueColour;
					break;
			}

			// Selected or hovered dots use a full base opacity, whatever the state colour's alpha.
			if (isSelected || isHovered) {
				newColour.a = 1.0f;
			}

			return newColour;
		}

		private void SetCityColour(Color colour) {
			// Stored so that later drawOpacity changes scale this colour's alpha instead of the
			// current rendered one.
			m_colourBaseOpacity = colour.a;
			m_cityDotSpriteRenderer.color = colour.WithA(m_colourBaseOpacity * drawOpacity);
		}

		private void Awake() {
			m_cityDotSpriteRenderer = GetComponent<SpriteRenderer>();
			originalLocalScale = transform.localScale;
		}

		private void Start() {
			UpdateDotSize();
		}

		private void Update() {
			UpdateDotSize();
		}

		private void UpdateDotSize() {
			Vector3 dirFromCam = transform.position - UnityEngine.Camera.main.transform.position;
			// Distance is clamped to 1..25 by default and mapped onto 0.2..1; e.g. a distance of
			// 13 gives a scale of 0.6, so nearer dots shrink.
			float scale = Maths.ConvertBetweenRanges(Mathf.Clamp(dirFromCam.magnitude, minCameraDistForScaling, maxCameraDistForScaling), minCameraDistForScaling, maxCameraDistForScaling, minScaleFromCamera, 1.0f);
			transform.localScale = Vector3.Scale(originalLocalScale, new Vector3(scale, scale, scale));
		}

	}
}
