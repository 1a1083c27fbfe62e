using UnityEngine;

namespace Utils
{
	/// <summary>
	/// Combining textures.
	/// </summary>
	public static class Texture
	{
		/// <summary>
		/// One layer of a blend: the texture and how much of it covers what is below.
		/// </summary>
		public class InputBlendTexture
		{
			public float blendWeight;
			public Texture2D texture;
		}

		/// <summary>
		/// Lays the layers over each other in order, each covering what is below by its weight,
		/// and puts the result in target (at the first layer's size).
		/// </summary>
		public static void LayerTextures(InputBlendTexture[] layers, RenderTexture target)
		{
			if (layers.Length == 0 || layers[0].texture == null)
			{
				return;
			}
			int width = layers[0].texture.width;
			int height = layers[0].texture.height;
			var blended = new Color[width * height];
			foreach (var layer in layers)
			{
				if (layer.texture == null || layer.texture.width != width || layer.texture.height != height)
				{
					continue;
				}
				var pixels = layer.texture.GetPixels();
				for (int i = 0; i < blended.Length; i++)
				{
					blended[i] = Color.Lerp(blended[i], pixels[i], layer.blendWeight);
				}
			}
			var result = new Texture2D(width, height);
			result.SetPixels(blended);
			result.Apply();
			Graphics.Blit(result, target);
			UnityEngine.Object.Destroy(result);
		}
	}
}
