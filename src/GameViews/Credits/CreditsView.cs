using UnityEngine;

namespace GameViews.Credits
{
	/// <summary>
	/// The credits screen, opened from the game menu. Shown and hidden by the Animator on
	/// CreditsViewCanvas/CreditsView; its close button hides it and tells the game.
	/// </summary>
	public class CreditsView : ShowHideViewUsingAnimatorBase, ICreditsView
	{
		void Awake()
		{
			showHideAnimator = gameObject.FindChildWithName("CreditsViewCanvas").FindChildWithName("CreditsView").GetComponent<Animator>();

			isShown = false;
		}

		public void OnClickedClose()
		{
			if (Game.Static.gameAudio != null) {
				Game.Static.gameAudio.sfxController.PlayUIClickSFX();
			}

			isShown = false;

			DynamicEvent.Raise("CreditsRequestedClose");
		}
	}
}
