/*
 * Scrolls a ScrollRect's content continuously at scrollVelocity on each axis, using unscaled time,
 * and turns an axis off once it passes either end. Setting scrollingX or scrollingY to true either
 * starts a one-shot timer that ramps that axis's applied velocity up from 0 over accelerateTime,
 * or jumps straight to full speed. Setting it to false zeroes that axis. Start creates both timers
 * and then re-applies the serialized flags through the setters, so an axis enabled in the
 * inspector ramps up from rest.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(ScrollRect))]
public class LayoutAutoScroll : MonoBehaviour {

    public bool accelerateIntoVelocity = true;

    public Vector2 scrollVelocity;
    /// <summary>
    /// The applied velocity, kept separate from the configured target in scrollVelocity.
    /// </summary>
    private Vector2 _scrollVelocity;
    private ScrollRect scrollRect;
    
    private Timer accelerateXTimer;
    private Timer accelerateYTimer;

    /// <summary>
    /// Serialized backing field; writing it directly skips the timer and velocity logic in the
    /// property setter.
    /// </summary>
    public bool _scrollingX = true;
    public bool scrollingX {
        get {
            return this._scrollingX;
        }
        set {
            this._scrollingX = value;
            if (scrollingX) {
                if (this.accelerateIntoVelocity) {
                    // Restarts the ramp. Update lerps the velocity by the timer's progress, and
                    // the completion handler sets full speed.
                    this.accelerateXTimer.Set(this.accelerateTime, Timer.TimerMode.OneShot);
                    this.accelerateXTimer.Start();
                }
                else {
                    this._scrollVelocity.x = this.scrollVelocity.x;
                }
            }
            else {
                // Stopping zeroes the applied x velocity immediately.
                this._scrollVelocity.x = 0;
            }
        }
    }

    public bool _scrollingY = true;
    public bool scrollingY {
        get {
            return this._scrollingY;
        }
        set {
            this._scrollingY = value;
            if (scrollingY) {
                if (this.accelerateIntoVelocity) {
                    this.accelerateYTimer.Set(this.accelerateTime, Timer.TimerMode.OneShot);
                    this.accelerateYTimer.Start();
                }
                else {
                    this._scrollVelocity.y = this.scrollVelocity.y;
                }
            }
            else {
                this._scrollVelocity.y = 0;
            }
        }
    }

    public float accelerateTime = 0.5f;

    void Start() {
        this.scrollRect = GetComponent<ScrollRect>();

        this.accelerateXTimer = new Timer();
        this.accelerateXTimer.OnComplete += HandleOnCompleteAccelerateXTimer;

        this.accelerateYTimer = new Timer();
        this.accelerateYTimer.OnComplete += HandleOnCompleteAccelerateYTimer;

        // The setters need the timers created above, so assigning scrollingX or scrollingY before
        // Start would reach a null timer.
        this.scrollingX = this._scrollingX;
        this.scrollingY = this._scrollingY;
    }

    private void HandleOnCompleteAccelerateXTimer() {
        // Sets the exact target at the end, because Update lerps before advancing the timer and so
        // its last step uses progress below 1.
        this._scrollVelocity.x = this.scrollVelocity.x;
    }

    private void HandleOnCompleteAccelerateYTimer() {
        this._scrollVelocity.y = this.scrollVelocity.y;
    }

    void Update() {
        if (this.accelerateXTimer.timerState == TimerState.Playing) {
            // For example, a normalized time of 0.5 gives half of scrollVelocity.x.
            this._scrollVelocity.x = Mathf.Lerp(0, this.scrollVelocity.x, this.accelerateXTimer.GetNormalizedTime());
            this.accelerateXTimer.Loop(Time.unscaledDeltaTime);
        }
        if (this.accelerateYTimer.timerState == TimerState.Playing) {
            this._scrollVelocity.y = Mathf.Lerp(0, this.scrollVelocity.y, this.accelerateYTimer.GetNormalizedTime());
            this.accelerateYTimer.Loop(Time.unscaledDeltaTime);
        }

        // Moves the content directly with unscaled time, so scrolling continues while game time is
        // slowed or paused.
        if (this.scrollingX) {
            this.scrollRect.content.localPosition = new Vector3(
                this.scrollRect.content.localPosition.x + this._scrollVelocity.x * Time.unscaledDeltaTime, 
                this.scrollRect.content.localPosition.y, 
                this.scrollRect.content.localPosition.z
            );
        }

        if (this.scrollingY) {
            this.scrollRect.content.localPosition = new Vector3(
                this.scrollRect.content.localPosition.x, 
                this.scrollRect.content.localPosition.y + this._scrollVelocity.y * Time.unscaledDeltaTime, 
                this.scrollRect.content.localPosition.z
            );
        }

        // Passing either end turns that axis off through the setter, which zeroes its velocity,
        // and it stays off until something sets the property true again. The position is not
        // pulled back, so content can stop slightly past the edge.
        if (this.scrollRect.horizontalNormalizedPosition > 1) {
            this.scrollingX = false;
        }
        else if (this.scrollRect.horizontalNormalizedPosition < 0) {
            this.scrollingX = false;
        }
        
        if (this.scrollRect.verticalNormalizedPosition > 1) {
            this.scrollingY = false;
        }
        else if (this.scrollRect.verticalNormalizedPosition < 0) {
            this.scrollingY = false;
        }
    }

}
