// Stands in for Unity's Application and RuntimePlatform. persistentDataPath comes from the environment
// variable GAME_DATA_PATH (default ./data), created on demand. Stand-in only: SetPersistentDataPath
// (tests) and quitRequested (set by Quit, read by the start).
using System;
using System.IO;

namespace UnityEngine
{
	public enum RuntimePlatform
	{
		WindowsPlayer = 2, WindowsEditor = 7, LinuxPlayer = 13
	}

	public static class Application
	{
		static string s_persistentDataPath;

		public static string persistentDataPath
		{
			get
			{
				if (s_persistentDataPath == null)
				{
					string env = Environment.GetEnvironmentVariable("GAME_DATA_PATH");
					s_persistentDataPath = Path.GetFullPath(string.IsNullOrEmpty(env) ? "data" : env);
				}
				Directory.CreateDirectory(s_persistentDataPath);
				return s_persistentDataPath;
			}
		}

		// Stand-in only: tests point the data folder at a temporary directory.
		public static void SetPersistentDataPath(string path)
		{
			s_persistentDataPath = path == null ? null : Path.GetFullPath(path);
			PlayerPrefs.Reload();
		}

		public static RuntimePlatform platform { get { return RuntimePlatform.LinuxPlayer; } }
		public static bool isEditor { get { return false; } }
		public static bool isPlaying { get { return true; } }
		public static string productName { get; set; } = "Game";

		// Stand-in only: set by Quit(); the start stops its loop when it sees it.
		public static bool quitRequested { get; set; }

		public static void Quit() { quitRequested = true; }

		public static void OpenURL(string url) { Debug.Log("OpenURL: " + url); }
	}
}
