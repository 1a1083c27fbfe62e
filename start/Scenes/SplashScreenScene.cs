using UnityEngine;

/// <summary>
/// The "SplashScreen" scene, the first one: the SplashScreen with its "Canvas"/"SplashScreen"
/// animator, which shows itself and then loads "GameData" and "Game".
/// </summary>
public static class SplashScreenScene
{
	public static void Build()
	{
		GameObject root = global::Build.Object("SplashScreen", null, typeof(SplashScreen));
		GameObject canvas = global::Build.Canvas("Canvas", root.transform);
		Animator animator = global::Build.ShowHideAnimator(global::Build.UI("SplashScreen", canvas.transform));
		// The controller's "Show" starts true: nothing sets it, and the splash shows itself.
		animator.SetBool("Show", true);
	}
}
