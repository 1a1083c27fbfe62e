/*
 * Scrolls a ScrollRect's content with the arrow keys. Each Update reads input to ease an internal
 * velocity toward a signed copy of scrollVelocity, or toward zero, and adds that velocity times
 * frame time to the content's local position. It then resets the hold timer of any direction whose
 * end has been passed. Hold timers grow while a key is held and reset when it is released, which
 * lets AcclerateOverTime mode look up the rate on a curve by hold time.
 */
using Game;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(ScrollRect))]
public class KeyboardScroll : MonoBehaviour {

    public bool canScrollLeft = true;
    public bool canScrollRight = true;
    public bool canScrollUp = true;
    public bool canScrollDown = true;

    public bool accelerateIntoVelocity = true;

    public enum KeyboardScrollAccelerationMode {
        ConstantAcceleration, AcclerateOverTime
    }

    /// <summary>
    /// The lerp rate in ConstantAcceleration mode; Accelerate multiplies it by frame time.
    /// </summary>
    public float constantAccelerationSpeed = 1;
    public AnimationCurve accelerationOverTime = AnimationCurve.Linear(0.0f, 0.0f, 1.0f, 1.0f);

    /// <summary>
    /// The lerp rate toward zero on an axis where no allowed key is held.
    /// </summary>
    public float deaccelerateSpeed = 10;

    private ScrollRect scrollRect;

    /// <summary>
    /// Designer-set speed per axis; GetInput flips its sign depending on direction.
    /// </summary>
    public Vector2 scrollVelocity;
    /// <summary>
    /// The velocity actually applied each frame, eased toward the target chosen in GetInput.
    /// </summary>
    public Vector2 _scrollVelocity;
    public KeyboardScrollAccelerationMode keyboardScrollAccelerationMode;

    public float timeSpentHoldingLeft;
    public float timeSpentHoldingRight;
    public float timeSpentHoldingUp;
    public float timeSpentHoldingDown;

    void Start() {
        this.scrollRect = GetComponent<ScrollRect>();
    }

    void Update() {
        GetInput();
        ApplyVelocity();
        Clamp();
    }

    private void GetInput() {
        if (Input.GetKeyUp(KeyCode.LeftArrow)) {
            this.timeSpentHoldingLeft = 0;
        }
        if (Input.GetKeyUp(KeyCode.RightArrow)) {
            this.timeSpentHoldingRight = 0;
        }
        if (Input.GetKeyUp(KeyCode.UpArrow)) {
            this.timeSpentHoldingUp = 0;
        }
        if (Input.GetKeyUp(KeyCode.DownArrow)) {
            this.timeSpentHoldingDown = 0;
        }

        // Right wins over left when both are held. A key only counts while that end hasn't been
        // reached (right needs a position below 1), and right uses the negated x speed.
        if (this.canScrollRight && Input.GetKey(KeyCode.RightArrow) && (this.scrollRect.horizontalNormalizedPosition < 1)) {
            Accelerate(ref this._scrollVelocity.x, -this.scrollVelocity.x, GetAcceleration(timeSpentHoldingRight));
            this.timeSpentHoldingRight += Time.deltaTime;
        }
        else if (this.canScrollLeft && Input.GetKey(KeyCode.LeftArrow) && (this.scrollRect.horizontalNormalizedPosition > 0)) {
            Accelerate(ref this._scrollVelocity.x, this.scrollVelocity.x, GetAcceleration(timeSpentHoldingLeft));
            this.timeSpentHoldingLeft += Time.deltaTime;
        }
        else {
            Accelerate(ref this._scrollVelocity.x, 0, this.deaccelerateSpeed);
        }

        // Down takes priority over up. Down uses the positive y speed and needs a vertical
        // position above 0; up uses the negated speed and needs a position below 1.
        if (this.canScrollDown && Input.GetKey(KeyCode.DownArrow) && (this.scrollRect.verticalNormalizedPosition > 0)) { 
            Accelerate(ref this._scrollVelocity.y, this.scrollVelocity.y, GetAcceleration(timeSpentHoldingDown));
            this.timeSpentHoldingDown += Time.deltaTime;
        }
        else if (this.canScrollUp && Input.GetKey(KeyCode.UpArrow) && (this.scrollRect.verticalNormalizedPosition < 1)) { 
            Accelerate(ref this._scrollVelocity.y, -this.scrollVelocity.y, GetAcceleration(timeSpentHoldingUp));
            this.timeSpentHoldingUp += Time.deltaTime;
        }
        else {
            Accelerate(ref this._scrollVelocity.y, 0, this.deaccelerateSpeed);
        }
    }

    private float GetAcceleration(float timeSpentHolding) {
        switch (this.keyboardScrollAccelerationMode) {
            case KeyboardScrollAccelerationMode.ConstantAcceleration:
                return this.constantAccelerationSpeed;
            case KeyboardScrollAccelerationMode.AcclerateOverTime:
                // The curve is read at seconds held. With the default linear curve, holding for
                // 0.5 s gives a rate of 0.5.
                return this.accelerationOverTime.Evaluate(timeSpentHolding);
            default:
                Debug.LogError("KeyboardScrollAccelerationMode " + this.keyboardScrollAccelerationMode + " not recognized.");
                break;
        }

        // Reached only for an unrecognized mode, after the error is logged, giving zero
        // acceleration so the velocity stays put.
        return 0;
    }

    private void Accelerate(ref float velocity, float targetVelocity, float accelerateSpeed) {
        if (this.accelerateIntoVelocity) {
            if (velocity != targetVelocity) {
                // Lerp clamps its factor at 1. A rate of 10 at 0.016 s closes 16% of the remaining
                // gap each frame, and a factor of 1 or more snaps straight to the target.
                velocity = Mathf.Lerp(velocity, targetVelocity, accelerateSpeed * Time.deltaTime);
            }
        }
        else {
            // Without easing, the velocity jumps straight to the target, so releasing a key stops
            // motion at once.
            velocity = targetVelocity;
        }
    }

    private void ApplyVelocity() {
        // Moves the content directly rather than through ScrollRect's own scrolling, and keeps z
        // unchanged.
        this.scrollRect.content.localPosition = new Vector3(
            this.scrollRect.content.localPosition.x + this._scrollVelocity.x * Time.deltaTime,
            this.scrollRect.content.localPosition.y + this._scrollVelocity.y * Time.deltaTime,
            this.scrollRect.content.localPosition.z
        );
    }

    private void Clamp() {
        // Resets the hold time of a direction whose end has been passed, so acceleration over time
        // starts from zero next time. The position itself is not clamped here.
        if (this.scrollRect.horizontalNormalizedPosition > 1) {
            this.timeSpentHoldingRight = 0;
        }
        else if (this.scrollRect.horizontalNormalizedPosition < 0) {
            this.timeSpentHoldingLeft = 0;
        }
        
        if (this.scrollRect.verticalNormalizedPosition > 1) {
            this.timeSpentHoldingUp = 0;
        }
        else if (this.scrollRect.verticalNormalizedPosition < 0) {
            this.timeSpentHoldingDown = 0;
        }
    }
}
