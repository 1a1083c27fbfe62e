/*
 * Each frame, checks the configured keys (F5 by default) and triggers a single screenshot on the
 * first key pressed down that frame.
 */
using UnityEngine;
using UnityEngine.Assertions;


namespace GameViews.Screenshot
{
	public class ScreenshotShortcutListener : MonoBehaviour
	{
		static IScreenshotView screenshotView { get { return Static.screenshotView; } }

		public KeyCode[] keycodes = new KeyCode[]{KeyCode.F5};
		
		void Update()
		{
			if (keycodes.IsNullOrEmpty ())
				return;
			
			foreach (KeyCode key in keycodes)
			{
				if (Input.GetKeyDown(key))
				{
					screenshotView.TakeScreenshotAndDisplay ();
					return;
				}
			}
		}
	}
}
