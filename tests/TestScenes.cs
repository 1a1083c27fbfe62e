using Game;
using GameViews.Globe.Test;
using GameViews.Settings;
using GameViews.Settings.Test;
using GameViews.Story;
using Teltedor.Test;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// The scenes that the first commit's tests in src/Test load, as their scene files would hold them:
/// the objects the tests and their helpers look up, built with the game's own builders.
/// </summary>
public static class TestScenes
{
	public static void RegisterAll()
	{
		SceneManager.RegisterBuilder("Animatable_Test", BuildAnimatableTest);
		SceneManager.RegisterBuilder("Clock_Test", BuildClockTest);
		SceneManager.RegisterBuilder("GlobeView", BuildGlobeView);
		SceneManager.RegisterBuilder("SettingsView_Test", BuildSettingsViewTest);
		SceneManager.RegisterBuilder("StoryView_Test", BuildStoryViewTest);
		SceneManager.RegisterBuilder("Teltedor_Test", BuildTeltedorTest);
	}

	// A rect that TestAnimatable moves back and forth with its AnimatableRect.
	static void BuildAnimatableTest()
	{
		GameObject canvas = Build.Canvas("Canvas", null);
		Build.UI("Animatable", canvas.transform, new Vector2(50, 50), typeof(AnimatableRect), typeof(TestAnimatable));
	}

	// The clock view alone, and the root "ClockViewRef" the test finds it by.
	static void BuildClockTest()
	{
		GameObject clockView = GameViewsBuilder.BuildClockView(null);
		Build.Set(Build.Object("ClockViewRef", null, typeof(ClockViewRef)).GetComponent<ClockViewRef>(), "_clockView",
			clockView.GetComponent<GameViews.ClockView>());
	}

	// The globe view under a view registry (the globe's parts find it there), seen by the main camera;
	// the clock runs and every journey is discovered.
	static void BuildGlobeView()
	{
		Build.Object("GameDataLoadedCheck", null, typeof(GameDataLoadedCheck));
		GameObject camera = Build.Object("Main Camera", null, typeof(Camera));
		camera.tag = "MainCamera";
		GameObject views = Build.Object("GameViews", null, typeof(GameViews.GameViews));
		GameScene.BuildGlobeView(views.transform, camera.GetComponent<Camera>());
		Build.Object("GlobeTest", null, typeof(GlobeTestStartClock), typeof(GlobeTestDiscoverJourneys));
	}

	// The settings view, shown with its cog on start; it pauses the game clock, so GameData is loaded.
	static void BuildSettingsViewTest()
	{
		Build.Object("GameDataLoadedCheck", null, typeof(GameDataLoadedCheck));
		GameObject settings = GameViewsBuilder.BuildSettingsView(null);
		Build.Object("ShowOnStart", null, typeof(ShowOnStart)).GetComponent<ShowOnStart>().settingsView =
			settings.GetComponentInChildren<SettingsView>();
	}

	// The story view with its own story, played by StoryViewTester (its first content, "london").
	static void BuildStoryViewTest()
	{
		Build.Object("GameDataLoadedCheck", null, typeof(GameDataLoadedCheck));
		GameObject view = GameViewsBuilder.BuildStoryView(null);
		Build.Set(view.GetComponent<StoryView>(), "_story", BuildStory("Story"));
		Build.Object("StoryViewTester", null, typeof(StoryViewTester)).GetComponent<StoryViewTester>().storyView = view;
	}

	// The object "Teltedor Test" with the story its helper looks for.
	static void BuildTeltedorTest()
	{
		BuildStory("Teltedor Test").gameObject.AddComponent<TeltedorTestHelper>();
	}

	// A story object: the custom story classes are registered before the story parses its text.
	static Teltedor.Story BuildStory(string name)
	{
		var story = Build.Object(name, null, typeof(StoryCustomClassRegister), typeof(Teltedor.Story)).GetComponent<Teltedor.Story>();
		story.mainJSON = Resources.Load<TextAsset>("story");
		return story;
	}
}
