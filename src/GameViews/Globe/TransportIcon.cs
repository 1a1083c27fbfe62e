/*
 * UI icon that follows a PlayerDot on screen and drives Animator bools "Show" and "Highlight".
 * PlayerDot sets show, highlight and transportName; each frame Update moves the icon to the dot's
 * screen position and shows it only when requested and when the dot is on the visible side of the
 * globe. The GameObject stays active while show is set or its CanvasGroup alpha is above zero. An
 * inactive object gets no Update, so only the setters can reactivate it.
 */
using UnityEngine;
using UnityEngine.UI;

namespace GameViews.Globe
{
	public class TransportIcon : MonoBehaviour {

		public PlayerDot playerDot;

		private bool _show;
		private bool _hightlight;
		private string _transportName;

		Image _transportIcon;
		Button _button;
		RectTransform _rectTransform;
		Animator _animator;
		CanvasGroup _canvasGroup;

		static readonly int animatorShowParamHash = Animator.StringToHash ("Show");
		static readonly int animatorHighlightParamHash = Animator.StringToHash ("Highlight");

		public bool show {
			get { return _show; }
			set {
				_show = value;
				UpdateIsActive ();
			}
		}

		public bool highlight {
			get { return _hightlight; }
			set {
				_hightlight = value;
				UpdateIsActive ();
			}
		}

		public string transportName {
			get { return _transportName; }
			set {
				if ( value != this._transportName ) {
					_transportName = value;

					if ( !string.IsNullOrEmpty ( transportName ) ) {
						// The sprite comes from asset data by transport name; a null or empty name
						// clears it.
						_transportIcon.sprite = assetData.IconForTransport ( transportName );
					}
					else {
						_transportIcon.sprite = null;
					}

					UpdateIsActive ();
				}
			}
		}

		public void OnClicked () {
			// The button receiving clicks is enabled only while internalIsShown is true.
			globeControls.FocusOnPlayer ();
		}

		private void UpdateIsActive () {
			var isActive = (show && _transportIcon != null) || _canvasGroup.alpha > 0.0f;
			gameObject.SetActive ( isActive );
		}

		// Unity Overrides

		private void Awake () {
			var transportImage = gameObject.FindChildWithName ( "TransportImage" );

			_transportIcon = transportImage.GetComponent<Image> ();
			_rectTransform = GetComponent<RectTransform> ();
			_button = GetComponent<Button> ();
			_animator = GetComponent<Animator> ();
			_canvasGroup = GetComponent<CanvasGroup> ();
		}

		private void Update () {
			// Keeps the icon drawn above its sibling UI elements.
			transform.SetAsLastSibling ();

			// Update our position onscreen.
			var playerWorldPos = playerDot.transform.position;
			// Converts the dot's world position to canvas space through the globe view.
			var playerUIPos = globeView.WorldPositionToUIPosition ( playerWorldPos );
			
			_rectTransform.position = playerUIPos;

			// Are we supposed to be shown at all?
			if ( show && _transportIcon != null && globeView.IsNormalOnThisSideOfWorld ( playerDot.transform.up ) ) {
				internalIsShown = true;
				internalIsHighlighted = highlight;
			}
			else {
				// Highlight is cleared together with show, so a hidden icon never stays
				// highlighted.
				internalIsHighlighted = false;
				internalIsShown = false;
			}

			UpdateIsActive ();
		}

		private bool internalIsShown {
			get { return _animator.GetBool ( animatorShowParamHash ); }
			set {
				_animator.SetBool ( animatorShowParamHash, value );
				// Disabling the button with the animation stops a hidden icon from taking clicks.
				_button.enabled = value;
			}
		}

		private bool internalIsHighlighted {
			get { return _animator.GetBool ( animatorHighlightParamHash ); }
			set { _animator.SetBool ( animatorHighlightParamHash, value ); }
		}

		// Private

		private static GameResources.IAssetData assetData { get { return GameResources.Static.assetData; } }

		private static Game.GlobeControls globeControls { get { return Game.Static.globeControls; } }

		private static IGlobeView globeView { get { return Static.globeView; } }
	}
}
