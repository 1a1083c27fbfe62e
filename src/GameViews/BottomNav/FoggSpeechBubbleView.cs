/*
 * Shows one speech bubble with text and, optionally, choice buttons that are instantiated from
 * prefabs under extraContents. Once any button exists, clicks on the bubble body are ignored and
 * its own Button is made non-interactive. Otherwise a body click plays the UI click sound and
 * raises OnClickSpeechBubble. Button clicks go through HandleOnClickButton, which plays the same
 * sound and re-raises them as OnClickButton. Awake creates the button list, so it must run before
 * SetData or either Add method. When the bubble begins its fully hidden state, it destroys its own
 * GameObject.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace GameViews.BottomNav {
    public class FoggSpeechBubbleView : ShowHideViewUsingAnimatorBase {

        public FoggSpeechBubbleButtonView buttonPrefab;
        public FoggSpeechBubbleBribeButtonView bribeButtonPrefab;
        public Transform extraContents;
        public TMP_Text speechText;
        public TMP_Text additionalFundsText;

        public bool hovering;

        protected List<FoggSpeechBubbleButtonView> buttons;

        Button button;
        public ColorBlock marketViewOpenColors;

        public delegate void OnClickSpeechBubbleEvent(FoggSpeechBubbleView bubbleView);
        public event OnClickSpeechBubbleEvent OnClickSpeechBubble;
        public bool hasButtons { get { return !buttons.IsNullOrEmpty(); } }

        public delegate void OnClickButtonEvent(FoggSpeechBubbleButtonView buttonView);

        public event OnClickButtonEvent OnClickButton;

        public void OnClick() {
            // A bubble with buttons ignores clicks on its body. Its choice arrives through
            // HandleOnClickButton instead.
            if (hasButtons) {
                return;
            }

            // With no game instance the sound is skipped, but the event is still raised.
            if (Game.Static.game != null) {
                Game.Static.game.gameAudio.sfxController.PlayUIClickSFX();
            }

            if (OnClickSpeechBubble != null) {
                OnClickSpeechBubble(this);
            }
        }

        public void OnEnter() {
            hovering = true;
        }

        public void OnExit() {
            hovering = false;
        }

        void HandleOnClickButton(FoggSpeechBubbleButtonView buttonView) {
            if (Game.Static.game != null) {
                Game.Static.game.gameAudio.sfxController.PlayUIClickSFX();
            }

            if (OnClickButton != null) {
                OnClickButton(buttonView);
            }
        }

        public void SetData(FoggBubbleItem data) {
            speechText.text = data.text;

            // With no button texts, only the speech text is set, and the bubble's Button keeps its
            // current interactable state.
            if (data.buttonTexts.IsNullOrEmpty()) {
                return;
            }

            foreach (var buttonText in data.buttonTexts) {
                AddButton(buttonText);
            }

            // Disables body clicks once buttons exist, which matches the early return in OnClick.
            gameObject.GetComponent<Button>().interactable = !hasButtons;
        }

        void Awake() {
            buttons = new List<FoggSpeechBubbleButtonView>();
            showHideAnimator = GetComponent<Animator>();

            button = gameObject.GetComponent<Button>();

            // The market view's state is read only here, at creation. A bubble made while that
            // view is open keeps marketViewOpenColors even after the view closes.
            if (Static.gameViews.marketAndLuggageView.isShown) {
                button.colors = marketViewOpenColors;
            }
        }

        public void AddButton(string text) {
            var button = Instantiate(buttonPrefab);
            button.transform.SetParent(extraContents, false);
            button.SetText(text);
            button.OnClick += HandleOnClickButton;
            buttons.Add(button);

            OnChangeNumberOfBribeButtons();
        }

        public void AddBribeButton(Game.BribeChoice bribe) {
            var button = Instantiate(bribeButtonPrefab);
            button.transform.SetParent(extraContents, false);
            // Passes the 1-based position this button will take. With two buttons already in the
            // list, it passes 3. Plain buttons added by AddButton count towards that position too.
            button.SetBribe(bribe, buttons.Count + 1);
            button.OnClick += HandleOnClickButton;
            buttons.Add(button);
            OnChangeNumberOfBribeButtons();

            gameObject.GetComponent<Button>().interactable = !hasButtons;
        }

        public void ShowAdditionalFundsText(int additionalFundsRequired) {
            additionalFundsText.gameObject.SetActive(true);
            // For example, 40 produces "The ticket will require a further £40."
            additionalFundsText.text = string.Format("The ticket will require a further £{0}.", additionalFundsRequired);
        }

        void OnChangeNumberOfBribeButtons() {
            // Hides the container when it is active and empty, and shows it when it has buttons.
            // An inactive empty container is left as it is. No shown code removes buttons, so
            // after the first add only the second branch applies.
            if (extraContents.gameObject.activeSelf && buttons.Count == 0) {
                extraContents.gameObject.SetActive(false);
            } else if (buttons.Count > 0) {
                extraContents.gameObject.SetActive(true);
            }
        }

        protected override void OnFullyHiddenBegin() {
            base.OnFullyHiddenBegin();

            // Each bubble is single-use: entering the fully hidden state destroys it, so every
            // message needs a new bubble.
            Destroy(gameObject);
        }
    }
}
