/*
 * Toggles the settings view when the cog is clicked. It first plays a UI click sound when a game
 * exists, and the cog's own show/hide animation uses the Animator fetched in Awake.
 */
using UnityEngine;
using UnityEngine.UI;
using Game;

namespace GameViews.Settings {
	public class SettingsCog : ShowHideViewUsingAnimatorBase
	{
		static ISettingsView settingsView { get { return Static.settingsView; } }
		static IGame game { get { return Game.Static.game; } }
		static GameController gameController { get { return Game.Static.gameController; } }

		public void OnClicked() {
			
			if (game != null) {
                game.gameAudio.sfxController.PlayUIClickSFX();
			}
			
			if (settingsView.isShown) {
				gameController.HideSettingsView();
			} else {
				gameController.ShowSettingsView();
			}
		}

		void Awake() {
			showHideAnimator = GetComponent<Animator>();
		}
	}
}
