/*
 * Draws one ghost group as a billboard icon above its point on the globe. Each frame it moves to
 * the group's current coordinates and turns its canvas to match the camera. The canvas is scaled
 * with distance, and the icon is pushed along the surface normal as it appears on screen, with a
 * stalk line back to the point. Opacity fades toward 1 or 0 based on visibility rules, and
 * clicking selects the group. ghostGroup and earthTransform must be set before Start runs.
 */
using System.Collections.Generic;
using Game;
using GameData.Multiplayer;
using GameResources;
using GameResources.MapData;
using Utils;
using Vector3 = UnityEngine.Vector3;
using Time = UnityEngine.Time;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace GameViews.Globe.Impl {
public class GhostView : MonoBehaviour {
	public Transform earthTransform;
	public IGhostGroup ghostGroup;

	public float maxGhostDrawDistance = 30.0f; // Max value for camera distance in Earth radi

	public float uiCanvasScale = 1.0f;
	public float iconOffsetMultiplier = 1.0f;

	public Color localNormalColor;
	public Color localSelectedColor;
	public Color savedNormalColor;
	public Color savedSelectedColor;
	public Color otherNormalColor;
	public Color otherSelectedColor;

	private const float kFadeSpeed = 4.0f; // per second

	private Color _normalColor;
	private Color _selectedColor;

	private static readonly int animatorHasMultiplePlayersNameHash =
		Animator.StringToHash("hasMultiplePlayers");

	[SerializeField] private LineRendererGL _stalkLine;
	[SerializeField] private Transform _mainIconTransform;
	[SerializeField] private Image _backgroundImage;
	[SerializeField] private Image _transportIconImage;
	[SerializeField] private TMP_Text _numPlayersText;
	[SerializeField] private Animator _iconAnimator;
	[SerializeField] private Button _button;
	[SerializeField] private CanvasGroup _canvasGroup;
	[SerializeField] private Canvas _canvas;

	private Camera _mainCamera;


	public void ShowImmediately() {
		// This jumps straight to the current target instead of fading from the 0 set in Awake.
		_canvasGroup.alpha = targetOpacity;
	}

	private void Awake() {
		// Views start invisible so they fade in unless ShowImmediately is called.
		_canvasGroup.alpha = 0.0f;
		_mainCamera = Camera.main;
	}

	private void Start() {
		CalculateColors();

		// The flag is set only once. Group membership does not change after construction, since
		// GhostGrouping builds a new group instead.
		_iconAnimator.SetBool(animatorHasMultiplePlayersNameHash, ghostGroup.numGhosts > 1);
		DoUpdate();
	}

	private void Update() {
		DoUpdate();
	}

	private void DoUpdate() {
		// Order matters: UpdateIconContents sets the sprite that shouldRender checks, so
		// UpdateOpacity must run after it.
		UpdatePositions();
		UpdateIconContents();
		UpdateOpacity();
	}


	private void UpdatePositions() {

		Vector3 ghostWorldPos = this.ghostWorldPos;
		transform.position = ghostWorldPos;

		var canvasTransform = _canvas.transform;
		var cameraTransform = _mainCamera.transform;
		var mainIconTransform = _mainIconTransform;

		// Update the orientation and size of the ghost UI element
		canvasTransform.rotation = cameraTransform.rotation;

		float distToCamera = (ghostWorldPos - cameraTransform.position).magnitude;
		// Scale grows with distance, which keeps the on-screen size constant; a ghost twice as far
		// away gets twice the scale.
		float canvasScale = uiCanvasScale * distToCamera;
		canvasTransform.localScale =
			new Vector3(canvasScale, canvasScale, canvasScale);

		// Update UI icon position

		Vector2 iconUIDir = (Vector2)iconUIDirection;
		Vector2 offset = iconOffsetMultiplier * iconUIDir;

		mainIconTransform.localPosition = offset;

		// Update the stalk
		var stalkLineTransform = _stalkLine.transform;

		// The stalk's ends are given in the stalk's own local space.
		_stalkLine.startPos = stalkLineTransform.InverseTransformPoint(ghostWorldPos);

		// The stalk ends 15 icon-local units back from the icon, along the same screen direction.
		Vector3 endPos = mainIconTransform.TransformPoint(-15.0f * iconUIDir);
		_stalkLine.endPos = stalkLineTransform.InverseTransformPoint(endPos);
	}

	private Vector3 iconUIDirection {
		get {
			Vector3 pos = ghostWorldPos;
			Vector3 normal = ghostWorldNormal;
			// The tip of the unit normal is projected into canvas space with Z dropped, which
			// gives the screen direction the normal points.
			Vector3 posNormalTipPosWorld = pos + normal;

			Vector3 direction = _canvas.transform.InverseTransformPoint(
			                           posNormalTipPosWorld).WithZ(0.0f);

			// When the normal points almost straight at the camera, the projection is near zero
			// and has no usable direction. The last direction is reused in that case.
			if (direction.sqrMagnitude < 0.001f &&
			    _prevIconUIDirection != Vector3.zero) {
				direction = _prevIconUIDirection;
			} else {
				direction.Normalize();
				_prevIconUIDirection = direction;
			}

			return direction;
		}
	}

	private Vector3 _prevIconUIDirection = Vector3.zero;

	private void UpdateIconContents() {
		_transportIconImage.sprite = ghostGroup.transportImageAtCurrentTime;
		if (_transportIconImage.sprite != null) {
			_transportIconImage.color = Color.white;
		} else {
			_transportIconImage.color = Color.clear;
		}

		int numGhosts = ghostGroup.numGhosts;
		// Multi-ghost groups show a count such as "x3"; a single ghost shows nothing.
		_numPlayersText.text = numGhosts > 1 ?
			"x" + numGhosts :
			"";

		_backgroundImage.color = isSelected ? _selectedColor : _normalColor;
	}

	private void UpdateOpacity() {
		// Unscaled time keeps the fade running while the time scale is zero. At 4 per second, a
		// full fade takes 0.25 s.
		_canvasGroup.alpha = Maths.MoveTowards(_canvasGroup.alpha, targetOpacity,
		                               kFadeSpeed * Time.unscaledDeltaTime);

		// The icon and the button are turned off only once alpha reaches exactly 0.
		bool shouldShowIcon = _canvasGroup.alpha > 0.0f;
		if (_transportIconImage.gameObject.activeSelf != shouldShowIcon) {
			_transportIconImage.gameObject.SetActive(shouldShowIcon);
		}

		_button.enabled = _canvasGroup.alpha > 0.0f;
	}

	private Vector3 ghostWorldPos {
		get {
			Vector3 ghostPos =
				GlobeMaths.CoordinatesToWorld(ghostGroup.coordinatesAtCurrentTime);
			return earthTransform.TransformPoint(ghostPos);
		}
	}


	private Vector3 ghostWorldNormal {
		get {
			Vector3 ghostPos =
				GlobeMaths.CoordinatesToWorld(ghostGroup.coordinatesAtCurrentTime);
			// The local position is treated as a direction from the globe's local origin, then
			// normalized after transform scaling.
			Vector3 worldNormal = earthTransform.TransformVector(ghostPos);
			return worldNormal.normalized;
		}
	}

	private Vector3 ghostUIPos => globeView.WorldPositionToUIPosition(ghostWorldPos);

	private float targetOpacity => shouldRender ? 1.0f : 0.0f;

	private bool shouldRender {
		get {

			bool weHaveAValidIcon = _transportIconImage.sprite != null;
			if (!weHaveAValidIcon) {
				return false;
			}

			if (!globeView.showMultiplayerGhosts) {
				return false;
			}

			Vector3 ghostPos =
				GlobeMaths.CoordinatesToWorld(ghostGroup.coordinatesAtCurrentTime);
			Vector3 earthNormal = earthTransform.TransformDirection(ghostPos);
			Vector3 globePointWorld = earthTransform.TransformPoint(ghostPos);
			Transform cameraTransform = _mainCamera.transform;
			Vector3 cameraPos = cameraTransform.position;
			Vector3 cameraLookDir = cameraTransform.forward;

			// This tests that the point lies in front of the camera plane.
			bool isFacingCamera =
				Vector3.Dot(globePointWorld - cameraPos, cameraLookDir) > 0.0f;
			bool isFacingViewer = globeView.ShouldShowOverlayWithEarthNormal(earthNormal);
			bool closeEnoughToCamera = 
				(cameraPos - globePointWorld).sqrMagnitude <= 
				Utils.Maths.Square(maxGhostDrawDistance);

			// Ghosts are hidden while the camera is in Zoomed mode.
			bool notZoomedInClose =
				Game.Static.globeCameraControls.mode !=
				GlobeCameraControls.Mode.Zoomed;

			return globeView.showMultiplayerLayer &&
				   isFacingCamera &&
				   isFacingViewer &&
				   closeEnoughToCamera &&
			       notZoomedInClose &&
			       !Game.Static.game.epilogueActive;
		}
	}

	private void CalculateColors() {
		// Precedence is local player first, then saved offline, then everyone else.
		if (ghostGroup.hasLocalPlayer) {
			_normalColor = localNormalColor;
			_selectedColor = localSelectedColor;
		} else if (ghostGroup.hasSavedOffline) {
			_normalColor = savedNormalColor;
			_selectedColor = savedSelectedColor;
		} else {
			_normalColor = otherNormalColor;
			_selectedColor = otherSelectedColor;
		}
	}

	/// <summary>
	/// This compares group objects, which relies on GhostGrouping reusing the same group while
	/// membership holds.
	/// </summary>
	public bool isSelected =>
		multiplayerManager.selectedGhostGroup == ghostGroup;

	public void OnClick() {
		// The event is raised before the selection changes; the click sound plays only when game
		// audio exists.
		DynamicEvent.Raise("GlobeMultiplayerPlayerClickedOnGhostView");

		multiplayerManager.selectedGhostGroup = ghostGroup;

		if (Game.Static.gameAudio != null) {
			Game.Static.gameAudio.sfxController.PlayUIClickSFX();
		}
	}

	private string ghostDebugInfoString {
		get {
			if (ghostGroup != null) {
				IList<string> idList = new List<string>();
				// Null entries are listed as "null" rather than skipped.
				foreach (var ghost in ghostGroup.ghosts) {
					if (ghost != null) {
						idList.Add(ghost.parsePlaythroughId);
					} else {
						idList.Add("null");
					}
				}
				return "Ghost group contains: " + string.Join(", ", idList.ToArray());

			} else {
				return "No group";
			}
		}
	}


	#region Injected Dependencies 

	private static IGlobeView globeView => Static.globeView;

	private static IMultiplayerManager multiplayerManager {
		get {
			// With no globe view this is null, and reading isSelected would then throw.
			if (globeView == null) {
				return null;
			} else {
				return globeView.multiplayerManager;
			}
		}
	}

	#endregion

}
}
