// Stand-in for Unity's Screen, Resolution and QualitySettings: a 1280x720 window on a 1920x1080 display,
// which SetResolution changes.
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
		// The player keeps the window's size and mode in the player prefs, as Unity's does, and
		// starts with them.
		const string kWidthKey = "Screenmanager Resolution Width";
		const string kHeightKey = "Screenmanager Resolution Height";
		const string kFullScreenKey = "Screenmanager Is Fullscreen mode";
		static readonly Resolution s_Desktop = new Resolution { width = 1920, height = 1080, refreshRate = 60 };

		static bool s_Loaded;
		static int s_Width;
		static int s_Height;
		static bool s_FullScreen;

		static void Load()
		{
			if (s_Loaded) return;
			s_Loaded = true;
			s_Width = PlayerPrefs.GetInt(kWidthKey, 1280);
			s_Height = PlayerPrefs.GetInt(kHeightKey, 720);
			s_FullScreen = PlayerPrefs.GetInt(kFullScreenKey, 0) == 1;
		}

		public static int width { get { Load(); return s_Width; } }
		public static int height { get { Load(); return s_Height; } }
		public static bool fullScreen { get { Load(); return s_FullScreen; } }

		/// <summary>The display's current mode: the window's when full screen, else the desktop's.</summary>
		public static Resolution currentResolution => fullScreen ? new Resolution { width = s_Width, height = s_Height, refreshRate = 60 } : s_Desktop;

		/// <summary>The display's modes, smallest first as Unity lists them.</summary>
		public static Resolution[] resolutions => new[]
		{
			new Resolution { width = 1024, height = 768, refreshRate = 60 },
			new Resolution { width = 1280, height = 720, refreshRate = 60 },
			new Resolution { width = 1366, height = 768, refreshRate = 60 },
			new Resolution { width = 1600, height = 900, refreshRate = 60 },
			s_Desktop,
		};

		public static void SetResolution(int width, int height, bool fullscreen)
		{
			s_Loaded = true;
			s_Width = Math.Max(1, width);
			s_Height = Math.Max(1, height);
			s_FullScreen = fullscreen;
			PlayerPrefs.SetInt(kWidthKey, s_Width);
			PlayerPrefs.SetInt(kHeightKey, s_Height);
			PlayerPrefs.SetInt(kFullScreenKey, s_FullScreen ? 1 : 0);
		}
	}

	public static class QualitySettings
	{
		public static int vSyncCount { get; set; } = 1;
	}
}
