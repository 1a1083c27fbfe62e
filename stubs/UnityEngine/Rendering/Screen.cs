// Stand-in for Unity's Screen, Resolution and QualitySettings: a 1280x720 window that SetResolution changes.
using System;

namespace UnityEngine
{
	public struct Resolution
	{
		public int width { get; set; }
		public int height { get; set; }
		public int refreshRate { get; set; }

		public override string ToString() => width + " x " + height + " @ " + refreshRate + "Hz";
	}

	public static class Screen
	{
		static int s_Width = 1280;
		static int s_Height = 720;

		public static int width => s_Width;
		public static int height => s_Height;
		public static bool fullScreen { get; set; }

		/// <summary>The current size of the window (the stand-in has no desktop of its own).</summary>
		public static Resolution currentResolution => new Resolution { width = s_Width, height = s_Height, refreshRate = 60 };

		/// <summary>The display's modes, smallest first as Unity lists them.</summary>
		public static Resolution[] resolutions => new[]
		{
			new Resolution { width = 1024, height = 768, refreshRate = 60 },
			new Resolution { width = 1280, height = 720, refreshRate = 60 },
			new Resolution { width = 1366, height = 768, refreshRate = 60 },
			new Resolution { width = 1600, height = 900, refreshRate = 60 },
			new Resolution { width = 1920, height = 1080, refreshRate = 60 },
		};

		public static void SetResolution(int width, int height, bool fullscreen)
		{
			s_Width = Math.Max(1, width);
			s_Height = Math.Max(1, height);
			fullScreen = fullscreen;
		}
	}

	public static class QualitySettings
	{
		public static int vSyncCount { get; set; } = 1;
	}
}
