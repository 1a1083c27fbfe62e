using UnityEngine;
using UnityEngine.UI;

public class GoogleAnalyticsToggle : MonoBehaviour {

    Toggle _toggle;

    public void OnToggleClicked() {
        if (Game.Static.gameAudio != null && Game.Static.gameAudio.sfxController != null) {
            Game.Static.gameAudio.sfxController.PlayUIClickSFX();
        }
        // The helper's static flag is the source of truth, and the toggle only mirrors it.
        analyticsEnabledValue = toggle.isOn;
    }

    bool analyticsEnabledValue {
        get {
            return GoogleAnalyticsHelper.analyticsEnabled;
        }
        set {
            GoogleAnalyticsHelper.analyticsEnabled = value;
        }
    }

    void Awake() {
        toggle.isOn = analyticsEnabledValue;
    }

    void Update() {

        // This is necessary to handle when the analytics are set from the settings view because the UI rebuild process cannot
        // activate a new GameObject. Huzzah!
        if (toggle.isOn != analyticsEnabledValue) {
            toggle.isOn = analyticsEnabledValue;
        }
    }

    Toggle toggle {
        get {
            // The child named "Toggle" is found lazily on first access and cached, so Awake can
            // use it as well.
            if (_toggle == null) {
                _toggle = FindToggle();
            }
            return _toggle;
        }
    }

    Toggle FindToggle() {
        return this.gameObject.FindChildWithName("Toggle").GetComponent<Toggle>();
    }
}
