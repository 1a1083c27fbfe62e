/*
 * Drives the globe camera from user input and from scripted camera modes, and writes targets,
 * drift speeds, tilt and roll onto the GlobeCamera component on the same object. Input arrives in
 * two ways. DynamicEvent listeners registered in Awake store mouse pan, scroll, drag-zoom and UI
 * zoom-button signals in fields. Update polls keyboard and gamepad input, then runs the zoom,
 * mode, rotation, tilt, elastic-tracking, prologue and auto-spin steps in a fixed order that uses
 * up those stored values. Public calls such as SetTargetObject, SetTargetJourney,
 * StartElasticTracking and StartPrologueSpin change the mode, and CancelAutomaticMovement drops
 * back to Mode.User. Zooming in on or out from an object, and losing travel tracking, are
 * announced to the rest of the game as named DynamicEvent raises.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Game;
using Game.Player;
using GameResources.MapData;
using GameViews;
using GameViews.Globe;
using GameViews.Story;

namespace Game {
/// <summary>
/// Needs a GlobeCamera on the same GameObject: Awake caches it and every update step writes to it.
/// </summary>
public class GlobeCameraControls : MonoBehaviour
{
  /// <summary>
  /// Selects which Update steps steer globeCamera. Only User applies the frame's combined vertical
  /// pan speed and the auto-spin drift, and CancelAutomaticMovement always resets to User.
  /// </summary>
  public enum Mode {
    User,
    Zoomed,
    TravelTrack,
    SelectJourney,
    ElasticTracking,
    PrologueSpin,
  }

  public Mode mode { get; private set; }
  public GameObject targetObject { get; private set; }
  /// <summary>
  /// Null when there is no target or the target has no IMutableCity component.
  /// </summary>
  public IMutableCity targetCity {
    get {
      return targetObject ? targetObject.GetComponentWhichImplements<IMutableCity> () : null;
    }
  }
  /// <summary>
  /// Resolves the player only through a PlayerDot component on the target object; any other target
  /// yields null.
  /// </summary>
  public IPlayer targetPlayer {
    get {
      if (targetObject != null) {
        PlayerDot dot = targetObject.GetComponentWhichImplements<PlayerDot> ();
        if (dot != null) {
          return dot.player;
        }
      }
      return null;
    }
  }
  public IJourneyInfo targetJourney { get; private set; }
  /// <summary>
  /// Unity's boolean test on targetObject is false for a destroyed object, so a destroyed target
  /// stops counting as zoomed even while mode is still Zoomed.
  /// </summary>
  public bool isZoomed { get { return targetObject && mode == Mode.Zoomed; } }
  public float decellerationMultiplier { get; set; }
  public Vector2 elasticTrackingPoint { get; set; }
  public float elasticTrackDistance { get; set; }
  public float elasticLerp { get; set; }
  /// <summary>
  /// ApplyDeltaZoom scales every UI and keyboard zoom step by this value; the two fields below
  /// bound how fast uiZoomOffsetSmoother turns that step into camera motion.
  /// </summary>
  public float uiButtonZoomDistanceMultiplier = 1f;
  public float maxUISmoothedZoomAcceleration = 1f;
  public float maxUISmoothedZoomSpeed = 1f;
  public bool autoSpin { get; set; }
  /// <summary>
  /// Gates dragging. OnMouseHeldDown_End sets it false on every release, and OnMouseHeldDown_Begin
  /// sets it true again only for presses in full screen or inside the 4-pixel desktop margin.
  /// </summary>
  public bool clickStartedOnScreen = true;
  /// <summary>
  /// Kept in step with OnApplicationFocus; presses and drags are ignored while it is false.
  /// </summary>
  public bool windowFocused = true;
  /// <summary>
  /// Starts at the invalid sentinels so that HandleMouseHeldEvent ignores drags until a non-UI
  /// press has recorded a real position and time.
  /// </summary>
  float _prevHeldTime = kInvalidPrevHeldTime;
  Vector2 _prevHeldPosition = kInvalidHeldPosition;
  float keyboardSpeedUpMultiplier = 2f;
  float keyboardSlowdownMultiplier = 0.5f;
  float keyboardMovementSpeed = 0.3f;
  float keyboardZoomSpeed = 3f;
  /// <summary>
  /// The delegates returned by AddListener are kept so that OnDestroy can remove the exact same
  /// instances.
  /// </summary>
  EventHandler<DynamicEvent.Args> _userHeldMouse_BeginHandler;
  EventHandler<DynamicEvent.Args> _userHeldMouseHandler;
  EventHandler<DynamicEvent.Args> _userHeldMouse_EndHandler;
  EventHandler<DynamicEvent.Args> _userScrolledMouseBeginHandler;
  EventHandler<DynamicEvent.Args> _userScrolledMouseHandler;
  EventHandler<DynamicEvent.Args> _userAltHeldMouseHandler;
  EventHandler<DynamicEvent.Args> _userAltHeldMouse_EndHandler;
  EventHandler<DynamicEvent.Args> _userScrollHeldMouseHandler;
  EventHandler<DynamicEvent.Args> _userScrollHeldMouse_End;
  EventHandler<DynamicEvent.Args> _uiZoomButton_ClickedHandler;
  /// <summary>
  /// Set by CancelMousePan; it blocks further drag deltas until the next press begins a new pan.
  /// </summary>
  bool _panHasBeenCancelled;
  /// <summary>
  /// Drag-zoom state in screen heights. The float.MaxValue defaults make _zoomYCurrPos -
  /// _zoomYPrevPos equal zero, so UpdateMouseZoom adds no drag zoom while no button is held.
  /// </summary>
  float _zoomYReference = kInvalidZoomYReference;
  float _zoomYPrevPos = float.MaxValue;
  float _zoomYCurrPos = float.MaxValue;
  /// <summary>
  /// Scroll amounts summed between frames; UpdateMouseZoom reads them once and then clears them.
  /// </summary>
  float _scrollZoomOffset;
  /// <summary>
  /// UI and keyboard zoom amounts summed between frames; like the scroll sum, UpdateMouseZoom
  /// drains it each frame into the smoother below.
  /// </summary>
  float _uiZoomOffset;

  #region Utils.Animation.SmoothFollowFloat Lazy Instantiation
  Utils.Animation.SmoothFollowFloat _uiZoomOffsetSmoother;

  /// <summary>
  /// Created on first use. On later reads the maximum speed and acceleration are copied again from
  /// the public fields, so values changed at run time take effect without rebuilding the smoother.
  /// </summary>
  Utils.Animation.SmoothFollowFloat uiZoomOffsetSmoother {
    get {
      if (_uiZoomOffsetSmoother == null) {
        _uiZoomOffsetSmoother = new Utils.Animation.SmoothFollowFloat(
          0.0f, maxUISmoothedZoomSpeed, maxUISmoothedZoomAcceleration, 0.0f);
      } else if (_uiZoomOffsetSmoother.maxSpeed != maxUISmoothedZoomSpeed ||
                 _uiZoomOffsetSmoother.maxAcceleration != maxUISmoothedZoomAcceleration) {
        _uiZoomOffsetSmoother.maxSpeed = maxUISmoothedZoomSpeed;
        _uiZoomOffsetSmoother.maxAcceleration = maxUISmoothedZoomAcceleration;
      }
      return _uiZoomOffsetSmoother;
    }
  }
  #endregion
  /// <summary>
  /// Remembers whether last frame had any zoom input, so that automatic movement is cancelled only
  /// on the frame a zoom starts, not on every frame it continues.
  /// </summary>
  bool _hasOngoingZoom = false;
  Vector2 _mouseScreenPos;
  /// <summary>
  /// Vector2.zero means not yet set; UpdateMouseZoom then takes the raw coordinates under the
  /// cursor instead of blending.
  /// </summary>
  Vector2 _currentZoomCoordinates;
  bool _userInteractionEnabled = true;
  /// <summary>
  /// Smoothed drag velocity in screen sizes per second. When the button is released it is applied
  /// once more, so the globe keeps drifting as a fling.
  /// </summary>
  Vector2 mouseUpPanSpeed = Vector2.zero;
  /// <summary>
  /// Keyboard and gamepad pan input ramped toward the raw stick value; _prevGlobeMoveInput keeps
  /// last frame's value so that one final pan call can zero the drift.
  /// </summary>
  Vector2 _dampedGlobeMoveInput = Vector2.zero;
  Vector2 _prevGlobeMoveInput = Vector2.zero;
  bool isMiddleMouseDown = false;
  bool isRightMouseDown = false;
  float _pinchEffectivenessScalar = 1f;         // effectiveness of pinch gesture.

  public Vector2 lookAtCoordinates { get { return globeCamera.lookAtCoordinates; } }
  public float distanceFromSurface { get { return globeCamera.distanceFromSurface; } }
  public float userCameraFloor { get { return GlobeCamera.kUserCameraFloor; } }

  public Vector3 LookAtPointForCoords(Vector2[] coordinates)
  {
    return _globeCamera.LookAtPointForCoords (coordinates);
  }

  /// <summary>
  /// Turning interaction off also cancels any zoom in progress and any pan drag, so a held button
  /// cannot keep moving the camera after control is taken away.
  /// </summary>
  public bool userInteractionEnabled {
    get { return _userInteractionEnabled; }
    set {
      _userInteractionEnabled = value;
      if (!_userInteractionEnabled) {
        CancelUserControls ();
      }
    }
  }

  /// <summary>
  /// Only scroll-wheel zoom is inverted; drag zoom, UI buttons and keyboard zoom ignore this flag.
  /// </summary>
  public bool invertCameraZoom { get; set; }

  /// <summary>
  /// Returns the camera to free user mode with all sliders, zoom flags and prologue state cleared.
  /// It calls globeCamera, so _globeCamera must already be cached.
  /// </summary>
  public void Reset()
  {
    globeCamera.Reset ();

    globeCamera.distanceBasedMaximumTilt = kOrdinaryMaximumTilt;

    _physicallyZoomed = false;
    targetObject = null;
    didZoomObject = null;
    mode = Mode.User;
    _zoomModeSlider = 0f;
    _travelModeSlider = 0f;
    _combinedPanZoomSpeedY = kDidNotPanOrZoom;
    _pinchEffectivenessScalar = 1;

    _prologueDescentActive = false;
    _prologueDuration = 0;
    _prologueTimeElapsed = 0.0f;
  }

  /// <summary>
  /// GetComponent must run before Reset, because Reset writes to globeCamera.
  /// </summary>
  void Awake()
  {
    _globeCamera = GetComponent<GlobeCamera> ();

    elasticLerp = kDefaultElasticLerp;
    Reset ();

    _userHeldMouse_BeginHandler = DynamicEvent.AddListener (
      global::Game.UserInput.Constants.kEvent_UserHeldMouse_Begin,
      (source, args) => {
        HandleMouseHeldBeginEvent (args.data);
      });
    _userHeldMouseHandler = DynamicEvent.AddListener (
      global::Game.UserInput.Constants.kEvent_UserHeldMouse,
      (source, args) => {
        HandleMouseHeldEvent (args.data);
      });
    _userHeldMouse_EndHandler = DynamicEvent.AddListener (
      global::Game.UserInput.Constants.kEvent_UserHeldMouse_End,
      (source, args) => {
        HandleMouseHeldEndEvent (args.data);
      });

    _userScrolledMouseBeginHandler = DynamicEvent.AddListener (
      global::Game.UserInput.Constants.kEvent_UserScrolledMouse_Begin,
      (source, args) => {
        HandleMouseZoomBeginEvent (args.data);
      });
    _userScrolledMouseHandler = DynamicEvent.AddListener (
      global::Game.UserInput.Constants.kEvent_UserScrolledMouse,
      (source, args) => {
        HandleMouseZoomEvent (args.data);
      });

    // Right-drag and the middle-drag listener below both feed OnRightMouseZoom. Each end event
    // finishes the zoom only when the other button is no longer held, so releasing one button
    // while the other is down keeps the zoom going.
    _userAltHeldMouseHandler = DynamicEvent.AddListener (
      global::Game.UserInput.Constants.kEvent_UserAltHeldMouse,
      (source, args) => {
        isRightMouseDown = true;
        var screenPos = (Vector2) args.data["screenPos"];
        OnRightMouseZoom (screenPos.y);
      });
    _userAltHeldMouse_EndHandler = DynamicEvent.AddListener (
      global::Game.UserInput.Constants.kEvent_UserAltHeldMouse_End,
      (source, args) => {
        isRightMouseDown = false;
        if (!isMiddleMouseDown) {
          OnRightMouseZoomEnded ();
        }
      });

    _userScrollHeldMouseHandler = DynamicEvent.AddListener (
      global::Game.UserInput.Constants.kEvent_UserScrollHeldMouse,
      (source, args) => {
        isMiddleMouseDown = true;
        var screenPos = (Vector2)args.data["screenPos"];
        OnRightMouseZoom (screenPos.y);
      });
    _userScrollHeldMouse_End = DynamicEvent.AddListener (
      global::Game.UserInput.Constants.kEvent_UserScrollHeldMouse_End,
      (source, args) => {
        isMiddleMouseDown = false;
        if (!isRightMouseDown) {
          OnRightMouseZoomEnded ();
        }
      });

    // UI zoom buttons raise "Zoom" with a float under "zoom"; the value is only stored by
    // ApplyDeltaZoom and turned into motion in the next UpdateMouseZoom.
    _uiZoomButton_ClickedHandler = DynamicEvent.AddListener (
      "Zoom",
      (source, args) => {
        ApplyDeltaZoom ((float)args.data["zoom"]);
      });
  }

  void OnDestroy()
  {
    DynamicEvent.RemoveListener (global::Game.UserInput.Constants.kEvent_UserHeldMouse_Begin, _userHeldMouse_BeginHandler);
    DynamicEvent.RemoveListener (global::Game.UserInput.Constants.kEvent_UserHeldMouse, _userHeldMouseHandler);
    DynamicEvent.RemoveListener (global::Game.UserInput.Constants.kEvent_UserHeldMouse_End, _userHeldMouse_EndHandler);
    DynamicEvent.RemoveListener (global::Game.UserInput.Constants.kEvent_UserScrolledMouse_Begin, _userScrolledMouseBeginHandler);
    DynamicEvent.RemoveListener (global::Game.UserInput.Constants.kEvent_UserScrolledMouse, _userScrolledMouseHandler);
    DynamicEvent.RemoveListener (global::Game.UserInput.Constants.kEvent_UserAltHeldMouse, _userAltHeldMouseHandler);
    DynamicEvent.RemoveListener (global::Game.UserInput.Constants.kEvent_UserAltHeldMouse_End, _userAltHeldMouse_EndHandler);
    DynamicEvent.RemoveListener (global::Game.UserInput.Constants.kEvent_UserScrollHeldMouse, _userScrollHeldMouseHandler);
    DynamicEvent.RemoveListener (global::Game.UserInput.Constants.kEvent_UserScrollHeldMouse_End, _userScrollHeldMouse_End);
    DynamicEvent.RemoveListener ("Zoom", _uiZoomButton_ClickedHandler);
  }

  void OnApplicationFocus(bool state)
  {
    windowFocused = state;
  }

  /// <summary>
  /// The order matters. Keyboard pans add to _combinedPanZoomSpeedY before UpdateModeBasedRotations
  /// reads it, and the travel and zoom sliders are updated before the rotation and tilt steps that
  /// read them.
  /// </summary>
  void Update()
  {
    float deltaTime = Time.deltaTime;

    UpdateKeyboardInput ();

    UpdateMouseZoom ();
    UpdateZoomedMode (deltaTime);
    UpdateTravelMode (deltaTime);
    UpdateModeBasedRotations ();
    UpdateTilt (deltaTime);
    UpdateElasticTracking (deltaTime);

    UpdatePrologueSpinWithTime (deltaTime);
    UpdateAutoSpinWithTime (deltaTime);

    // Puts the per-frame pan sum back to its sentinel, so next frame's vertical drift is only
    // overridden if a pan actually happens then.
    _combinedPanZoomSpeedY = kDidNotPanOrZoom;
  }

#region Camera Mode Handling
  const float kFastRollHeadingAcceleration = 0.02f;
  const float kFastHeadingSettleSpeed = 0.1f;
  const float kMaxPinchToZoomSpeed = 4.0f;
  const float kMinimumVicinityNearnessThreshold = 0.15f;
  const float kMaximumVicinityNearnessThreshold = 0.4f;
  const float kMaximumVicnityDistanceThreshold = 0.5f;

  const float kAnimMaxTravelDistanceForDuration = 1f;
  const float kAnimMinDuration = 0.9f;
  const float kAnimMaxDuration = 2f;
  const float kOrdinaryMaximumTilt = 0.8f;

  const float kZoomedCameraHeight = 0.04f;
  const float kZoomedModeTiltOffset = 0.25f;
  const float kZoomedModeTiltBeginDistance = 0.3f;
  const float kZoomedModeMoveToTiltSpeed = 0.03f;

  const float kTravelModeHeight = 0.3f;
  const float kTravelModeMaxBaseTilt = 0.6f;
  const float kTravelModeMinTiltOffset = 0f;
  const float kTravelModeMaxTiltOffset = -0.05f;

  const float kMinTravelModeTurnMultiplier = 0.4f;
  const float kMaxTravelModeTurns = 0.1f;
  const float kMaxTravelModeLocalRoll = 0.2f;

  /// <summary>
  /// Besides its role in journey framing, this 0.01 value also serves as a step size, dead zone and
  /// smoothing base in the tilt, roll, keyboard and zoom code.
  /// </summary>
  const float kMinCameraDistanceToTargetJourney = 0.055f;
  const float kMinJourneyLengthForCameraTargetting = 0.01f;
  const float kJourneyLengthToCameraDistanceRatio = 0.9f;

  const float kDefaultElasticLerp = 0.2f;

  const float kPrologueLookAtY = 0.4f;
  const float kPrologueStartDistance = 2.0f;
  const float kPrologueFinalDistance = 0.25f;

  const float kDidNotPanOrZoom = float.MaxValue;

  /// <summary>
  /// Sets roll heading, roll responsiveness, turn and local roll on globeCamera from the current
  /// mode and the travel sliders.
  /// </summary>
  void UpdateModeBasedRotations()
  {
    float rollSpeedMultiplier = 0.1f;
    float rollAcceleration = kFastRollHeadingAcceleration;

    float targetRollHeading = 0.0f;

    if (mode == Mode.User) {
      // A pan this frame replaces only the vertical drift; ApplyPanInDirection has already written
      // the horizontal drift directly.
      if (_combinedPanZoomSpeedY != kDidNotPanOrZoom) {
        globeCamera.driftSpeed = new Vector2 (globeCamera.driftSpeed.x, _combinedPanZoomSpeedY);
      }

      // Latitude is wrapped into -0.5..0.5 and its distance from 0 is normalised over 0..0.2. Near
      // latitude 0 the roll correction is therefore almost off, and from 0.2 outward it uses the
      // full 0.1 multiplier and 0.02 acceleration.
      float normLookAtPoint = Utils.Maths.NormClamp (
        Mathf.Abs (Utils.Maths.Wrap (globeCamera.lookAtCoordinates.y, -0.5f, 0.5f)), 0.0f, 0.2f);
      rollSpeedMultiplier = normLookAtPoint * 0.1f;
      rollAcceleration = normLookAtPoint * kFastRollHeadingAcceleration;
    } else if (mode == Mode.SelectJourney) {
      // Turns the camera so that the selected journey's direction lies across the screen rather
      // than along its vertical axis.
      targetRollHeading = _targetJourneyHeading - Mathf.PI * 0.5f;
    }

    globeCamera.targetRollHeading = targetRollHeading;
    globeCamera.rollAcceleration = rollAcceleration;
    globeCamera.rollSpeedMultiplier = rollSpeedMultiplier;

    float easedTravelModeSlider = Utils.Maths.Ease (_travelModeSlider);
    // 0.1 × π × 0.5 ≈ 0.157 rad. Without travel tracking both sliders rest at 0, so the turn ends
    // at 0. While travelling, the turn starts at up to 40% of this value and reaches the full
    // value as _travelZoomSlider rises.
    const float maxTurn = kMaxTravelModeTurns * Mathf.PI * 0.5f;
    float startTurn = easedTravelModeSlider *
      kMinTravelModeTurnMultiplier *
      maxTurn;
    globeCamera.turn = Mathf.Lerp (startTurn, maxTurn, _travelZoomSlider);

    const float maxLocalRoll = -Mathf.PI * 0.5f;
    float targetLocalRoll = easedTravelModeSlider *
      kMaxTravelModeLocalRoll *
      maxLocalRoll;
    // The local roll target goes down to 0.2 × −π/2 ≈ −0.314 rad in travel mode. It moves by a
    // fixed 0.01 rad per Update call, with no deltaTime scaling.
    globeCamera.localRoll = Utils.Maths.MoveTowards (
        globeCamera.localRoll, targetLocalRoll, kMinJourneyLengthForCameraTargetting);
  }

  /// <summary>
  /// Moves the maximum tilt and tilt offset toward per-mode targets. In travel mode they go from
  /// 0.8 to 0.6 and from 0 to −0.05 as the travel zoom rises; elastic tracking uses 0.5 and 0.1.
  /// </summary>
  void UpdateTilt(float deltaTime)
  {
    float maxBaseCameraTilt = kOrdinaryMaximumTilt;
    float tiltOffset = 0.0f;
    if (mode == Mode.TravelTrack) {
      maxBaseCameraTilt = Mathf.Lerp (kOrdinaryMaximumTilt,
                                      kTravelModeMaxBaseTilt, _travelZoomSlider);
      tiltOffset = Mathf.Lerp (kTravelModeMinTiltOffset,
                               kTravelModeMaxTiltOffset, _travelZoomSlider);
    } else if (mode == Mode.ElasticTracking) {
      maxBaseCameraTilt = 0.5f;
      tiltOffset = 0.1f;
    }
    float tiltSpeed = GlobeCamera.kDeltaTimeToOrigTimeStepMultiplier * deltaTime;
    globeCamera.distanceBasedMaximumTilt = Utils.Maths.MoveTowards (
      globeCamera.distanceBasedMaximumTilt, maxBaseCameraTilt, tiltSpeed * kFastRollHeadingAcceleration);

    // Zooming in on an object overrides the mode's offset: the eased zoom slider blends it toward
    // 0.25 whatever the mode.
    tiltOffset = Mathf.Lerp (tiltOffset, kZoomedModeTiltOffset, Utils.Maths.Ease (_zoomModeSlider));
    globeCamera.tiltOffset = Utils.Maths.MoveTowards (
      globeCamera.tiltOffset, tiltOffset, tiltSpeed * kMinJourneyLengthForCameraTargetting);
  }

  /// <summary>
  /// Shapes how high the camera rides over a journey. The value climbs over the first quarter of
  /// progress, holds in the middle half and falls over the last quarter. With progress 0.125 the
  /// input to Ease is 0.5. With no player or active journey it is 0, which gives the zoomed height.
  /// </summary>
  static float globeCameraTravelTrackDistanceScalar {
    get {
      IActiveJourney activeJourney = player != null ? player.activeJourney : null;
      float progress = activeJourney != null ? (float)activeJourney.overallProgress : 0f;
      float scalar = 0f;
      if (progress < 0.5f) {
        scalar = Utils.Maths.NormClamp (progress, 0f, 0.25f);
      } else {
        scalar = 1f - Utils.Maths.NormClamp (progress, 0.75f, 1f);
      }
      return Utils.Maths.Ease (scalar);
    }
  }

  /// <summary>
  /// Ramps _travelModeSlider toward 1 in TravelTrack and toward 0 otherwise. It also derives
  /// _travelZoomSlider, which the rotation and tilt steps read later in the same frame.
  /// </summary>
  void UpdateTravelMode(float deltaTime)
  {
    float travelModeModifyStep = GlobeCamera.kDeltaTimeToOrigTimeStepMultiplier * deltaTime;
    float targetTravelModeSlider = (mode == Mode.TravelTrack) ? 1 : 0;
    _travelModeSlider = Utils.Maths.MoveTowards (_travelModeSlider, targetTravelModeSlider,
                                         travelModeModifyStep);

    float travelTrackScalar = globeCameraTravelTrackDistanceScalar;
    // Lerps from 0.04 to 0.3; a scalar of 0.5 gives 0.04 + 0.5 × 0.26 = 0.17.
    float targetDistance = Mathf.Lerp (kZoomedCameraHeight, kTravelModeHeight, travelTrackScalar);

    if (mode == Mode.TravelTrack) {
      // Reads targetObject's position every frame, so the camera target follows the moving object;
      // TravelTrack therefore needs a live target object.
      globeCamera.target = GlobeMaths.WorldToCoordinates (targetObject.transform.position);
      globeCamera.targetDistance = targetDistance;
    }

    _travelZoomSlider = Utils.Maths.Ease (_travelModeSlider * travelTrackScalar);
  }

  /// <summary>
  /// Advances the zoomed tilt slider and detects the moment the camera physically reaches or leaves
  /// a zoomed object. Each crossing raises its event once, because _physicallyZoomed records which
  /// side the camera is on.
  /// </summary>
  void UpdateZoomedMode(float deltaTime)
  {
    float zoomModeModifyStep = GlobeCamera.kDeltaTimeToOrigTimeStepMultiplier * deltaTime;
    if (isZoomed) {
      // While zoomed but still higher than 0.3, the slider holds its value instead of rising.
      if (globeCamera.distanceFromSurface < kZoomedModeTiltBeginDistance) {
        _zoomModeSlider = Utils.Maths.MoveTowards (_zoomModeSlider, 1, zoomModeModifyStep * kZoomedModeMoveToTiltSpeed);
      }
    } else {
      _zoomModeSlider = Utils.Maths.MoveTowards (_zoomModeSlider, 0, zoomModeModifyStep * kZoomedModeMoveToTiltSpeed);
    }

    const float kZoomMidwayPointThreshold = 0.5f;
    const float kFastZoomPhysicalDistMod = kFastRollHeadingAcceleration;

    bool didZoom = false;
    // The height above the zoomed resting height of 0.04. The camera counts as arrived when this
    // is under 0.02, the slider is past 0.5, and didZoomObject still resolves.
    float cameraPhysicalDistance = globeCamera.distanceFromSurface - kZoomedCameraHeight;
    if (_zoomModeSlider > kZoomMidwayPointThreshold &&
        cameraPhysicalDistance < kFastZoomPhysicalDistMod &&
        didZoomObject) {
      didZoom = true;
    }

    if (didZoom && !_physicallyZoomed) {
      _physicallyZoomed = true;
      OnDidZoomObject (didZoomObject, true);
      DynamicEvent.Raise ("CameraDidZoomInOnObject", new Dictionary<string, object> {
          { "object", didZoomObject },
        });
    } else if (!didZoom && _physicallyZoomed) {
      // If the object has vanished by the time the camera leaves, the flag is still cleared but no
      // zoom-out event is raised.
      _physicallyZoomed = false;
      if (didZoomObject != null) {
        OnDidZoomObject (didZoomObject, false);
        DynamicEvent.Raise ("CameraDidZoomOutFromObject", new Dictionary<string, object> {
            { "object", didZoomObject },
          });
      }
      didZoomObject = null;
    }
  }

  /// <summary>
  /// Shows the city image on arrival and hides it on departure; targets without IMutableCity are
  /// left alone.
  /// </summary>
  void OnDidZoomObject(GameObject didZoomObject, bool didZoom)
  {
    if (didZoomObject != null) {
      var city = didZoomObject.GetComponentWhichImplements<IMutableCity>();
      if (city != null) {
        city.showCityImage = didZoom;
      }
    }
  }

  /// <summary>
  /// Each frame, pulls the camera target toward elasticTrackingPoint by a deltaTime-scaled fraction
  /// elasticLerp. A larger elasticLerp makes the camera follow more tightly; LerpCoordinatesOnGlobe
  /// takes the short way across the 0/1 longitude seam.
  /// </summary>
  void UpdateElasticTracking(float deltaTime)
  {
    if (mode == Mode.ElasticTracking) {
      float step = GlobeCamera.kDeltaTimeToOrigTimeStepMultiplier * deltaTime;
      Vector2 normalizedTarget = globeCamera.target;
      globeCamera.target = LerpCoordinatesOnGlobe(normalizedTarget, elasticTrackingPoint, step * elasticLerp);
      globeCamera.targetDistance = Mathf.Lerp (globeCamera.targetDistance, elasticTrackDistance, step * elasticLerp);
    }
  }

  /// <summary>
  /// Setting userInteractionEnabled to false also cancels any pan or zoom in progress. The camera
  /// starts 2.0 above the surface at latitude 0.4, and spins until a descent is started.
  /// </summary>
  public void StartPrologueSpin()
  {
    mode = Mode.PrologueSpin;
    userInteractionEnabled = false;
    globeCamera.lookAtCoordinates = new Vector2 (0.5f, kPrologueLookAtY);
    globeCamera.distanceFromSurface = kPrologueStartDistance;

    _prologueDescentActive = false;
  }

  /// <summary>
  /// Only records the start and end points and the timing; UpdatePrologueSpinWithTime performs the
  /// descent while the mode stays PrologueSpin. targetObject must not be null.
  /// </summary>
  public void StartPrologueDescentWithDurationTargetObject(float duration,
                                                           GameObject targetObject)
  {
    _prologueDescentActive = true;
    _prologueDuration = duration;
    _prologueTimeElapsed = 0f;

    _prologueDescentStartLookAt = globeCamera.lookAtCoordinates;
    _prologueDescentTargetLookAt = GlobeMaths.WorldToCoordinates(targetObject.transform.position);
  }

  /// <summary>
  /// Without a descent, it spins the globe at a fixed latitude. With a descent, it eases both
  /// height (2.0 down to 0.25) and look-at over _prologueDuration seconds.
  /// </summary>
  void UpdatePrologueSpinWithTime(float t)
  {
    const float kPrologueSpinSpeedDuration = 12f;

    if (mode == Mode.PrologueSpin) {
      if (_prologueDescentActive) {
        _prologueTimeElapsed += t;
        float normTime = Utils.Maths.NormClamp (
          _prologueTimeElapsed, 0, _prologueDuration);
        float easedNormTime = Utils.Maths.EaseOut (normTime);

        float distanceFromSurface = Mathf.Lerp (
          kPrologueStartDistance, kPrologueFinalDistance, easedNormTime);
        globeCamera.distanceFromSurface = distanceFromSurface;

        // Wrap the longitude delta so the descent always makes one extra
        // spin before arriving at the target.
        float deltaLookAtX = _prologueDescentTargetLookAt.x -
          _prologueDescentStartLookAt.x;
        float kFullLongitude = 1.0f;
        // Example: start longitude 0.3 and target 0.1 give a delta of −0.2, which is wrapped into
        // 1..2 as 1.8. The camera therefore travels almost two turns eastward instead of 0.2
        // westward.
        deltaLookAtX = Utils.Maths.Wrap (
          deltaLookAtX, kFullLongitude, 1.0f + kFullLongitude);
        Vector2 overshotTarget = new Vector2 (
          _prologueDescentStartLookAt.x + deltaLookAtX,
          _prologueDescentTargetLookAt.y);
        Vector2 lookAtCoordinates = Vector2.Lerp (
          _prologueDescentStartLookAt, overshotTarget, easedNormTime);
        globeCamera.lookAtCoordinates = lookAtCoordinates;

        // CancelAutomaticMovement switches the mode to User, which ends the prologue. Control is
        // given back to the user only once the descent has finished.
        if (normTime >= 1.0f) {
          CancelAutomaticMovement ();
          userInteractionEnabled = true;
        }
      } else {
        // Longitude spans 0..1, so t/12 gives one full revolution every 12 seconds.
        float newLongitude = t / kPrologueSpinSpeedDuration;
        Vector2 lookAtCoordinates = new Vector2 (Utils.Maths.Wrap (globeCamera.lookAtCoordinates.x + newLongitude, 0f, 1f), kPrologueLookAtY);
        globeCamera.lookAtCoordinates = lookAtCoordinates;
      }
    }
  }

  /// <summary>
  /// Once a pan has set the override countdown, auto-spin pauses for 2 seconds. While the countdown
  /// runs, the method returns before anything else, whether autoSpin is on or not.
  /// </summary>
  void UpdateAutoSpinWithTime(float t)
  {
    if (_autoSpinUserOverrideCountdown > 0) {
      _autoSpinUserOverrideCountdown -= t;
      return;
    }

    if (autoSpin && mode == Mode.User) {
      float rightDriftSpeed = 0.003f;
      float normDistanceFromSurface = kMinimumVicinityNearnessThreshold;
      float latitudeSpeed = 0.05f;
      float maxVicinityDistance = 2.0f;
      float targetLatitude = 0.4f;

      Vector2 oldDriftSpeed = globeCamera.driftSpeed;
      // Vertical drift is proportional to the distance from latitude 0.4, so the view settles
      // there. At latitude 0.2 the target drift is 0.05 × 0.2 = 0.01.
      float dLookAtY = latitudeSpeed * (targetLatitude - globeCamera.lookAtCoordinates.y);
      Vector2 noLongitudeDriftSpeed = new Vector2 (rightDriftSpeed, dLookAtY);
      // Lerping by deltaTime moves the drift a frame-rate-scaled fraction toward its target
      // instead of jumping to it.
      globeCamera.driftSpeed = Vector2.Lerp (oldDriftSpeed, noLongitudeDriftSpeed, t);

      // Height drift is 0.15 × (2 − distance): 0.15 at distance 1.0 and zero at 2.0, so the camera
      // eases out toward a height of 2.
      float normVicinityDistance = normDistanceFromSurface *
        (maxVicinityDistance - globeCamera.distanceFromSurface);
      globeCamera.distanceDriftSpeed = Mathf.Lerp (
        globeCamera.distanceDriftSpeed, normVicinityDistance, t);
    }
  }
#endregion

#region Occasional Zoom-based Rotation
  /// <summary>
  /// Using the current height as the multiplier makes pans and zoom steps smaller near the surface
  /// and larger far away.
  /// </summary>
  float panZoomSpeedMultiplier { get { return globeCamera.distanceFromSurface; } }
#endregion

#region Panning
  /// <summary>
  /// Clearing the stored position first means a press that starts over UI leaves it invalid, so
  /// HandleMouseHeldEvent skips the whole drag.
  /// </summary>
  void HandleMouseHeldBeginEvent(IDictionary<string, object> userData)
  {
    _prevHeldPosition = kInvalidHeldPosition;
    _prevHeldTime = kInvalidPrevHeldTime;
    if ((bool)userData["isUI"] == false) {
      var screenPos = (Vector2)userData["screenPos"];
      OnMouseHeldDown_Begin (screenPos);
      UpdatePrevHeldPosition (screenPos);
    }
  }

  void HandleMouseHeldEvent(IDictionary<string, object> userData)
  {
    if (_prevHeldPosition != kInvalidHeldPosition) {
      OnMouseHeldDown ((Vector2)userData["screenPos"]);
    }
  }

  void HandleMouseHeldEndEvent(IDictionary<string, object> userData)
  {
    if ((bool)userData["isUI"] == false) {
      var screenPos = (Vector2)userData["screenPos"];
      OnMouseHeldDown_End (screenPos);
      UpdatePrevHeldPosition (screenPos);
    }
  }

  /// <summary>
  /// For a scroll over UI, marks the gesture as non-zooming when the element under the pointer, or
  /// any of its parents, is a StoryView, a SettingsView, or an IgnoreGlobeZoomControls with its
  /// flag set.
  /// </summary>
  void HandleMouseZoomBeginEvent(IDictionary<string, object> userData)
  {
    _zoomStartedOverNoZoomElement = false;
    if ((bool)userData["isUI"]) {
      // Some of the story views with backing panels can't intercept pinch events,
      // so we need to check here.

      var target = Utils.UI.GetTargetObjectForScreenPos ((Vector2)userData["screenPos"]);
      if (target != null) {
        if (target.GetComponentWhichImplementsRecursiveParents<StoryView> ()) {
          _zoomStartedOverNoZoomElement = true;
        }
        var zoomScroll = target.GetComponentWhichImplementsRecursiveParents<IgnoreGlobeZoomControls> ();
        if (zoomScroll != null && zoomScroll.ignoreGlobeZoomControls) {
          _zoomStartedOverNoZoomElement = true;
        }
        if (target.GetComponentWhichImplementsRecursiveParents<GameViews.Settings.SettingsView> ()) {
          _zoomStartedOverNoZoomElement = true;
        }
      }
    }

    // When zooming with an input device, we want the _previousZoomOffset to start at 0,
    // or else if a scroll event continues to be triggered rapidly, we might
    // interpret continued scroll events as new zoom events.
    _previousZoomOffset = 0;
  }

  /// <summary>
  /// Treats a scroll as a new gesture when its size jumps by more than 0.025 over the previous
  /// event. For example, going from 0.01 to 0.05 exceeds 0.035, so the begin checks run again for
  /// the new position.
  /// </summary>
  void HandleMouseZoomEvent(IDictionary<string, object> userData)
  {
    const float kAutoResetScrollingMultiplier = 2.5f;

    float zoomChange = (float)userData["offset"];
    // Allow a more significant scroll event to reset the scrolling.
    if (Mathf.Abs (zoomChange) > Mathf.Abs (_previousZoomOffset) + kAutoResetScrollingMultiplier * kMinJourneyLengthForCameraTargetting) {
      HandleMouseZoomBeginEvent (userData);
    }

    // A gesture that started over a blocking element stays blocked for its whole length, even when
    // the pointer moves off that element.
    bool shouldZoom = !_zoomStartedOverNoZoomElement;
    if (shouldZoom && (bool)userData["isUI"]) {
      var target = Utils.UI.GetTargetObjectForScreenPos ((Vector2)userData["screenPos"]);
      if (target.GetComponentWhichImplementsRecursiveParents<StoryView>() != null) {
        // Scrolling over story views does not zoom the globe.
        shouldZoom = false;
      }
    }
    if (shouldZoom) {
      var screenPos = (Vector2)userData["screenPos"];
      OnMouseScrollZoomed (zoomChange, screenPos);
    }

    _previousZoomOffset = zoomChange;
  }

  void UpdatePrevHeldPosition(Vector2 heldScreenPosition)
  {
    _prevHeldPosition = heldScreenPosition;
    _prevHeldTime = Time.unscaledTime;
  }

  /// <summary>
  /// A press cancels any automatic camera movement and clears the journey selection. It also clears
  /// the previous cancel flag and the fling speed, so each drag starts from rest.
  /// </summary>
  void OnMouseHeldDown_Begin(Vector2 heldScreenPosition)
  {
    if (userInteractionEnabled && windowFocused && ScreenPositionOnScreen (heldScreenPosition)) {
      const int kDesktopScreenMargin = 4;
      // In windowed mode, presses within 4 pixels of the screen edge do not re-enable
      // clickStartedOnScreen, so they cannot start a drag.
      bool clickHitTouchscreen = UnityEngine.Screen.fullScreen ||
        new Rect (kDesktopScreenMargin, kDesktopScreenMargin,
                 UnityEngine.Screen.width - 2 * kDesktopScreenMargin,
                 UnityEngine.Screen.height - 2 * kDesktopScreenMargin).Contains(heldScreenPosition);

      if (clickHitTouchscreen) {
        clickStartedOnScreen = true;
      }
      CancelAutomaticMovementDueToUserInput ();
      _panHasBeenCancelled = false;
      mouseUpPanSpeed = Vector2.zero;
    }
  }

  void OnMouseHeldDown(Vector2 heldScreenPosition)
  {
    if (userInteractionEnabled && windowFocused &&
        ScreenPositionOnScreen(heldScreenPosition) && clickStartedOnScreen) {
      // Decays the fling speed toward zero each event, so holding still before release leaves
      // little or no fling.
      mouseUpPanSpeed = Vector2.Lerp (mouseUpPanSpeed, Vector2.zero, Time.deltaTime * 12f);

      // Two events with the same unscaled time are skipped, which also avoids dividing by zero.
      float deltaTime = Time.unscaledTime - _prevHeldTime;
      if (deltaTime > 0 && !_panHasBeenCancelled) {
        // The delta is converted to screen sizes per second. For example, 96 px on a 1920-px-wide
        // view over 0.05 s gives 0.05 / 0.05 = 1.0 screen widths per second.
        Vector2 deltaPan = Vector2.Scale (heldScreenPosition - _prevHeldPosition,
                                          new Vector2 (1.0f / Camera.main.pixelWidth, 1.0f / Camera.main.pixelHeight)) / deltaTime;
        mouseUpPanSpeed = Vector2.Lerp (mouseUpPanSpeed, deltaPan, Time.deltaTime * 12f);
        ApplyPanInDirection (deltaPan);
        UpdatePrevHeldPosition (heldScreenPosition);
      }
    }
  }

  /// <summary>
  /// Applies the smoothed fling speed once on release. Clearing the flag afterward makes the next
  /// drag depend on a fresh press.
  /// </summary>
  void OnMouseHeldDown_End(Vector2 heldScreenPosition)
  {
    if (userInteractionEnabled && windowFocused &&
        ScreenPositionOnScreen(heldScreenPosition) && clickStartedOnScreen) {
      ApplyPanInDirection (mouseUpPanSpeed);
    }
    clickStartedOnScreen = false;
  }

  bool ScreenPositionOnScreen(Vector2 screenPosition)
  {
    Rect screenRect = new Rect (0, 0, UnityEngine.Screen.width, UnityEngine.Screen.height);
    return screenRect.Contains (screenPosition);
  }

  /// <summary>
  /// Turns a screen-space velocity into globe drift. It is rotated by −rollHeading so that dragging
  /// follows the screen even when the camera is rolled.
  /// </summary>
  void ApplyPanInDirection(Vector2 deltaPan)
  {
    Vector3 rotatedDeltaPan = Quaternion.AngleAxis (
      Mathf.Rad2Deg * -globeCamera.rollHeading, Vector3.forward) * deltaPan;

    float horizontalSpeedMultiplier = kFastRollHeadingAcceleration;

    Vector2 driftSpeed = globeCamera.driftSpeed;
    // Horizontal drift is written directly, so the last call in a frame wins. With a delta x of
    // 1.0 at height 0.5, drift.x becomes −0.02 × 1.0 × 0.5 = −0.01.
    driftSpeed.x = -horizontalSpeedMultiplier * rotatedDeltaPan.x * panZoomSpeedMultiplier;
    globeCamera.driftSpeed = driftSpeed;

    // Vertical amounts are added up over the frame instead, starting from 0 the first time, and
    // UpdateModeBasedRotations applies the total.
    if (_combinedPanZoomSpeedY == kDidNotPanOrZoom) {
      _combinedPanZoomSpeedY = 0;
    }
    _combinedPanZoomSpeedY += horizontalSpeedMultiplier * rotatedDeltaPan.y * panZoomSpeedMultiplier;

    if (autoSpin) {
      _autoSpinUserOverrideCountdown = kAutoSpinUserOverrideCountdownLength;
    }

    UserInteractedWithGlobeCamera ();
  }

  /// <summary>
  /// The drag itself keeps going; only further deltas and the fling are suppressed until the next
  /// press.
  /// </summary>
  void CancelMousePan()
  {
    _panHasBeenCancelled = true;
    mouseUpPanSpeed = Vector2.zero;
  }
#endregion

#region Zooming
  /// <summary>
  /// Polls keyboard or gamepad input. Pan and the Return shortcut are skipped while a blocking view
  /// is shown, but zoom input is still handled.
  /// </summary>
  void UpdateKeyboardInput()
  {
    GameViews.IGameViews gameViews = GameViews.Static.gameViews;
    if (userInteractionEnabled) {
      IGameInput gameInput = GameInput.instance;

      bool isAnyViewWhichWouldBlockGlobeRacingInputActive = gameViews.settingsView.isShown ||
          gameViews.converseView.isShown || gameViews.marketAndLuggageView.isShown ||
          gameViews.cloudView.isShown || gameViews.storyView.isShown;
      if (!isAnyViewWhichWouldBlockGlobeRacingInputActive) {
        Vector2 globeMove = gameInput.globeMove;
        // A squared magnitude below 0.01 means a stick deflection under 0.1, which is treated as
        // no input.
        if (globeMove.sqrMagnitude < kMinJourneyLengthForCameraTargetting) {
          globeMove = Vector2.zero;
        }
        const float kKeyboardOrientationAccelerationMultiplier = 3f;
        float deltaTime = Time.unscaledDeltaTime * kKeyboardOrientationAccelerationMultiplier;
        _dampedGlobeMoveInput = Utils.Maths.MoveTowards (_dampedGlobeMoveInput, globeMove, deltaTime);
        bool wasMovingLastFrame = (_prevGlobeMoveInput != Vector2.zero);
        _prevGlobeMoveInput = _dampedGlobeMoveInput;
        // When the input has just dropped to zero, this still makes one final call with a zero
        // delta. That call writes zero horizontal drift and zero vertical pan speed, so the globe
        // does not keep drifting.
        if (_dampedGlobeMoveInput.magnitude > 0 || wasMovingLastFrame) {
          // Diagonal input can reach a length of about 1.41; normalising caps it so that diagonal
          // moves are not faster.
          if (_dampedGlobeMoveInput.magnitude > 1.0f) {
            _dampedGlobeMoveInput = _dampedGlobeMoveInput.normalized;
          }
          Vector2 hPanDelta = _dampedGlobeMoveInput * -keyboardMovementSpeed;
          // Shift doubles the pan delta and Ctrl halves it; Shift wins when both are held.
          if (Input.GetKey (KeyCode.RightShift) || Input.GetKey (KeyCode.LeftShift)) {
            hPanDelta *= keyboardSpeedUpMultiplier;
          } else if (Input.GetKey (KeyCode.RightControl) || Input.GetKey (KeyCode.LeftControl)) {
            hPanDelta *= keyboardSlowdownMultiplier;
          }
          ApplyPanInDirection (hPanDelta);
        }

        if (Input.GetKeyDown (KeyCode.Return) || Input.GetKeyDown (KeyCode.KeypadEnter)) {
          Static.game.globeControls.FocusOnPlayer();
        }
      }

      float verticalInput = gameInput.globeZoom;
      if(Mathf.Abs(verticalInput) < kMinJourneyLengthForCameraTargetting) {
          verticalInput = 0;
      }
      const float kVerticalOrientationAccelerationMultiplier = 10f;
      float verticalDelta = Time.unscaledDeltaTime * kVerticalOrientationAccelerationMultiplier;
      // Zoom input ramps at 10 units per second of unscaled time, compared with 3 for pan, so zoom
      // responds faster.
      _dampedGlobeZoomInput = Utils.Maths.MoveTowards (_dampedGlobeZoomInput, verticalInput, verticalDelta);

      if (_dampedGlobeZoomInput != 0) {
        float vPanDelta = _dampedGlobeZoomInput * keyboardZoomSpeed * Time.deltaTime;
        if (targetObject != null) {
          // With a target set, only non-positive steps pass, which in UpdateMouseZoom move the
          // camera away from the surface.
          vPanDelta = Mathf.Min (vPanDelta, 0);
        }
        ApplyDeltaZoom (vPanDelta);
      }
    }
  }

  /// <summary>
  /// Converts the pointer height to a fraction of the screen. The first event sets the reference
  /// and the previous position to the same value, so the first frame adds no zoom.
  /// </summary>
  void OnRightMouseZoom(float zoomYPos)
  {
    float normalizedZoomYPos = zoomYPos / Camera.main.pixelHeight;
    if (_zoomYReference == kInvalidZoomYReference) {
      _zoomYReference = normalizedZoomYPos;
      _zoomYPrevPos = normalizedZoomYPos;
    }
    _zoomYCurrPos = normalizedZoomYPos;
    UserInteractedWithGlobeCamera ();
  }

  /// <summary>
  /// Restores the MaxValue sentinels so that the drag-zoom difference is zero again.
  /// </summary>
  void OnRightMouseZoomEnded()
  {
    _zoomYReference = kInvalidZoomYReference;
    _zoomYPrevPos = float.MaxValue;
    _zoomYCurrPos = float.MaxValue;
  }

  /// <summary>
  /// Positive offsets, after optional inversion, move the camera away from the surface. With a
  /// target set, negative offsets are discarded, so scrolling can only zoom out until the target is
  /// released.
  /// </summary>
  void OnMouseScrollZoomed(float zoomOffset, Vector2 screenPos)
  {
    if (userInteractionEnabled && Utils.Input.IsScreenPosOnScreen (screenPos)) {
      zoomOffset = invertCameraZoom ? -zoomOffset : zoomOffset;
      if (targetObject != null) {
        zoomOffset = Mathf.Max (zoomOffset, 0);
      }
      if (zoomOffset != 0) {
        _scrollZoomOffset += zoomOffset;
        _mouseScreenPos = screenPos;
        UserInteractedWithGlobeCamera ();
      }
    }
  }

  void CancelMouseZoom()
  {
    _hasOngoingZoom = false;
  }

  /// <summary>
  /// Combines the three zoom sources into one height change per frame. During scroll zoom it also
  /// moves the look-at toward the point under the cursor.
  /// </summary>
  void UpdateMouseZoom()
  {
    float scrollZoomOffset = -(_scrollZoomOffset);
    _scrollZoomOffset = 0;

    const float kMousePanningZoomMultiplier = 50;
    // Dragging up by 0.02 of the screen height gives 50 × 0.02 = 1.0, which after the multiplier
    // of 3 reaches 3 and lowers the camera.
    float holdingZoomOffset = kMousePanningZoomMultiplier * (_zoomYCurrPos - _zoomYPrevPos);
    _zoomYPrevPos = _zoomYCurrPos;

    float uiZoomOffset = _uiZoomOffset;
    _uiZoomOffset = 0;
    // Adds this frame's UI zoom to the smoother's target and uses only the change in its value, so
    // one button press is spread over several frames.
    float oldUiZoomOffsetSmootherValue = uiZoomOffsetSmoother.value;
    uiZoomOffsetSmoother.target += uiZoomOffset;
    uiZoomOffsetSmoother.Update (Time.deltaTime);
    uiZoomOffset = uiZoomOffsetSmoother.value - oldUiZoomOffsetSmootherValue;

    // Clamp the signals to a maximum so that we do not experience a
    // violent zoom in/out.

    float totalZoom = uiZoomOffset + scrollZoomOffset + holdingZoomOffset;
    bool previouslyHadOngoingZoom = _hasOngoingZoom;
    // Any non-zero value counts as an ongoing zoom; the cancel runs only on the change from no
    // zoom to zoom.
    _hasOngoingZoom = (totalZoom != 0);
    if (!previouslyHadOngoingZoom && _hasOngoingZoom) {
      // User has (re)started their zoom operation, cancel any other action they
      // might be doing/have planned with the camera.
      CancelAutomaticMovementDueToUserInput ();
    }

    float zoomMultiplier = 3f;
    float fastZoomOffset = totalZoom * zoomMultiplier;
    fastZoomOffset = Mathf.Clamp (fastZoomOffset,
                                  -kMaxPinchToZoomSpeed, kMaxPinchToZoomSpeed);

    // Negative input makes moveSpeed positive, so the camera rises. With the clamp at ±4, a frame
    // moves at most 0.05 × 4 = 0.2 times the current height (before the pinch scalar).
    float moveSpeed =
      kTravelModeMaxTiltOffset * fastZoomOffset *
      panZoomSpeedMultiplier * _pinchEffectivenessScalar;
    globeCamera.distanceFromSurface += moveSpeed;

    Vector3 worldPos = ScreenPosToWorld (_mouseScreenPos);
    Vector2 zoomInLookAtCoordinates;
    // A zero result from ScreenPosToWorld means the ray missed the globe, so the current look-at
    // is used instead.
    if (worldPos == Vector3.zero) {
      zoomInLookAtCoordinates = globeCamera.lookAtCoordinates;
    } else {
      // Determine center of world target position, and set lookAt to that
      zoomInLookAtCoordinates = GlobeMaths.WorldToCoordinates (worldPos);
    }

    // The blend keeps 0.01^deltaTime of the old point. At 60 fps this is about 0.926, so the zoom
    // anchor glides toward the cursor over many frames instead of snapping.
    if (_currentZoomCoordinates != Vector2.zero) {
      // We buffer the previous zoom in coordinates so that we balance out
      // the zooming and ensure that the globe looks like a globe, instead of
      // looking like it's winding rather strangely towards a particular point.
      _currentZoomCoordinates = Vector2.Lerp (
        zoomInLookAtCoordinates, _currentZoomCoordinates,
        Mathf.Pow (kMinJourneyLengthForCameraTargetting, Time.deltaTime));
    } else {
      _currentZoomCoordinates = zoomInLookAtCoordinates;
    }

    // moveSpeed has already been applied, so nextDistanceFromSurface is the height before this
    // frame. A step from 1.0 to 0.9 gives a ratio of 0.9, and the look-at moves toward the zoom
    // anchor in proportion.
    if (scrollZoomOffset != 0 && globeCamera.distanceFromSurface >= GlobeCamera.floor) {
      Vector2 originalLookAt = globeCamera.lookAtCoordinates;
      float originalDistanceFromSurface = globeCamera.distanceFromSurface;
      float nextDistanceFromSurface = originalDistanceFromSurface - moveSpeed;
      globeCamera.lookAtCoordinates = GlobeMaths.LerpCoordinates(
          _currentZoomCoordinates, originalLookAt,
          Mathf.Max(0.0f,
          originalDistanceFromSurface / nextDistanceFromSurface));
    }
  }

  /// <summary>
  /// Only stores the step; the camera moves when the next UpdateMouseZoom feeds it through the
  /// smoother.
  /// </summary>
  void ApplyDeltaZoom(float zoomY)
  {
    _uiZoomOffset += uiButtonZoomDistanceMultiplier * zoomY;
    UserInteractedWithGlobeCamera ();
  }

  /// <summary>
  /// Uses any collider hit by the main camera's ray. Vector3.zero stands for no hit.
  /// </summary>
  Vector3 ScreenPosToWorld(Vector2 screenPos)
  {
    var ray = Camera.main.ScreenPointToRay(screenPos);
    RaycastHit hit;
    if (Physics.Raycast(ray, out hit)) {
      return ray.origin + ray.direction * hit.distance;
    } else {
      return Vector3.zero;
    }
  }
#endregion

#region Setting Up Target
  void CancelUserControls()
  {
    CancelMouseZoom ();
    CancelMousePan ();
  }

  /// <summary>
  /// LookAtPointForCoords returns a point whose x and y are used as the look-at and whose z is used
  /// as the height; the implicit Vector2 conversion drops z.
  /// </summary>
  public void FrameCoordinatesInArray(IList<Vector2> coordArray, bool animated = true)
  {
    Vector3 eye = globeCamera.LookAtPointForCoords (coordArray.ToArray());
    SetLookAtCoordinates (eye, eye.z, animated);
  }

  /// <summary>
  /// Does nothing if the target is unchanged. Otherwise it first cancels the current movement,
  /// which raises the zoom-out or lost-tracking event for the old target, and only then stores the
  /// new target and mode.
  /// </summary>
  public void SetTargetObject(GameObject newTargetObj, Mode mode)
  {
    if (targetObject != newTargetObj) {
      CancelAutomaticMovement ();
      targetObject = newTargetObj;
      this.mode = mode;

      // Hides the city image of a previously zoomed object right away, before UpdateZoomedMode
      // notices the change.
      if (didZoomObject != null && didZoomObject != targetObject) {
        OnDidZoomObject (didZoomObject, false);
      }

      bool isZoomed = (mode == Mode.Zoomed);
      bool isTravelTrack = (mode == Mode.TravelTrack);

      if (targetObject != null) {
        if (isZoomed) {
          DynamicEvent.Raise ("CameraWillZoomInOnObject", new Dictionary<string, object> {
              { "object", targetObject },
            });
          didZoomObject = targetObject;
          // If the camera is still physically zoomed from an earlier target, the new object's
          // image is shown immediately, because the physical state does not change and no arrival
          // edge will be raised.
          if (_physicallyZoomed) {
            OnDidZoomObject (didZoomObject, true);
          }
          globeCamera.targetDistance = kZoomedCameraHeight;
        } else if (isTravelTrack) {
          DynamicEvent.Raise ("CameraWillTravelTrackObject", new Dictionary<string, object> {
              { "object", targetObject },
            });
        }
      }

      // Get distance from surface and target destination

      float distFromSurface = isZoomed ? kZoomedCameraHeight : kTravelModeHeight;
      // Set up the global camera animation, animate duration based on distance
      if (newTargetObj != null) {
        // Zoomed targets use a height of 0.04 and all other modes use 0.3. A null target changes
        // the mode without starting any animation.
        SetUpAnimationTo (GlobeMaths.WorldToCoordinates (newTargetObj.transform.position), distFromSurface);
      }
    }
  }

  /// <summary>
  /// Always cancels the current target and mode first. When not animated, the camera jumps
  /// immediately and any user pan or zoom in progress is left as it is.
  /// </summary>
  public void SetLookAtCoordinates(Vector2 lookAtCoordinates, float distFromSurface, bool animated)
  {
    CancelAutomaticMovement();
    if (animated) {
      SetUpAnimationTo(lookAtCoordinates, distFromSurface);
    } else {
      globeCamera.lookAtCoordinates = lookAtCoordinates;
      globeCamera.distanceFromSurface = distFromSurface;
    }
  }
#endregion

#region Mode-based Camera Movement
  /// <summary>
  /// Frames the whole journey around its midpoint, rolls the view along its heading, and enters
  /// SelectJourney.
  /// </summary>
  public void SetTargetJourney(IJourneyInfo journey)
  {
    targetJourney = journey;

    // Adjust the camera to focus on the journey.
    Vector2 start = journey.startCity.location;
    Vector2 end = journey.destinationCity.location;
    _targetJourneyHeading = AngleFromHorizontalOnGlobe (start, end);

    // The height grows with the journey length. A surface distance of 0.11 gives (0.11 − 0.01) ×
    // 0.9 + 0.055 = 0.145, and very short journeys get about 0.046.
    float dist = (GlobeMaths.SurfaceDistanceBetweenCoordinates (start, end) -
                  kMinJourneyLengthForCameraTargetting) *
      kJourneyLengthToCameraDistanceRatio + kMinCameraDistanceToTargetJourney;

    Vector2 desiredLookAt = LerpCoordinatesOnGlobe (start, end, 0.5f);
    SetLookAtCoordinates (desiredLookAt, dist, animated: true);

    // The mode is set after SetLookAtCoordinates because that call resets the mode to User.
    mode = Mode.SelectJourney;
  }

  public bool isElasticTracking { get { return mode == Mode.ElasticTracking; } }

  /// <summary>
  /// Seeds the tracking point and distance with the current view so that the camera does not jump
  /// before the first UpdateElasticTracking call; the 0.1 s targeting makes the switch almost
  /// immediate.
  /// </summary>
  public void StartElasticTracking()
  {
    CancelAutomaticMovement ();
    mode = Mode.ElasticTracking;
    globeCamera.StartTargettingWithAnimationDuration(0.1f);
    elasticTrackingPoint = globeCamera.lookAtCoordinates;
    elasticTrackDistance = globeCamera.distanceFromSurface;
  }

  public void StopElasticTracking()
  {
    if (mode == Mode.ElasticTracking) {
      CancelAutomaticMovement();
    }
  }

  /// <summary>
  /// Only stores the new goal; the private per-frame overload moves the camera toward it.
  /// </summary>
  public void UpdateElasticTracking(Vector2 targetCoordinates, float distanceFromSurface)
  {
    elasticTrackingPoint = targetCoordinates;
    elasticTrackDistance = distanceFromSurface;
  }

  /// <summary>
  /// Scales the animation length with the distance in (longitude, latitude, height) space between
  /// the current and target views. Distances of 1 or more give 2 s, and a normalised 0.5 gives 0.9
  /// + 0.5 × 1.1 = 1.45 s.
  /// </summary>
  void SetUpAnimationTo(Vector2 coordinates, float distFromSurface)
  {
    float globalTargetDistance = distFromSurface;
    Vector3 currentCameraPosition = new Vector3 (globeCamera.lookAtCoordinates.x,
                                                 globeCamera.lookAtCoordinates.y,
                                                 globeCamera.distanceFromSurface);
    Vector3 targetCameraposition = new Vector3 (coordinates.x,
                                                coordinates.y,
                                                globalTargetDistance);
    float eyeTargetNormDistance = Mathf.Clamp01 (
      Utils.Maths.Norm ((currentCameraPosition - targetCameraposition).magnitude, 0,
                        kAnimMaxTravelDistanceForDuration));

    float globalAnimationDuration = Mathf.Lerp (kAnimMinDuration, kAnimMaxDuration,
                                                eyeTargetNormDistance);

    globeCamera.StartTargettingWithAnimationDuration(globalAnimationDuration);
    globeCamera.target = coordinates;
    globeCamera.targetDistance = distFromSurface;

    // Cancelling user controls last keeps a drag or zoom that is still in progress from fighting
    // the new animation.
    CancelUserControls();
  }

  void CancelAutomaticMovementDueToUserInput()
  {
    targetJourney = null;
    CancelAutomaticMovement();
  }

  /// <summary>
  /// Stops the GlobeCamera animation and returns to User. A live old target gets
  /// CameraLostTravelTracking if it was being tracked, and CameraWillZoomOutFromObject for any
  /// other mode.
  /// </summary>
  public void CancelAutomaticMovement()
  {
    var oldTargetObject = targetObject;
    var wasTravelTrack = mode == Mode.TravelTrack;

    targetObject = null;
    mode = Mode.User;

    targetJourney = null;

    globeCamera.StopTargetting();

    if (oldTargetObject != null) {
      if (wasTravelTrack) {
        DynamicEvent.Raise ("CameraLostTravelTracking", new Dictionary<string, object> {
            { "object", oldTargetObject },
          });
      } else {
        DynamicEvent.Raise ("CameraWillZoomOutFromObject", new Dictionary<string, object> {
            { "object", oldTargetObject },
          });
      }
    }
  }

  /// <summary>
  /// Heading from start to end as atan2(Δlongitude, Δlatitude). When the start lies more than 0.5
  /// east of the end, 1 is added so that the angle crosses the seam: 0.9 to 0.1 uses Δ = 0.2.
  /// </summary>
  float AngleFromHorizontalOnGlobe(Vector2 start, Vector2 end)
  {
    if (start.x - end.x > kMaximumVicnityDistanceThreshold) {
      return Mathf.Atan2 (1 + end.x - start.x, end.y - start.y);
    } else {
      return Mathf.Atan2 (end.x - start.x, end.y - start.y);
    }
  }

  /// <summary>
  /// Interpolates longitude the short way around the 0/1 seam. For example, 0.9 and 0.1 at 0.5
  /// lerps 0.9 toward 1.1, giving 1.0, which Mod folds back by 1.0. Latitude is interpolated
  /// directly.
  /// </summary>
  Vector2 LerpCoordinatesOnGlobe(Vector2 point1, Vector2 point2, float lerpValue)
  {
    float deltaLongitude = Mathf.Abs(point1.x - point2.x);
    float newLongitude;

    if (deltaLongitude > 0.5f) {
      if (point1.x > point2.x) {
        newLongitude = Utils.Maths.Mod(
            Mathf.Lerp(point1.x, point2.x + 1.0f, lerpValue), 1.0f);
      } else {
        newLongitude = Utils.Maths.Mod(
            Mathf.Lerp(point1.x + 1.0f, point2.x, lerpValue), 1.0f);
      }
    } else {
      newLongitude = Mathf.Lerp(point1.x, point2.x, lerpValue);
    }
    float newLatitude = Mathf.Lerp(point1.y, point2.y, lerpValue);

    return new Vector2(newLongitude, newLatitude);
  }
#endregion

#region Autoplay support
  /// <summary>
  /// Raised on pans, drag and scroll zoom, and UI zoom steps, so that listeners can tell the user
  /// has taken over the camera.
  /// </summary>
  void UserInteractedWithGlobeCamera()
  {
    DynamicEvent.Raise ("UserInteractedWithGlobeCamera");
  }
#endregion

#region Constants
  const float kInvalidPrevHeldTime = -1f;  // Time.unscaledTime >= 0.
  static readonly Vector2 kInvalidHeldPosition = new Vector2(-1f, -1f);  // On-screen-position cannot be negative.
  const float kInvalidZoomYReference = float.MaxValue;
  /// <summary>
  /// Counted down in seconds by UpdateAutoSpinWithTime and set again by every pan while autoSpin is
  /// on.
  /// </summary>
  const float kAutoSpinUserOverrideCountdownLength = 2f;
#endregion

#region Properties
  static global::Game.Player.IPlayer player { get { return Static.player; } }
  GlobeCamera globeCamera { get { return _globeCamera; } }
  GlobeCamera _globeCamera;
  float _dampedGlobeZoomInput;
  float _combinedPanZoomSpeedY;                 // combined vertical velocity of pan moves in this frame.
  public bool physicallyZoomed { get { return _physicallyZoomed; } }
  float _travelModeSlider;
  float _travelZoomSlider;
  float _zoomModeSlider;
  /// <summary>
  /// Read and written through the _didZoomObject wrapper, so the zoom bookkeeping can find that the
  /// object is gone rather than holding it.
  /// </summary>
  GameObject didZoomObject {
    get { return _didZoomObject.Target; }
    set { _didZoomObject.Target = value; }
  }
  float _targetJourneyHeading;
  bool _prologueDescentActive;
  float _prologueDuration;
  float _prologueTimeElapsed;
  Vector2 _prologueDescentStartLookAt;
  Vector2 _prologueDescentTargetLookAt;
  bool _physicallyZoomed = false;       // the target object has been zoomed.
  float _autoSpinUserOverrideCountdown;
  readonly WeakReference<GameObject>  _didZoomObject = new WeakReference<GameObject>();   // the target object could be zoomed but the camera has not yet reached the zoom state.  if the camera never reaches the zoom state, we also should not send a delegate call.
  /// <summary>
  /// Set by HandleMouseZoomBeginEvent and kept for the whole scroll gesture.
  /// </summary>
  bool _zoomStartedOverNoZoomElement = false;
  /// <summary>
  /// Size of the last scroll event, used to spot a large jump that starts a new gesture.
  /// </summary>
  float _previousZoomOffset = 0f;
#endregion
}
}
