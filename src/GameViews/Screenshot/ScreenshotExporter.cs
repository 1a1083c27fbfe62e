using System.IO;

namespace GameViews.Screenshot {

	/// <summary>
	/// Writes a screenshot to the file its settings name, creating the folder if needed.
	/// </summary>
	public static class ScreenshotExporter
	{
		const int kDefaultJpegQuality = 75;

		public static void Export(ScreenshotExportSettings settings)
		{
			Directory.CreateDirectory(settings.directory);

			byte[] bytes;
			if (settings.format == ScreenshotExportFormat.JPEG) {
				bytes = settings.texture.EncodeToJPG(settings.quality > 0 ? settings.quality : kDefaultJpegQuality);
			}
			else {
				bytes = settings.texture.EncodeToPNG();
			}

			File.WriteAllBytes(settings.filePath, bytes);
		}
	}
}
