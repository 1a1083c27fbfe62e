/*
 * Base button for speech bubbles. The UI click handler OnClickButton passes the button itself to
 * OnClick subscribers, so one handler can serve many buttons and still tell them apart.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace GameViews.BottomNav {
    public class FoggSpeechBubbleButtonView : MonoBehaviour {
        public TMP_Text text;

        public delegate void OnClickEvent(FoggSpeechBubbleButtonView button);
        public event OnClickEvent OnClick;

        public void OnClickButton() {
            if (OnClick != null) {
                OnClick(this);
            }
        }

        public void SetText(string text) {
            this.text.text = text;
        }
    }
}
