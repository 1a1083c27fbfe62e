using System;
using System.Collections.Generic;
using UnityEngine;

namespace GameViews.Screenshot {

	/// <summary>
	/// Renders the given cameras, lowest depth first, into one texture of the given size and hands
	/// it to the listeners of OnCompleteScreenshotCapture.
	/// </summary>
	public static class ScreenshotSaver
	{
		public static event Action<Texture2D> OnCompleteScreenshotCapture;

		public static void CaptureScreenshot(int width, int height, List<Camera> cameras)
		{
			var renderTexture = new RenderTexture(width, height, 24);

			var orderedCameras = new List<Camera>(cameras);
			orderedCameras.Sort((a, b) => a.depth.CompareTo(b.depth));

			foreach (var camera in orderedCameras) {
				var previousTarget = camera.targetTexture;
				camera.targetTexture = renderTexture;
				camera.Render();
				camera.targetTexture = previousTarget;
			}

			var previousActive = RenderTexture.active;
			RenderTexture.active = renderTexture;
			var screenshot = new Texture2D(width, height, TextureFormat.RGB24, false);
			screenshot.ReadPixels(new Rect(0, 0, width, height), 0, 0);
			RenderTexture.active = previousActive;

			renderTexture.Release();
			UnityEngine.Object.Destroy(renderTexture);

			// Invoked on a copy, so a listener may remove itself while being called.
			var handler = OnCompleteScreenshotCapture;
			if (handler != null) {
				handler(screenshot);
			}
		}
	}
}
