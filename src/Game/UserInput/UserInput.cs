/*
 * Turns raw mouse input into named DynamicEvent events once per frame. Update reads the position
 * and a scaled scroll delta, which DetectMousePos packs into z, and smooths the scroll over ten
 * frames. It asks DetectButtonState for each button's state, and that call also records where each
 * press began. It then raises click, double-click, hold, move and scroll events whose argument
 * dictionary carries screenPos, isUI and an offset. Begin and End events come from comparing this
 * frame with the held and scrolling flags stored at the end of the previous Update, so those flags
 * must be written after all events are raised.
 */
using System.Collections.Generic;
using GameViews.Settings;
using UnityEngine;
using Utils;

using Input = UnityEngine.Input;
using Vector3 = UnityEngine.Vector3;

namespace Game.UserInput {
    public class UserInput : MonoBehaviour {
        /// <summary>
        /// Sentinel meaning no click is waiting for a second one; any other value is seconds since
        /// the last single click.
        /// </summary>
        const float kInvalidTimeSinceClick = -1.0f;
        const uint kScrollSmoothingNumFrames = 10u;

        public string MouseScrollAxisName = "Mouse ScrollWheel";
        /// <summary>
        /// Input Manager button names, indexed by MouseButtonType (Main 0, Alt 1, Scroll 2); a
        /// missing entry makes that button always read as Up.
        /// </summary>
        public string[] MouseButtonNames = new string[] { "Click", "Alt Click", "Scroll Click" };

        /// <summary>
        /// Window in unscaled seconds within which a second main click counts as a double click.
        /// </summary>
        public float MaxDoubleClickTime = 0.2f;
        float _timeSinceClick = kInvalidTimeSinceClick;

        enum MouseButtonType {
            Main,
            Alt,
            Scroll
        }

        enum ButtonState {
            Up,
            Clicked,
            Held
        }

        // mouse down screen position, including the last index for "Any" mouse button down screen position.
        Vector2[] _mouseDownScreenPosition = new Vector2[4];

        // if the left, middle, and right click buttons were held in the last frame
        bool[] _wasMouseButtonHeld = new bool[3];

        /// <summary>
        /// Smooths the raw per-frame scroll over ten frames; hasMouseScrolled tests the smoothed
        /// value.
        /// </summary>
        FloatFeedSmoother _scrollFeedSmoother = new FloatFeedSmoother(kScrollSmoothingNumFrames);

        /// <summary>
        /// Buttons currently down across all three, raised on press and lowered on release; the Any
        /// press position is only set when this was zero.
        /// </summary>
        int _numButtonsDown;

        Vector2 _previousMousePos;
        Vector2 _mouseScrollStartScreenPos;

        /// <summary>
        /// Previous frame's scroll state, used to raise Begin on the first scrolling frame and End
        /// on the first frame after.
        /// </summary>
        bool wasMouseScrolling;

        void Start() {
            _previousMousePos = DetectMousePos();
        }

        void Update() {
            // Advanced with unscaled time so the window is unaffected by time scale; reaching
            // MaxDoubleClickTime cancels the pending click.
            if (_timeSinceClick != kInvalidTimeSinceClick) {
                _timeSinceClick += UnityEngine.Time.unscaledDeltaTime;
                if (_timeSinceClick >= MaxDoubleClickTime) {
                    _timeSinceClick = kInvalidTimeSinceClick;
                }
            }

            var mousePos3d = DetectMousePos();
            // The cast drops z, which holds the scroll delta.
            var mousePos = (Vector2)mousePos3d;
            var scrollAmount = mousePos3d.z;

            _scrollFeedSmoother.AddValue(scrollAmount);
            _scrollFeedSmoother.Update();
            var scrollAmountSmoothed = _scrollFeedSmoother.smoothedValue;

            var hasMouseMoved = mousePos != _previousMousePos;
            var mouseButtonState = DetectButtonState(MouseButtonType.Main);
            var mouseAltButtonState = DetectButtonState(MouseButtonType.Alt);
            var mouseScrollButtonState = DetectButtonState(MouseButtonType.Scroll);

            // Uses the smoothed amount, and scrolling is ignored while the debug console is
            // visible.
            var hasMouseScrolled = scrollAmountSmoothed != 0.0f && !Opencoding.Console.DebugConsole.IsVisible;

            var mouseButtonIsHeld = mouseButtonState == ButtonState.Held;
            var mouseAltButtonIsHeld = mouseAltButtonState == ButtonState.Held;
            var mouseScrollButtonIsHeld = mouseScrollButtonState == ButtonState.Held;

            var mouseAnyButtonIsHeld = mouseButtonIsHeld || mouseAltButtonIsHeld || mouseScrollButtonIsHeld;

            // Includes last frame's held and scrolling flags so End events fire on the frame a
            // button is released or scrolling stops, even with no other input.
            bool anyEvents =
                hasMouseMoved ||
                mouseButtonState != ButtonState.Up ||
                mouseAltButtonState != ButtonState.Up ||
                mouseScrollButtonState != ButtonState.Up ||
                wasAnyMouseButtonHeld ||
                hasMouseScrolled ||
                wasMouseScrolling;

            if (anyEvents) {
                var isMouseOverUI = this.isMouseOverUI;

                var basicMouseEventArgs = new Dictionary<string, object>() {
                    { "screenPos", mousePos },
                    { "isUI", isMouseOverUI }
                };

                bool raisedAnyMouseButtonClickedEvent = false;

                // A main click starts the double-click window. A second one inside it raises only
                // the double-click event, not the any-click event, and leaves the window running.
                // E.g. with 0.2 s, clicks 0.15 s apart give a click then a double click.
                if (mouseButtonState == ButtonState.Clicked)
                {
                    if (_timeSinceClick == kInvalidTimeSinceClick) {
                        DynamicEvent.Raise(Constants.kEvent_UserClickedMouse, basicMouseEventArgs.AsReadOnly());
                        raisedAnyMouseButtonClickedEvent = true;
                        _timeSinceClick = 0.0f;
                    }
                    else {
                        DynamicEvent.Raise(Constants.kEvent_UserDoubleClickedMouse, basicMouseEventArgs.AsReadOnly());
                    }
                }

                if (mouseAltButtonState == ButtonState.Clicked) {
                    DynamicEvent.Raise(Constants.kEvent_UserAltClickedMouse, basicMouseEventArgs.AsReadOnly());
                    raisedAnyMouseButtonClickedEvent = true;
                }

                if (mouseScrollButtonState == ButtonState.Clicked) {
                    DynamicEvent.Raise(Constants.kEvent_UserScrollClickedMouse, basicMouseEventArgs.AsReadOnly());
                    raisedAnyMouseButtonClickedEvent = true;
                }

                if (raisedAnyMouseButtonClickedEvent) {
                    DynamicEvent.Raise(Constants.kEvent_UserAnyClickedMouse, basicMouseEventArgs.AsReadOnly());
                }

                // Held events carry screenOffset from where that button went down; e.g. pressed at
                // (100, 100) and now at (130, 90) gives (30, −10).
                if (mouseButtonIsHeld) {
                    if (!wasMouseButtonHeld) {
                        DynamicEvent.Raise(Constants.kEvent_UserHeldMouse_Begin, basicMouseEventArgs.AsReadOnly());
                    }

                    basicMouseEventArgs["screenOffset"] = mousePos - mouseButtonDownScreenPosition;
                    DynamicEvent.Raise(Constants.kEvent_UserHeldMouse, basicMouseEventArgs.AsReadOnly());
                    mouseAnyButtonIsHeld = true;
                }

                if (mouseAltButtonIsHeld) {
                    if (!wasAltMouseButtonHeld) {
                        DynamicEvent.Raise(Constants.kEvent_UserAltHeldMouse_Begin, basicMouseEventArgs.AsReadOnly());
                    }
                    
                    basicMouseEventArgs["screenOffset"] = mousePos - altMouseButtonDownScreenPosition;
                    DynamicEvent.Raise(Constants.kEvent_UserAltHeldMouse, basicMouseEventArgs.AsReadOnly());
                    mouseAnyButtonIsHeld = true;
                }

                if (mouseScrollButtonIsHeld) {
                    if (!wasScrollMouseButtonHeld) {
                        DynamicEvent.Raise(Constants.kEvent_UserScrollHeldMouse_Begin, basicMouseEventArgs.AsReadOnly());
                    }

                    basicMouseEventArgs["screenOffset"] = mousePos - scrollMouseButtonDownScreenPosition;
                    DynamicEvent.Raise(Constants.kEvent_UserScrollHeldMouse, basicMouseEventArgs.AsReadOnly());
                    mouseAnyButtonIsHeld = true;
                }

                // The any-hold offset is measured from the Any press position, which is the first
                // button pressed in an overlapping sequence.
                if (mouseAnyButtonIsHeld) {
                    if (!wasAnyMouseButtonHeld) {
                        DynamicEvent.Raise(Constants.kEvent_UserAnyHeldMouse_Begin, basicMouseEventArgs.AsReadOnly());
                    }

                    basicMouseEventArgs["screenOffset"] = mousePos - anyMouseButtonDownScreenPosition;
                    DynamicEvent.Raise(Constants.kEvent_UserAnyHeldMouse, basicMouseEventArgs.AsReadOnly());
                }

                // End events use this frame's position, so their offset covers the whole drag.
                if (!mouseButtonIsHeld && wasMouseButtonHeld) {
                    basicMouseEventArgs["screenOffset"] = mousePos - mouseButtonDownScreenPosition;
                    DynamicEvent.Raise(Constants.kEvent_UserHeldMouse_End, basicMouseEventArgs.AsReadOnly());
                }

                if (!mouseAltButtonIsHeld && wasAltMouseButtonHeld) {
                    basicMouseEventArgs["screenOffset"] = mousePos - altMouseButtonDownScreenPosition;
                    DynamicEvent.Raise(Constants.kEvent_UserAltHeldMouse_End, basicMouseEventArgs.AsReadOnly());
                }

                if (!mouseScrollButtonIsHeld && wasScrollMouseButtonHeld) {
                    basicMouseEventArgs["screenOffset"] = mousePos - scrollMouseButtonDownScreenPosition;
                    DynamicEvent.Raise(Constants.kEvent_UserScrollHeldMouse_End, basicMouseEventArgs.AsReadOnly());
                }

                if (!mouseAnyButtonIsHeld && wasAnyMouseButtonHeld) {
                    basicMouseEventArgs["screenOffset"] = mousePos - anyMouseButtonDownScreenPosition;
                    DynamicEvent.Raise(Constants.kEvent_UserAnyHeldMouse_End, basicMouseEventArgs.AsReadOnly());
                }

                // Move offset is the change since last frame, overwriting any hold offset set
                // above.
                if (hasMouseMoved) {
                    basicMouseEventArgs["screenOffset"] = mousePos - _previousMousePos;
                    DynamicEvent.Raise(Constants.kEvent_UserMovedMouse, basicMouseEventArgs.AsReadOnly());
                }

                // screenOffset is dropped so scroll events carry no drag or move offset;
                // initialScrollScreenPos fixes where scrolling began.
                if (hasMouseScrolled) {
                    basicMouseEventArgs.Remove("screenOffset");
                    // On the first scroll frame the current position is the start position; it is
                    // recorded just after.
                    basicMouseEventArgs["initialScrollScreenPos"] = wasMouseScrolling ? _mouseScrollStartScreenPos : mousePos;

                    if (!wasMouseScrolling) {
                        _mouseScrollStartScreenPos = mousePos;
                        // Begin reports zero offset; the main scroll event raised next carries the
                        // smoothed amount.
                        basicMouseEventArgs["offset"] = 0.0f;
                        DynamicEvent.Raise(Constants.kEvent_UserScrolledMouse_Begin, basicMouseEventArgs.AsReadOnly());
                    }

                    basicMouseEventArgs["offset"] = scrollAmountSmoothed;
                    DynamicEvent.Raise(Constants.kEvent_UserScrolledMouse, basicMouseEventArgs.AsReadOnly());
                } else if (wasMouseScrolling) {
                    // Scrolling stopped this frame: End reports where it began, with no offset.
                    basicMouseEventArgs.Remove("screenOffset");
                    basicMouseEventArgs["initialScrollScreenPos"] = _mouseScrollStartScreenPos;

                    DynamicEvent.Raise(Constants.kEvent_UserScrolledMouse_End, basicMouseEventArgs.AsReadOnly());
                }
            }
            
            // Reset state variables

            wasMouseButtonHeld = mouseButtonIsHeld;
            // Stored after all events so the next frame can detect Begin and End edges.
            wasAltMouseButtonHeld = mouseAltButtonIsHeld;
            wasScrollMouseButtonHeld = mouseScrollButtonIsHeld;
            wasMouseScrolling = hasMouseScrolled;
            _previousMousePos = mousePos;
        }

        Vector2 mouseButtonDownScreenPosition {
            get {
                return _mouseDownScreenPosition[0];
            }

            set {
                _mouseDownScreenPosition[0] = value;
            }
        }

        Vector2 altMouseButtonDownScreenPosition {
            get {
                return _mouseDownScreenPosition[1];
            }

            set {
                _mouseDownScreenPosition[1] = value;
            }
        }

        Vector2 scrollMouseButtonDownScreenPosition {
            get {
                return _mouseDownScreenPosition[2];
            }

            set {
                _mouseDownScreenPosition[2] = value;
            }
        }

        Vector2 anyMouseButtonDownScreenPosition {
            get {
                return _mouseDownScreenPosition[3];
            }

            set {
                _mouseDownScreenPosition[3] = value;
            }
        }

        // using first element for the main mouse button, secondd elemtn for the alt mouse button,
        // third for the scroll mouse button.
        bool wasMouseButtonHeld {
            get {
                return _wasMouseButtonHeld[0];
            }

            set {
                _wasMouseButtonHeld[0] = value;
            }
        }

        bool wasAltMouseButtonHeld {
            get {
                return _wasMouseButtonHeld[1];
            }

            set {
                _wasMouseButtonHeld[1] = value;
            }
        }

        bool wasScrollMouseButtonHeld {
            get {
                return _wasMouseButtonHeld[2];
            }

            set {
                _wasMouseButtonHeld[2] = value;
            }
        }

        bool wasAnyMouseButtonHeld {
            get {
                return wasMouseButtonHeld || wasAltMouseButtonHeld || wasScrollMouseButtonHeld;
            }
        }

        static GameViews.Departure.IDepartureView departureView {
            get {
                return GameViews.Static.departureView;
            }
        }

        /// <summary>
        /// Counts as over UI whenever the departure view is shown, as well as when the pointer is
        /// over regular or overlay UI.
        /// </summary>
        bool isMouseOverUI {
            get {
                return (departureView != null && departureView.isShown) ||
                        Utils.Input.IsMouseOverUI() ||
                        Utils.Input.IsMouseOverOverlayUI();
            }
        }

        Vector3 DetectMousePos() {
            var mousePosScreen = (Vector2)Input.mousePosition;
            var mousePosScreenX = mousePosScreen.x;
            var mousePosScreenY = mousePosScreen.y;

            // Scroll is scaled by the player's sensitivity setting and inverted on Windows player
            // and editor builds, then returned in z alongside the screen position.
            var scrollDelta = (PlayerPrefsReader.scrollSensitivity) * Input.GetAxis(MouseScrollAxisName);
            if (Application.platform == RuntimePlatform.WindowsPlayer || Application.platform == RuntimePlatform.WindowsEditor) {
                scrollDelta *= -1;
            }

            var result = new Vector3(mousePosScreenX, mousePosScreenY, scrollDelta);

            return result;
        }

        ButtonState DetectButtonState(MouseButtonType buttonType) {
            var buttonTypeIndex = (int)buttonType;
            // Buttons without a configured name read as Up without querying Input.
            if (MouseButtonNames.Length > buttonTypeIndex) {
                var button = MouseButtonNames[buttonTypeIndex];

                var buttonDown = Input.GetButtonDown(button);
                var buttonUp = Input.GetButtonUp(button);
                var buttonIsDown = Input.GetButton(button);

                if (buttonDown) {
                    _mouseDownScreenPosition[buttonTypeIndex] = Input.mousePosition;

                    // The "any" position (index 3) takes this position when no buttons were pressed yet.
                    if (_numButtonsDown == 0) {
                        // E.g. main pressed at (100, 100), then alt at (200, 200) while main is
                        // held: Any stays at (100, 100).
                        _mouseDownScreenPosition[3] = _mouseDownScreenPosition[buttonTypeIndex];
                    }

                    _numButtonsDown += 1;
                }

                if (buttonUp) {
                    _numButtonsDown -= 1;

                    // A release counts as a click only within 5 pixels of the press, compared
                    // squared. Moving 3 right and 4 up gives 9 + 16 = 25, which is not below 25,
                    // so it is no click. A longer drag falls through and reads as Up on the
                    // release frame unless the button is still down.
                    if (Vector2.SqrMagnitude((Vector2)Input.mousePosition - _mouseDownScreenPosition[buttonTypeIndex]) < Maths.Square(5.0f)) {
                        return ButtonState.Clicked;
                    }
                }

                // Press and hold frames both return Held, so the press frame already raises the
                // Held Begin event.
                if (buttonIsDown) {
                    return ButtonState.Held;
                }
            }

            return ButtonState.Up;
        }
    }
}
