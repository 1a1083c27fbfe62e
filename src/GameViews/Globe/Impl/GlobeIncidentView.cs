/*
 * Shows one incident marker, with transport icon, day and text, at a point on the globe. It faces
 * the camera, is scaled by distance and fades according to visibility rules. Once the marker is
 * marked finished, it stops moving and fading but keeps facing the camera. isFinished latches true
 * when there is nothing to show or when every animator layer has finished. incident and
 * earthTransform must be set before Start.
 */
using GameData;
using GameData.Multiplayer;
using GameResources;
using GameResources.MapData;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace GameViews.Globe.Impl {
public class GlobeIncidentView : MonoBehaviour {
	private const float kFadeSpeed = 4.0f;

	public IIncident incident;
	public Transform earthTransform;

	private bool _isFinished;

	public ICity city => _city;

	public bool isFinished => _isFinished;

	[SerializeField] private Image _transportImage;
	[SerializeField] private TMP_Text _dayText;
	[SerializeField] private TMP_Text _incidentText;
	[SerializeField] private Animator _animator;
	[SerializeField] private CanvasGroup _canvasGroup;
	[SerializeField] private Canvas _canvas;

	/// <summary>
	/// Both limits are squared so they can be compared with the squared distance from camera to
	/// earth centre without a square root.
	/// </summary>
	private static readonly float kMinCameraDistForAmbientIncidentsSq =
		Utils.Maths.Square(1.1f);

	private static readonly float kMaxCameraDistForAmbientIncidentsSq =
		Utils.Maths.Square(50.0f);

	private Vector3 _incidentLocation;
	private ICity _city;
	private Camera _mainCamera;

	public float uiCanvasScale = 1.0f;

	void Start() {
		_mainCamera = Camera.main;
		var incidentCoords = incident.coordinates;
		// The location is stored in earth-local space and transformed every frame so the marker
		// follows the globe's rotation.
		_incidentLocation = GlobeMaths.CoordinatesToWorld(incidentCoords);
		// Alpha is set directly on the first frame, without a fade.
		UpdateIncidentScreenPosAndVisibility(blendAlpha: false);

		// This may be null when no city is at the incident; desiredAlpha allows for that.
		_city = globeView.cityManager.FindCityAtLocation(incidentCoords);

		if (incident.transportType != null) {
			_transportImage.sprite = assetData.IconForTransport(incident.transportType);
		}

		_dayText.text = "DAY " + incident.dayAdjustedForDateLine;
		_incidentText.text = incident.text;

		var noTransportIcon = _transportImage.sprite == null;
		// The incident is finished at once when there is no icon, no transport type or no text.
		_isFinished = noTransportIcon ||
		              incident.transportType == null ||
		              string.IsNullOrEmpty(_incidentText.text);

		UpdateCanvasTransform();
	}

	void Update() {
		// Once true, the flag stays true.
		_isFinished = _isFinished || _animator.AreAllAnimationsFinishedOnAllLayers();

		UpdateCanvasTransform();

		if (!_isFinished) {
			UpdateIncidentScreenPosAndVisibility();
		}
	}

	private void UpdateCanvasTransform() {

		var canvasTransform = _canvas.transform;
		var cameraTransform = _mainCamera.transform;

		canvasTransform.rotation = cameraTransform.rotation;

		// transform.position is the incident point set by UpdateIncidentScreenPosAndVisibility.
		float distToCamera = (transform.position - cameraTransform.position).magnitude;
		float canvasScale = uiCanvasScale * distToCamera;

		canvasTransform.localScale =
			new Vector3(canvasScale, canvasScale, canvasScale);
	}

	private void UpdateIncidentScreenPosAndVisibility(bool blendAlpha = true) {
		Vector3 incidentPos =
			earthTransform.TransformPoint(_incidentLocation);

		gameObject.transform.position = incidentPos;

		if (blendAlpha) {
			// Scaled Time.deltaTime is used here, so the fade stalls while the time scale is zero.
			_canvasGroup.alpha =
				Utils.Maths.MoveTowards(
				           _canvasGroup.alpha, desiredAlpha,
				           kFadeSpeed * Time.deltaTime);
		} else {
			_canvasGroup.alpha = desiredAlpha;
		}
	}

	private float desiredAlpha {
		get {
			Vector3 incidentPos =
				earthTransform.TransformPoint(_incidentLocation);

			Transform cameraTransform = _mainCamera.transform;
			Vector3 cameraPos = cameraTransform.position;
			Vector3 cameraLookDir = cameraTransform.forward;
			Vector3 earthCenter = earthTransform.position;
			// The normal runs outward from the earth's centre through the incident.
			Vector3 earthNormal = (incidentPos - earthCenter).normalized;

			float cameraDistFromEarthSq = (cameraPos - earthCenter).sqrMagnitude;

			bool shouldShowOverlayWithEarthNormal =
				globeView.ShouldShowOverlayWithEarthNormal(earthNormal);

			bool notTooCloseToCamera =
				cameraDistFromEarthSq > kMinCameraDistForAmbientIncidentsSq;

			bool notTooFarFromCamera =
				cameraDistFromEarthSq < kMaxCameraDistForAmbientIncidentsSq;

			bool facingCamera = Vector3.Dot(incidentPos - cameraPos, cameraLookDir) > 0.0f;

			// The marker is hidden while its city is selected or hovered.
			bool cityIsBeingInteractedWith = _city != null &&
			                                 (_city.isSelected || _city.isHovered);

			if (globeView.showMultiplayerLayer &&
			    shouldShowOverlayWithEarthNormal &&
			    notTooCloseToCamera &&
			    notTooFarFromCamera &&
			    facingCamera &&
			    !cityIsBeingInteractedWith) {
				return 1.0f;
			} else {
				return 0.0f;
			}
		}
	}

	private static IAssetData assetData => GameResources.Static.assetData;

	private static IGlobeView globeView => Static.globeView;
}
}
