/*
 * A button that toggles the overview. A click plays the UI click sound when game audio exists. It
 * then asks the game controller to hide the overview if it is shown, or to open it in share mode
 * if it is not.
 */
namespace GameViews.Overview
{
	using UnityEngine;
	
	public class OverviewButton : ShowHideViewUsingAnimatorBase
	{
		static IOverviewView overviewView { get { return Static.overviewView; } }
		static Game.IGame game { get { return Game.Static.game; } }
		static Game.GameController gameController { get { return Game.Static.gameController; } }
		
		public float appStoreYOffsetOverride = 0f;
		
		public void OnClicked()
		{
			if(Game.Static.gameAudio != null)
			{
				Game.Static.gameAudio.sfxController.PlayUIClickSFX();
			}
			if(overviewView.isShown)
			{
				gameController.HideOverview();
			}
			else
			{
				gameController.ShowOverviewInShareMode();
			}
		}
		
		private void Awake()
		{
			showHideAnimator = GetComponent<Animator>();
		}
	}
}
