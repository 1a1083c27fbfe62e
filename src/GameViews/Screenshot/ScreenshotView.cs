/*
 * Captures the screen through all cameras except two named UI cameras, shows the result in a
 * fading frame and saves it to a desktop folder. A capture request flashes, resets the image fade,
 * subscribes to the saver's completion event and shows the view. The completion handler builds the
 * sprite, exports the file, writes the saved path and unsubscribes. While shown, the game clock is
 * held on the external pause layer, and a globe camera interaction event hides the view.
 */
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.UI;

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using TMPro;

namespace GameViews.Screenshot {

	public class ScreenshotView : ShowHideViewUsingAnimatorBase, IScreenshotView
	{
		public ScreenshotExportFormat exportFormat;
		/// <summary>
		/// Multiplies the screen size for the capture, so 0.5 on a 1920x1080 screen gives 960x540.
		/// </summary>
		public float resolutionScaleFactor = 1f;

		public ScreenshotCameraFlash flash;

		public RectTransform screenshotImageContainer;
		public RectTransform screenshotImageFrame;
		public Image screenshotImage;

		public TMP_Text pathText;

		public FloatTween screenshotOpacityTween;

		public ScreenshotButton screenshotButton;
		public OpenFolderPath folderPathButton;
		
		public bool showScreenshotButton
		{
			get { return screenshotButton.isShown; }
			set { screenshotButton.isShown = value; }
		}

		DynamicEventHelper _eventHelper = new DynamicEventHelper ();
		
		void Awake ()
		{
			showHideAnimator = gameObject.FindChildWithName ("ScreenshotViewCanvas").FindChildWithName ("ScreenshotView").GetComponent<Animator>();
			
			screenshotOpacityTween = new FloatTween(0f);

			// This listener is removed in OnDestroy.
			_eventHelper.AddListener("UserInteractedWithGlobeCamera", delegate(object sender, DynamicEvent.Args args) { OnUserInteractedWithGlobe(); });

			isShown = false;
		}
		
		void OnDestroy()
		{
			_eventHelper.RemoveAllListeners();
        }
		
		void OnUserInteractedWithGlobe()
		{
			Hide();
		}

		protected override void OnShownValueChanged()
		{
			base.OnShownValueChanged();
			
			if(isShown)
			{
				// Pausing on its own layer lets hiding cancel just this pause.
				GameData.Static.clock.PauseTime(GameData.ClockLayer.ExternalPause);
			}
			else
			{
				GameData.Static.clock.CancelTimeCommandForLayer(GameData.ClockLayer.ExternalPause);
			}
		}

		protected override void OnViewUpdate()
		{
			base.OnViewUpdate();

			UpdateScreenshotOpacityTween();
		}

		void UpdateScreenshotOpacityTween()
		{
			// Uses unscaled delta time, so the fade ignores Time.timeScale.
			screenshotOpacityTween.Loop(Time.unscaledDeltaTime);
			screenshotImage.color = Color.white.SetAlpha(screenshotOpacityTween.currentValue);
		}

		public void TakeScreenshotAndDisplay()
		{
			// Does nothing while the screenshot button is hidden, which also blocks the keyboard
			// shortcut.
			if (!showScreenshotButton)
				return;

			flash.Flash ();

			screenshotOpacityTween.Stop ();
			screenshotOpacityTween.currentValue = 0f;

			int width = Mathf.FloorToInt(Screen.width * resolutionScaleFactor);
			int height = Mathf.FloorToInt(Screen.height * resolutionScaleFactor);

			// Subscribed per capture and removed in the completion handler, so each capture gets
			// one callback.
			ScreenshotSaver.OnCompleteScreenshotCapture += HandleOnCompleteScreenshotCapture;

			ScreenshotSaver.CaptureScreenshot (width, height, GetCameras());

			// Sizes the frame to the capture's aspect ratio, fitted inside the container.
			screenshotImageFrame.SetSize(ExpandToBound(new Vector2(width, height), screenshotImageContainer.GetSize ()));

			Show ();
		}
		
		public void PressCloseButton()
		{
			Hide ();
			
			// The sprite is created per capture, so closing destroys it.
			Destroy (screenshotImage.sprite);
			screenshotImage.sprite = null;
		}

		List<Camera> GetCameras()
		{
			List<Camera> cameras = Camera.allCameras.ToList ();
			// Both camera objects are looked up by name, so they must exist in the scene.
			cameras.Remove (GameObject.Find ("UI Camera - NonScreenshot").GetComponent<Camera>());
			cameras.Remove (GameObject.Find ("UI Camera - FadeOutAndFullScreenQuestion").GetComponent<Camera>());

			return cameras;
		}
		
		/// <summary>
		/// Scales the image uniformly by the smaller fit ratio: 1920x1080 in a 960x720 box gives
		/// ratios 0.5 and 0.667, hence 960x540. A zero image side leaves its ratio at 0, which
		/// yields a zero size.
		/// </summary>
		Vector2 ExpandToBound(Vector2 image, Vector2 boundingBox)
		{
			float wRatio = 0f;
			float hRatio = 0f;

			if(image.x != 0f)
				wRatio = boundingBox.x / image.x;
			
			if(image.y != 0f)
				hRatio = boundingBox.y / image.y;

			float ratio = Math.Min(wRatio, hRatio);
			
			return new Vector2(image.x * ratio, image.y * ratio);
		}

		void HandleOnCompleteScreenshotCapture(Texture2D screenshot)
		{
			// Fades the image in over one second. Apply uploads the texture before it becomes a
			// sprite pivoted at its centre.
			screenshotOpacityTween.Tween (0f, 1f, 1f);			
            screenshot.Apply ();
            Sprite screenshotSprite = Sprite.Create (screenshot, new Rect (0, 0, screenshot.width, screenshot.height), new Vector2(0.5f, 0.5f));
			screenshotImage.sprite = screenshotSprite;

            var settings = ExportScreenshot (screenshot);

			pathText.text = "Saved to " + settings.filePath;

			ScreenshotSaver.OnCompleteScreenshotCapture -= HandleOnCompleteScreenshotCapture;
		}

		private ScreenshotExportSettings ExportScreenshot(Texture2D screenshot)
		{
			string desktopPath = Environment.GetFolderPath (Environment.SpecialFolder.Desktop);
			var directory = Path.Combine (desktopPath, "80 Days Screenshots");

			string filename = "";
			bool foundValidFilename = false;
			int increment = 0;
			while(!foundValidFilename)
			{
				increment++;
				// Tries the product name lowercased without spaces plus "_postcard_1", then "_2"
				// and so on, until no .png of that name exists in the folder.
				filename = string.Format ("{0}_{1}", Application.productName.Replace(" ", string.Empty).ToLower() + "_postcard", increment.ToString());
				if(!File.Exists(directory + "/" + filename + ".png"))
				{
					foundValidFilename = true;
				}
				
			}
			// The folder button will open this directory.
			folderPathButton.folderPath = directory;

			ScreenshotExportSettings settings = new ScreenshotExportSettings(screenshot, directory, filename, exportFormat, 0);
			ScreenshotExporter.Export (settings);
			return settings;
		}
	}
}
