/*
 * Shows the player's health as a number that tweens toward each new value and tints the background
 * while the tween runs. Awake seeds the tween from the current player, or blanks the text if no
 * player exists yet, and then subscribes to two named events. A health change starts a timed tween
 * and resets the flash timer, while player creation tweens to the new health with zero duration.
 * Update advances the tween each frame, picks the lose or gain color by comparing the tween's
 * start and target, and writes the rounded current value into the text.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class BottomNavViewHealth : MonoBehaviour {

    public Image backgroundImage;
    public TMP_Text healthText;
    public float tweenTime = 0.4f;

    public enum HealthFlashMode {
        Flash, Pulse
    }

    public FloatTween healthTween;
    public Color defaultHealthBackgroundColor = Color.black;
    public Color gainHealthBackgroundColor = Color.blue;
    public Color loseHealthBackgroundColor = Color.red;
    public float flashTime = 0.2f;
    public HealthFlashMode flashMode = HealthFlashMode.Flash;
    
    /// <summary>
    /// Seconds since the current health change began. ChangeHealth resets it, and the color
    /// functions use it to find the flash or pulse phase.
    /// </summary>
    private float flashTimer = 0;
    private DynamicEventHelper _eventHelper = new DynamicEventHelper();

    void Awake() {
        this.healthTween = new FloatTween();

        var player = Game.Static.player;
        if (player == null) {
            this.healthTween.currentValue = 0;
            this.healthText.text = "";
            // waiting for the player to be created.
        }
        else { 
            this.healthTween.currentValue = player.health;
        }

        SetupGameEvents();
    }

    private static Game.Player.IPlayer player {
        get {
            return Game.Static.player;
        }
    }

    void OnDestroy() {
        this._eventHelper.RemoveAllListeners();
    }

    private void SetupGameEvents() {
        // The payload is read from data.data["health"] and cast to int, so that entry must hold a
        // boxed int.
        this._eventHelper.AddListener("PlayerHealthChangedTo", (source, data) => {
            ChangeHealth((int)data.data["health"]);
        });
        this._eventHelper.AddListener("PlayerCreated", (source, data) => {
            SetHealth(player.health);
        });        
    }

    void Update() {
        this.healthTween.Loop();
        if (this.healthTween.tweening) {
            // A falling value (start above target) shows the lose color, and an equal or rising
            // value shows the gain color.
            if (this.healthTween.startValue > this.healthTween.targetValue) {
                this.backgroundImage.color = GetColor(this.flashMode, this.loseHealthBackgroundColor, this.defaultHealthBackgroundColor, this.flashTimer, this.flashTime);
            }
            else {
                this.backgroundImage.color = GetColor(this.flashMode, this.gainHealthBackgroundColor, this.defaultHealthBackgroundColor, this.flashTimer, this.flashTime);
            }
            this.flashTimer += Time.deltaTime;
        }
        else {
            this.backgroundImage.color = this.defaultHealthBackgroundColor;
        }
        this.healthText.text = MathX.RoundToInt(this.healthTween.currentValue).ToString();
    }

    private Color GetColor(HealthFlashMode flashMode, Color a, Color b, float flashTimer, float flashTime) {
        switch (flashMode) {
            case HealthFlashMode.Flash:
                return GetFlashingColor(a, b, flashTimer, flashTime);
            case HealthFlashMode.Pulse:
                return GetPulsingColor(a, b, flashTimer, flashTime);
            default:
                return Color.green;
        }
    }

    private Color GetFlashingColor(Color a, Color b, float flashTimer, float flashTime) {
        // The color switches every half period. With flashTime 0.2, timer 0.05 gives floor(0.5) =
        // 0 and returns a, 0.15 gives 1 and returns b, and 0.25 gives 2 and returns a again.
        if (Mathf.FloorToInt((flashTimer / (flashTime * 0.5f))) % 2 == 0) {
            return a;
        }
        else {
            return b;
        }
    }

    private Color GetPulsingColor(Color a, Color b, float flashTimer, float flashTime) {
        // The timer wraps into 0..1 once per flashTime before the curve is sampled. For example,
        // flashTime 0.2 and timer 0.3 give 0.5.
        return Color.Lerp(a, b, AnimationCurveX.bellCurve.Evaluate((flashTimer / flashTime) % 1));
    }

    private void ChangeHealth(float health) {
        // An unchanged value returns early, so a repeated event doesn't restart the tween or the
        // flash.
        if (health == this.healthTween.currentValue) {
            return;
        }

        flashTimer = 0;
        this.healthTween.Tween(health, tweenTime);
    }

    private void SetHealth(float health) {
        // Unlike ChangeHealth, this leaves flashTimer as it is.
        this.healthTween.Tween(health, 0);
    }

}
