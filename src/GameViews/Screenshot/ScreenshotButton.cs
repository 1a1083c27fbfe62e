/*
 * A screenshot button with show and hide animation; a click asks the shared screenshot view to
 * capture the screen and display the result.
 */
using UnityEngine;

namespace GameViews.Screenshot
{
	public class ScreenshotButton : ShowHideViewUsingAnimatorBase
	{
		static IScreenshotView screenshotView { get { return Static.screenshotView; } }
		static Game.IGame game { get { return Game.Static.game; } }
		static Game.GameController gameController { get { return Game.Static.gameController; } }

		public void OnClicked()
		{
			screenshotView.TakeScreenshotAndDisplay();
		}
		
		private void Awake()
		{
			showHideAnimator = GetComponent<Animator>();
		}
	}
}
