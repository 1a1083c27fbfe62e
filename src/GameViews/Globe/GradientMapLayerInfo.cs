using System;

namespace GameViews.Globe
{
	// Gradient Map public types
	public class GradientLayerInfo
	{
		/// <summary>
		/// Valid only with non-empty names, opacity within [0,1] and a non-negative blend time.
		/// </summary>
		public bool GetIsValid()
		{
			return !string.IsNullOrEmpty(layerUsageName) && !string.IsNullOrEmpty(gradientMapName) && (0.0f <= desiredOpacity && desiredOpacity <= 1.0f) && desiredOpacityBlendTime >= 0.0f;
		}

		public string layerUsageName = ""; // e.g. "landmark" (journey country) or "tidalForecast";
		public string gradientMapName = "default";
		public float desiredOpacity = 1.0f;
		public float desiredOpacityBlendTime = 1.0f;
	}
	
	[Serializable]
	// Container Types for Parsed Components.
	public class IGlobeViewContainer : IUnifiedContainer<IGlobeView> { } 
}
