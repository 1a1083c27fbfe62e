using System;
using System.Collections.Concurrent;
using System.Threading;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// The start: does what the Unity player and the scene files would do. It registers the scene
/// builders, loads the first scene and runs frames, reading the input feed from stdin between them.
/// Setting: --development makes a development build (Debug.isDebugBuild), which the debug console needs.
/// </summary>
public static class Program
{
	public const string kFirstScene = "SplashScreen";
	const int kSeed = 1;

	public static int Main(string[] args)
	{
		foreach (string arg in args)
		{
			if (arg == "--development")
				Debug.isDebugBuild = true;
			else
			{
				Console.Error.WriteLine("usage: Start [--development] < input");
				return 2;
			}
		}

		Scenes.RegisterAll();
		bool interactive = !Console.IsInputRedirected;
		EngineLoop.paceToWallClock = interactive;
		// Unpaced frames would race the data loads on worker threads: a piped run waits for them
		// where the game gathers them, so it is repeatable.
		if (!interactive)
		{
			GameData.Static.EnableSynchronousDataLoading();
			// The same input gives the same run.
			UnityEngine.Random.InitState(kSeed);
		}
		if (Scenes.IsRegistered(kFirstScene))
			SceneManager.LoadScene(kFirstScene);
		EngineLoop.RunFrame();

		// Lines are read on their own thread; in a terminal frames keep running while nobody types.
		var lines = new BlockingCollection<string>();
		var reader = new Thread(() =>
		{
			string line;
			while ((line = Console.In.ReadLine()) != null)
				lines.Add(line);
			lines.CompleteAdding();
		});
		reader.IsBackground = true;
		reader.Start();

		var feed = new InputFeed(Console.Out);
		while (!Application.quitRequested)
		{
			string line;
			if (interactive)
			{
				if (!lines.TryTake(out line))
				{
					if (lines.IsCompleted)
						break;
					EngineLoop.RunFrame();
					continue;
				}
			}
			else if (!lines.TryTake(out line, Timeout.Infinite))
				break;
			if (!feed.Run(line))
				break;
		}
		// The player writes the prefs out when the game quits.
		PlayerPrefs.Save();
		return 0;
	}
}
