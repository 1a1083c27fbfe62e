/*
 * Loads the game through GameScenes and drives the settings view, the globe camera and the bottom
 * nav's health display with simulated clicks, scrolling and played stories, then checks the
 * screen, prefs and player state. The settings test reads the scroll sensitivity before it starts.
 * Its finally block puts that value back, resets vsync and resolution and deletes all PlayerPrefs,
 * so later loads don't read this test's choices. TearDown unloads the scenes after each test.
 */
using NUnit.Framework;
using UnityEngine;
using UnityEngine.UI;
using Game;
using Game.Player;
using GameData;
using GameViews.Settings;
using GameViews.Settings.Impl;

/// <summary>
/// The game menu's settings, applied and kept for the next start; the mouse wheel on the globe,
/// through the game's UserInput; and Fogg's health in the bottom nav, as the Game scene builds them.
/// </summary>
public class SettingsAndInputTests
{
	[TearDown]
	public void TearDown()
	{
		GameScenes.Unload();
	}

	static IPlayer player { get { return Game.Static.player; } }

	static GlobeCameraControls cameraControls { get { return Camera.main.GetComponent<GlobeCameraControls>(); } }

	/// <summary>
	/// Takes the first T under the subview, finds its child with the given name and returns that
	/// child's Button. If no child has that name, Find returns null and the GetComponent call
	/// throws.
	/// </summary>
	static Button Arrow<T>(SettingsSubview subview, string name) where T : Component
	{
		return subview.GetComponentInChildren<T>().transform.Find(name).GetComponent<Button>();
	}

	[Test]
	public void SettingsApplyTheGraphicsAndAreKeptForTheNextStart()
	{
		// Saved before anything loads so the finally block can restore it whether the test passes
		// or fails.
		float scrollSensitivity = PlayerPrefsReader.scrollSensitivity;
		try
		{
			GameScenes.Load();
			var settings = (SettingsView)GameViews.Static.settingsView;
			settings.isShown = true;
			GameScenes.RunSeconds(0.5f);
			GameScenes.Click(settings.transform.Find("Canvas/SettingsView/SettingsButton"));
			SettingsSubview subview = settings.settingsSubview;
			Button apply = subview.GetComponentInChildren<ApplyGraphicsChanges>().GetComponent<Button>();
			GameScenes.RunSeconds(0.1f);
			// Nothing is pending yet, so Apply starts disabled.
			Assert.IsFalse(apply.interactable);

			// Full screen, the next resolution up and vsync wait for Apply.
			GameScenes.Click(subview.GetComponentInChildren<FullScreenToggle>().transform.Find("Toggle"));
			GameScenes.Click(Arrow<ScreenResolutionSelect>(subview, "RightArrowButton"));
			GameScenes.Click(Arrow<VSyncSettingSelect>(subview, "RightArrowButton"));
			// The three clicks have only made Apply interactable; the screen keeps its mode until
			// Apply is pressed.
			Assert.IsFalse(Screen.fullScreen);
			Assert.IsTrue(apply.interactable);
			GameScenes.Click(apply);
			Assert.IsTrue(Screen.fullScreen);
			Assert.AreEqual(new[] { 1366, 768 }, new[] { Screen.width, Screen.height });
			Assert.AreEqual(2, QualitySettings.vSyncCount);
			Assert.IsFalse(apply.interactable);

			// The zoom inversion and the scroll sensitivity take effect at once.
			GameScenes.Click(subview.GetComponentInChildren<InvertCameraZoomToggle>().transform.Find("Toggle"));
			Assert.IsTrue(cameraControls.invertCameraZoom);
			subview.GetComponentInChildren<ScrollSensitivitySlider>().GetComponentInChildren<Slider>().value = 2.5f;
			Assert.AreEqual(2.5f, PlayerPrefsReader.scrollSensitivity);
			Assert.AreEqual(2.5f, PlayerPrefs.GetFloat("Mouse Scroll Sensitivity", 0f));

			// The next start reads them back from the prefs.
			GameScenes.Unload();
			// Set back to 1 between the two loads, so finding 2 after the reload shows the value
			// was read from the prefs.
			QualitySettings.vSyncCount = 1;
			GameScenes.Load();
			GameScenes.RunSeconds(0.1f);
			Assert.IsTrue(cameraControls.invertCameraZoom);
			Assert.AreEqual(2, QualitySettings.vSyncCount);
		}
		finally
		{
			// Runs even after a failed assert; without the DeleteAll and Save, a later load would
			// start with inverted zoom and vsync 2.
			PlayerPrefsReader.scrollSensitivity = scrollSensitivity;
			QualitySettings.vSyncCount = 1;
			Screen.SetResolution(1280, 720, false);
			PlayerPrefs.DeleteAll();
			PlayerPrefs.Save();
		}
	}

	[Test]
	public void WheelOverTheGlobeZoomsItAndInvertedZoomTurnsItRound()
	{
		GameScenes.LoadReadyToLeaveLondon();
		GlobeCamera globeCamera = cameraControls.GetComponent<GlobeCamera>();
		var middle = new Vector3(Screen.width / 2f, Screen.height / 2f, 0f);
		// The pointer rests, unpressed, on the middle of the screen, so the scroll below lands
		// over the globe.
		Input.SimulatePointer(middle, false);
		GameScenes.RunSeconds(1f);

		foreach (bool inverted in new[] { false, true })
		{
			cameraControls.invertCameraZoom = inverted;
			// Measured afresh on each pass, so the inverted pass compares against wherever the
			// first pass left the camera.
			float before = globeCamera.distanceFromSurface;
			// The wheel turned away from the player.
			Input.SimulateScroll(new Vector2(0f, 5f));
			GameScenes.RunSeconds(1f);
			if (inverted)
				Assert.Less(globeCamera.distanceFromSurface, before);
			else
				Assert.Greater(globeCamera.distanceFromSurface, before);
		}
	}

	[Test]
	public void HealthRisesAfterAHotelNightAndFallsAfterARoughOne()
	{
		GameScenes.LoadReadyToLeaveLondon();
		BottomNavViewHealth health = ((GameViews.BottomNav.FoggPanelView)GameViews.Static.bottomNavView.foggPanelView).health;
		GameScenes.RunSeconds(1f);
		int start = player.health;
		// The panel shows the health as the bare integer.
		Assert.AreEqual(start.ToString(), health.healthText.text);

		player.TeleportPlayerTo(GameResources.Static.mapData.cities["Paris"]);
		DynamicEvent.Raise("CityMenuHotelChosen");
		// Stories are read until health has risen and the player is back in the City state.
		GameScenes.PlayStoriesUntil(() => player.health > start && player.state == PlayerState.City, "a hotel night");
		GameScenes.RunSeconds(1f);
		Assert.AreEqual(player.health.ToString(), health.healthText.text);

		// With no money for the hotel the night is spent on a bench.
		int rested = player.health;
		// With no money, the same hotel event must end in lower health.
		player.SetMoney(MoneyValue.zero);
		DynamicEvent.Raise("CityMenuHotelChosen");
		GameScenes.PlayStoriesUntil(() => player.health < rested && player.state == PlayerState.City, "a night sleeping rough");
		GameScenes.RunSeconds(1f);
		Assert.AreEqual(player.health.ToString(), health.healthText.text);
		CollectionAssert.IsEmpty(GameScenes.exceptions);
	}
}
