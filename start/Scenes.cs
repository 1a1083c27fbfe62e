using System.Collections.Generic;
using UnityEngine.SceneManagement;

/// <summary>
/// The registry of scene builders: each scene the game loads by name is built here, as the scene
/// files would hold it.
/// </summary>
public static class Scenes
{
	static readonly HashSet<string> _registered = new HashSet<string>();

	public static void RegisterAll()
	{
		Register("SplashScreen", SplashScreenScene.Build);
		Register("GameData", GameDataScene.Build);
		Register("Game", GameScene.Build);
	}

	public static bool IsRegistered(string sceneName)
	{
		return _registered.Contains(sceneName);
	}

	static void Register(string sceneName, System.Action build)
	{
		if (_registered.Add(sceneName))
			SceneManager.RegisterBuilder(sceneName, build);
	}
}
