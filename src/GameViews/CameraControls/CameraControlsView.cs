/*
 * Drives the camera's zoom and focus buttons. The press and release handlers record an unscaled
 * press time for each zoom direction. A release within maxHoldTimeForClick raises a single "Zoom"
 * event of plus or minus zoomClickOffset. Meanwhile, each view update raises a "Zoom" event for
 * every held button, scaled by frame time and by a speed that grows with hold time. The same
 * update sets each button's interactable state from whether the globe camera has a target object.
 * Press times are cleared on release and whenever the shown value changes, so a hold cannot
 * outlive the view.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using static Game.Static;

namespace GameViews.CameraControls {
    public class CameraControlsView : ShowHideViewUsingAnimatorBase, ICameraControlsView {
        public float zoomClickOffset = 1f;
        public float initialHeldZoomSpeed = 1f;
        public float finalHeldZoomSpeed = 5f;
        public float buttonFadeSpeed = 1f;

        public float maxHoldTimeForClick = 0.2f;

        Button zoomInButton;
        Button zoomOutButton;
        Button focusOnPlayerButton;

        /// <summary>
        /// float.MinValue marks "not pressed". isZoomInHeld and isZoomOutHeld compare against it,
        /// so any recorded press time counts as held until it is reset.
        /// </summary>
        private const float kInvalidZoomButtonPressedTime = float.MinValue;
        float _zoomInPressedTime = kInvalidZoomButtonPressedTime;
        float _zoomOutPressedTime = kInvalidZoomButtonPressedTime;

        private static Game.IGame game => Game.Static.game;
        private static Game.GlobeControls globeControls => Game.Static.globeControls;
        private static Game.GlobeCameraControls globeCameraControls => Game.Static.globeCameraControls;

        public bool resetSpeedOnFullyShown { get; set; }

        private void Awake() {
            var outOfViewObj = gameObject.FindChildWithName("CameraControlsViewCanvas").FindChildWithName("CameraControlsView");
            showHideAnimator = outOfViewObj.GetComponent<Animator>();
            var controlsPanelObj = outOfViewObj.FindChildWithName("CameraControlsPanelContainer").FindChildWithName("CameraControlsPanel");
            zoomInButton = controlsPanelObj.FindChildWithName("Zoom In Button").GetComponent<Button>();
            zoomOutButton = controlsPanelObj.FindChildWithName("Zoom Out Button").GetComponent<Button>();
            focusOnPlayerButton = controlsPanelObj.FindChildWithName("Focus On Player Button").GetComponent<Button>();
        }

        bool isZoomInHeld => !Mathf.Approximately(_zoomInPressedTime, kInvalidZoomButtonPressedTime);
        
        public void ZoomInPressed() {
            if (canZoomIn) {
                _zoomInPressedTime = Time.unscaledTime;
            }
        }

        public void ZoomInReleased() {
            if (canZoomIn) {
                // A short press counts as a click. With the default 0.2 s, a release 0.15 s after
                // the press raises one zoom of +zoomClickOffset. A longer hold raises nothing
                // here, because its zoom was applied every frame while it was held. With no
                // recorded press, the time is float.MinValue, the difference is huge, and no click
                // fires.
                if (Time.unscaledTime - _zoomInPressedTime <= maxHoldTimeForClick) {
                    DynamicEvent.Raise("Zoom", new Dictionary<string, object>() {
                        {"zoom", zoomClickOffset}
                    });
                }
            }
            // The press time is cleared even when zooming in is disabled, so an old press cannot
            // count later.
            _zoomInPressedTime = kInvalidZoomButtonPressedTime;
        }

        bool isZoomOutHeld => !Mathf.Approximately(_zoomOutPressedTime, kInvalidZoomButtonPressedTime);

        public void ZoomOutPressed() {
            if (canZoomOut) {
                _zoomOutPressedTime = Time.unscaledTime;
            }
        }

        public void ZoomOutReleased() {
            if (canZoomOut) {
                if (Time.unscaledTime - _zoomOutPressedTime <= maxHoldTimeForClick) {
                    DynamicEvent.Raise("Zoom", new Dictionary<string, object>() {
                        {"zoom", -zoomClickOffset}
                    });
                }
            }
            _zoomOutPressedTime = kInvalidZoomButtonPressedTime;
        }

        public void FocusOnPlayer() {
            if (canFocusOnPlayer) {
                globeControls.FocusOnPlayer();
            }
        }

        /// <summary>
        /// Zooming in is allowed only when the camera has no target object, the same condition as
        /// focusing on the player. Zooming out is always allowed.
        /// </summary>
        bool canZoomIn => canFocusOnPlayer;
        bool canZoomOut => true;
        bool canFocusOnPlayer => globeCameraControls.targetObject == null;

        protected override void OnViewUpdate() {
            // Button states are refreshed on every update, so they follow changes to the camera
            // target without needing an event.
            zoomInButton.interactable = canZoomIn;
            zoomOutButton.interactable = canZoomOut;
            focusOnPlayerButton.interactable = canFocusOnPlayer;
            
            if (isZoomInHeld) {
                var zoomSpeed = PressedTimeToZoomSpeed(_zoomInPressedTime);

                // The zoom for this frame is speed times unscaled frame time. At speed 3 and a 60
                // fps frame of about 0.0167 s, that is about 0.05. If both buttons are held, both
                // events are raised and partly cancel each other.
                DynamicEvent.Raise("Zoom", new Dictionary<string, object>() {
                    {"zoom", zoomSpeed * Time.unscaledDeltaTime}
                });
            }

            if (isZoomOutHeld) {
                var zoomSpeed = PressedTimeToZoomSpeed(_zoomOutPressedTime);

                DynamicEvent.Raise("Zoom", new Dictionary<string, object>() {
                    {"zoom", -zoomSpeed * Time.unscaledDeltaTime}
                });
            }
        }

        private float PressedTimeToZoomSpeed(float pressedTime) {
            // Hold time is clamped at zero, and Mathf.Lerp clamps its t to 1. So speed rises
            // linearly from initialHeldZoomSpeed to finalHeldZoomSpeed over the first second, then
            // stays there. With the defaults of 1 and 5, a 0.5 s hold gives 3.
            var holdTime = Mathf.Max(Time.unscaledTime - pressedTime, 0.0f);
            return Mathf.Lerp(initialHeldZoomSpeed, finalHeldZoomSpeed, holdTime);
        }

        protected override void OnShownValueChanged() {
            base.OnShownValueChanged();

            // Clearing both press times stops any held zoom when the view is shown or hidden.
            _zoomInPressedTime = kInvalidZoomButtonPressedTime;
            _zoomOutPressedTime = kInvalidZoomButtonPressedTime;
        }

        protected override void OnFullyShownBegin() {
            // A one-shot flag: the next full show sets the inherited speed back to 1 and clears
            // the flag.
            if (resetSpeedOnFullyShown) {
                speed = 1.0f;
                resetSpeedOnFullyShown = false;
            }
            base.OnFullyShownBegin();
        }
    }
}
