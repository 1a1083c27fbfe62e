/*
 * Shows when the game was last saved on this object's TMP text, updated only when Refresh is
 * called.
 */
using UnityEngine;
using TMPro;

namespace GameViews.Settings {
	public class LastSavedTimeText : MonoBehaviour {
		TMP_Text text;

		static Game.IGame game { get { return Game.Static.game; } }

		void Awake() {
			text = GetComponent<TMP_Text>();
		}

		public void Refresh() {
			// With no game, the label keeps its previous text.
			if (game != null) {
				text.text = "Last saved: " + game.GetSettingsMenuSaveDescription();
			}
		}
	}
}
