/*
 * Fades the luggage button in or out each frame depending on game state and switches its tooltip
 * between open and close. The button hides when the player has no suitcases, is in London before
 * day 2, has withoutFogg set, or when a story or the overview is showing. It fades back in once
 * none of these hold, and it only takes input when fully opaque.
 */
using UnityEngine;

namespace GameViews.Market {
    public class LuggageButtonUpdater : MonoBehaviour {
        static GameData.IGameData gameData => GameData.Static.gameData;
        static Game.Player.IPlayer player => Game.Static.player;

        public CanvasGroup luggageButton;
		UnityEngine.UI.Button luggageButtonButton;
		FloatTween luggageButtonOpacityTween;
		//For adjusting UI opacity tweening speed
		private const float luggageButtonTweenSpeed = 2.5f;

		private const string luggageButtonOpenText = "Open the luggage";
		private const string luggageButtonCloseText = "Close the luggage";


        void Awake () {
            InitLuggageButton ();
        }

        void Update () {
            UpdateLuggageButton ();
        }
        void InitLuggageButton () {
			// The button starts fully transparent, so the first updates fade it in unless it
			// should stay hidden.
			luggageButtonOpacityTween = new FloatTween (0);
			luggageButtonButton = luggageButton.GetComponent<UnityEngine.UI.Button> ();
		}

		void UpdateLuggageButton () {

	        // With no player, the button keeps its last opacity and tooltip.
	        if (player == null) return;

	        bool wasInLondon = gameData.clock.currentTime.days < 2 && player.currentCity != null && player.currentCity.isLondon;
			bool shouldBeInvisible = (player.suitcases.Count == 0 || wasInLondon || player.withoutFogg
			                          || GameViews.instance.storyView.isShown || GameViews.instance.storyView.hasStory || GameViews.instance.overviewView.isShown);
			// A new tween starts only when the target must change, so a fade already in progress
			// is not restarted every frame.
			if (luggageButtonOpacityTween.targetValue == 1 & shouldBeInvisible) {
				// The time value scales with the distance left: fading from full opacity passes
				// 1/2.5 = 0.4, and from halfway passes 0.2.
				luggageButtonOpacityTween.Tween (0, luggageButtonOpacityTween.currentValue/luggageButtonTweenSpeed);
			} else if (luggageButtonOpacityTween.targetValue == 0 && !shouldBeInvisible) {
				luggageButtonOpacityTween.Tween (1, (1-luggageButtonOpacityTween.currentValue)/luggageButtonTweenSpeed);
			}

			luggageButtonOpacityTween.Loop ();
			luggageButton.alpha = luggageButtonOpacityTween.currentValue;
			// Only a fully opaque button takes input, so it cannot be clicked mid-fade.
			luggageButton.interactable = luggageButtonButton.interactable = luggageButton.alpha == 1;

			if (GameViews.instance.marketAndLuggageView.isShown) {
				luggageButton.GetComponent<TooltipInfo> ().content = luggageButtonCloseText;
			} else {
				luggageButton.GetComponent<TooltipInfo> ().content = luggageButtonOpenText;
			}
		}
	}
}
