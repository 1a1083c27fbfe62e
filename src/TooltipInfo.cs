/*
 * Holds tooltip text for an object and decides whether that tooltip may be shown.
 */
using UnityEngine;
using UnityEngine.UI;

public class TooltipInfo : MonoBehaviour {
    [Multiline]
    public string content;
    public bool buttonMustBeInteractable = true;

    public bool isValid {
        get {
            Button button = GetComponent<Button>();

            // When required, a Button must be present, interactable and enabled; clearing the flag
            // lets non-button objects qualify, as long as they are active and have content.
            if (buttonMustBeInteractable) {
                if (button == null || !button.interactable || !button.enabled) {
                    return false;
                }
            }

            if (!gameObject.activeInHierarchy) {
                return false;
            }

            return !content.IsNullOrEmpty();
        }
    }
}
