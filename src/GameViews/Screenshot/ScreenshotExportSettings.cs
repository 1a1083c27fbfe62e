using System.IO;
using UnityEngine;

namespace GameViews.Screenshot {

	/// <summary>
	/// Where and how to write a captured screenshot: the texture, the folder, the file name
	/// without extension, the format and the JPEG quality (0 takes the default).
	/// </summary>
	public class ScreenshotExportSettings
	{
		public Texture2D texture { get; private set; }
		public string directory { get; private set; }
		public string fileName { get; private set; }
		public ScreenshotExportFormat format { get; private set; }
		public int quality { get; private set; }

		public ScreenshotExportSettings(Texture2D texture, string directory, string fileName, ScreenshotExportFormat format, int quality)
		{
			this.texture = texture;
			this.directory = directory;
			this.fileName = fileName;
			this.format = format;
			this.quality = quality;
		}

		public string fileExtension {
			get { return format == ScreenshotExportFormat.JPEG ? ".jpg" : ".png"; }
		}

		public string filePath {
			get { return Path.Combine(directory, fileName + fileExtension); }
		}
	}
}
