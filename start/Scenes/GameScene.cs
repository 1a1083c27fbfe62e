using Game;
using Game.Audio;
using GameViews.Globe;
using GameViews.Globe.Impl;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// The "Game" scene: the Game object (session, story, globe control, input, debug console,
/// analytics) with its camera and audio, and the view registry with the globe view.
/// </summary>
public static class GameScene
{
	// Gradient maps the scene holds: the code's own "default" and "cool", and the gradient names
	// the asset data gives cities and continents.
	static readonly string[] kGradientNames = { "default", "cool", "london", "europe", "africa", "asia", "america" };

	public static void Build()
	{
		// The project's Script Execution Order for this scene: the invert-zoom toggle wakes, and finds
		// the globe camera, before the settings subview hides itself with the toggle inside it, so that
		// PlayerPrefsReader can hand the kept inversion to the camera controls on start.
		EngineLoop.SetExecutionOrder(typeof(GameViews.Settings.Impl.InvertCameraZoomToggle), -100);

		// Loads the GameData scene first when the Game scene is opened on its own.
		global::Build.Object("GameDataLoadedCheck", null, typeof(Game.GameDataLoadedCheck));

		// The views are built first, so their registry is enabled before the Game object wakes.
		GameObject views = GameViewsBuilder.Build(null);

		// The custom story classes are registered before the story parses its text (first component).
		GameObject game = global::Build.Object("Game", null, typeof(StoryCustomClassRegister), typeof(Teltedor.Story),
			typeof(Game.Game), typeof(GlobeController), typeof(GlobeControls), typeof(GameController),
			typeof(StoreWrapper), typeof(JourneyRevealController), typeof(GameDebugCommands), typeof(GameInput),
			typeof(KeyboardControls), typeof(Game.UserInput.UserInput), typeof(Strobotnik.GUA.Analytics));
		game.GetComponent<Teltedor.Story>().mainJSON = Resources.Load<TextAsset>("story");
		game.GetComponent<Game.Game>().playerPrefab = global::Build.Prefab("Player", typeof(Game.Player.Player)).transform;

		Camera camera = BuildCamera(game.transform);
		GlobeView globeView = BuildGlobeView(views.transform, camera);
		camera.GetComponent<GlobeCamera>()._globeView = new IGlobeViewContainer { Result = globeView };

		var globeController = game.GetComponent<GlobeController>();
		globeController._globeView = new IGlobeViewContainer { Result = globeView };
		globeController.globe = globeView.transform.Find("3D/Earth").gameObject;
		globeController.cursorPrefab = BuildCursorPrefab();

		BuildAudio(game.transform);

		// The UI cameras the views find by name (market hit tests, cameras left out of screenshots).
		foreach (string name in new[] { "UI Camera", "UI Camera - NonScreenshot", "UI Camera - FadeOutAndFullScreenQuestion" })
			global::Build.Object(name, null, typeof(Camera));

		// The scene's one EventSystem (the splash scene has none).
		global::Build.Object("EventSystem", null, typeof(EventSystem));
	}

	static Camera BuildCamera(Transform game)
	{
		GameObject cameraObject = global::Build.Object("GlobeCamera", game, typeof(Camera), typeof(CameraListener), typeof(GlobeCamera), typeof(GlobeCameraControls));
		cameraObject.tag = "MainCamera";
		// The camera comes down to 0.04 above the globe's surface (radius 1) when zoomed on a city.
		cameraObject.GetComponent<Camera>().nearClipPlane = 0.01f;
		cameraObject.GetComponent<GlobeCamera>()._cameraListener = new ICameraListenerContainer { Result = cameraObject.GetComponent<CameraListener>() };
		return cameraObject.GetComponent<Camera>();
	}

	static CursorRing BuildCursorPrefab()
	{
		GameObject cursor = global::Build.Prefab("CursorRing", typeof(CursorRing));
		global::Build.Object("Ring", cursor.transform, typeof(SpriteRenderer));
		return cursor.GetComponent<CursorRing>();
	}

	// GlobeView: "3D" (Cities, Journeys, Multiplayer, Player, Earth), "UICanvas", the stars, sun and moon.
	public static GlobeView BuildGlobeView(Transform views, Camera camera)
	{
		GameObject globe = global::Build.Object("GlobeView", views, typeof(GlobeView));
		GameObject threeD = global::Build.Object("3D", globe.transform);

		GameObject uiCanvas = global::Build.Object("UICanvas", globe.transform, typeof(RectTransform), typeof(Canvas), typeof(Animator));
		var canvas = uiCanvas.GetComponent<Canvas>();
		canvas.renderMode = RenderMode.ScreenSpaceCamera;
		canvas.worldCamera = camera;
		canvas.planeDistance = 1f;

		GameObject earth = global::Build.Object("Earth", threeD.transform, typeof(SphereCollider), typeof(GradientMap));
		earth.GetComponent<SphereCollider>().radius = 1f;
		var gradientMap = earth.GetComponent<GradientMap>();
		gradientMap.baseGradientMaps = new GradientMap.GradientMapEntry[kGradientNames.Length];
		for (int i = 0; i < kGradientNames.Length; i++)
			gradientMap.baseGradientMaps[i] = new GradientMap.GradientMapEntry { name = kGradientNames[i], gradientMap = Texture2D.Placeholder(kGradientNames[i]) };
		gradientMap.prioritisedLayerUsageNames = new[] { "RegionBase", "RegionBlend", "CustomExternal" };

		GameObject cities = global::Build.Object("Cities", threeD.transform, typeof(CityManager));
		cities.GetComponent<CityManager>().cityPrefab = BuildCityPrefab().transform;

		GameObject journeys = global::Build.Object("Journeys", threeD.transform, typeof(GameData.Journeys.Impl.CustomJourneyManager), typeof(JourneyManager));
		var journeyManager = journeys.GetComponent<JourneyManager>();
		journeyManager.journeyPrefab = BuildJourneyPrefab().transform;
		journeyManager.journeyCostIconPrefab = BuildJourneyCostIconPrefab();
		journeyManager.earthTransform = earth.transform;

		GameObject multiplayer = global::Build.Object("Multiplayer", threeD.transform, typeof(IncidentDisplayTrigger), typeof(GhostsView), typeof(MultiplayerManager));
		var incidents = multiplayer.GetComponent<IncidentDisplayTrigger>();
		incidents.uiCanvas = uiCanvas;
		incidents.earthTransform = earth.transform;
		incidents.incidentViewPrefab = BuildIncidentViewPrefab();
		var ghosts = multiplayer.GetComponent<GhostsView>();
		ghosts.uiCanvas = uiCanvas;
		ghosts.earthTransform = earth.transform;
		ghosts.ghostViewPrefab = BuildGhostViewPrefab();

		GameObject player = global::Build.Object("Player", threeD.transform, typeof(PlayerDot));
		global::Build.Object("Dot", player.transform, typeof(SpriteRenderer));
		var playerDot = player.GetComponent<PlayerDot>();
		playerDot.transportIconPrefab = BuildTransportIconPrefab();
		playerDot.transportIconCanvas = canvas;

		GameObject stars = global::Build.Object("StarField", globe.transform, typeof(StarField));
		global::Build.Object("Particle System", stars.transform, typeof(ParticleSystem));
		global::Build.Object("Sun", globe.transform, typeof(SpriteRenderer), typeof(SunOrMoon));
		GameObject moon = global::Build.Object("Moon", globe.transform, typeof(SpriteRenderer), typeof(SunOrMoon));
		moon.GetComponent<SunOrMoon>().applyMoonAlpha = true;
		moon.GetComponent<SunOrMoon>().timeOfDayProportionOffset = 0.5f;

		return globe.GetComponent<GlobeView>();
	}

	// City: "Dot" (CityDot) and "CityImage" (CityLandmarkImage over WithAspectOffset/WithPivotOffset/WithCustomOffset,
	// with their offset updaters).
	static GameObject BuildCityPrefab()
	{
		GameObject city = global::Build.Prefab("City", typeof(City));
		global::Build.Object("Dot", city.transform, typeof(SpriteRenderer), typeof(CityDot));
		GameObject image = global::Build.Object("CityImage", city.transform, typeof(Animator), typeof(CityLandmarkImage), typeof(AnimatedLandmarkDraw));
		global::Build.ShowHideAnimator(image);
		GameObject aspect = global::Build.Object("WithAspectOffset", image.transform, typeof(CityImageAspectOffsetUpdater));
		aspect.GetComponent<CityImageAspectOffsetUpdater>().city = city.GetComponent<City>();
		GameObject pivot = global::Build.Object("WithPivotOffset", aspect.transform, typeof(CityImagePivotOffsetUpdater));
		global::Build.Object("WithCustomOffset", pivot.transform, typeof(SpriteRenderer));
		city.GetComponent<City>().cityTextPrefab = BuildCityTextPrefab();
		return city;
	}

	/// <summary>
	/// Stands in for the landmark's animation clips: the image is drawn while the animator's show/hide
	/// state is anything but Hidden.
	/// </summary>
	public class AnimatedLandmarkDraw : MonoBehaviour
	{
		static readonly int kHidden = Animator.StringToHash("Hidden");

		void LateUpdate()
		{
			GetComponent<CityLandmarkImage>().internalDrawLandmark = GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).shortNameHash != kHidden;
		}
	}

	// City label: a world-space canvas with the name and info texts.
	static CityText BuildCityTextPrefab()
	{
		GameObject text = global::Build.Prefab("CityText", typeof(CityText));
		GameObject canvas = global::Build.Object("Canvas", text.transform, typeof(RectTransform), typeof(Canvas));
		canvas.GetComponent<Canvas>().renderMode = RenderMode.WorldSpace;
		var cityText = text.GetComponent<CityText>();
		global::Build.Set(cityText, "_textCanvas", canvas.GetComponent<Canvas>());
		// Labels only: clicks go through them to the globe.
		TextMeshProUGUI nameText = global::Build.Text("Name", canvas.transform);
		TextMeshProUGUI infoText = global::Build.Text("Info", canvas.transform);
		nameText.raycastTarget = infoText.raycastTarget = false;
		global::Build.Set(cityText, "_nameText", nameText);
		global::Build.Set(cityText, "_infoText", infoText);
		return cityText;
	}

	static GameObject BuildJourneyPrefab()
	{
		GameObject journey = global::Build.Prefab("Journey", typeof(MeshFilter), typeof(MeshRenderer), typeof(Journey));
		journey.GetComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Journey"));
		return journey;
	}

	static JourneyCostIcon BuildJourneyCostIconPrefab()
	{
		GameObject icon = global::Build.Prefab("JourneyCostIcon", typeof(RectTransform), typeof(Image), typeof(CanvasGroup), typeof(JourneyCostIcon));
		global::Build.Text("CostText", icon.transform);
		return icon.GetComponent<JourneyCostIcon>();
	}

	static TransportIcon BuildTransportIconPrefab()
	{
		// The animator's "Show" fades the canvas group, and the icon deactivates itself once faded out.
		GameObject icon = global::Build.Prefab("TransportIcon", typeof(RectTransform), typeof(Image), typeof(Button), typeof(Animator),
			typeof(CanvasGroup), typeof(GameViewsBuilder.AnimatedCanvasGroupAlpha), typeof(TransportIcon));
		global::Build.ShowHideAnimator(icon);
		((RectTransform)icon.transform).sizeDelta = new Vector2(40, 40);
		global::Build.UI("TransportImage", icon.transform, typeof(Image));
		var transportIcon = icon.GetComponent<TransportIcon>();
		icon.GetComponent<Button>().onClick.AddListener(transportIcon.OnClicked);
		return transportIcon;
	}

	// Ghost group icon: a stalk line and a camera-facing canvas with the icon, transport and count.
	static GhostView BuildGhostViewPrefab()
	{
		GameObject ghost = global::Build.Prefab("GhostView", typeof(GhostView));
		GameObject stalk = global::Build.Object("Stalk", ghost.transform, typeof(LineRendererGL));
		GameObject canvas = global::Build.Object("Canvas", ghost.transform, typeof(RectTransform), typeof(Canvas), typeof(CanvasGroup));
		canvas.GetComponent<Canvas>().renderMode = RenderMode.WorldSpace;
		GameObject icon = global::Build.UI("Icon", canvas.transform, new Vector2(40, 40), typeof(Image), typeof(Button), typeof(Animator));
		GameObject transport = global::Build.UI("TransportImage", icon.transform, typeof(Image));
		TextMeshProUGUI count = global::Build.Text("NumPlayers", icon.transform);
		var ghostView = ghost.GetComponent<GhostView>();
		icon.GetComponent<Button>().onClick.AddListener(ghostView.OnClick);
		global::Build.Set(ghostView, "_stalkLine", stalk.GetComponent<LineRendererGL>());
		global::Build.Set(ghostView, "_mainIconTransform", icon.transform);
		global::Build.Set(ghostView, "_backgroundImage", icon.GetComponent<Image>());
		global::Build.Set(ghostView, "_transportIconImage", transport.GetComponent<Image>());
		global::Build.Set(ghostView, "_numPlayersText", count);
		global::Build.Set(ghostView, "_iconAnimator", icon.GetComponent<Animator>());
		global::Build.Set(ghostView, "_button", icon.GetComponent<Button>());
		global::Build.Set(ghostView, "_canvasGroup", canvas.GetComponent<CanvasGroup>());
		global::Build.Set(ghostView, "_canvas", canvas.GetComponent<Canvas>());
		return ghostView;
	}

	// Incident bubble: a camera-facing canvas with transport, day and text; its animation plays once.
	static GlobeIncidentView BuildIncidentViewPrefab()
	{
		GameObject incident = global::Build.Prefab("GlobeIncidentView", typeof(Animator), typeof(GlobeIncidentView));
		incident.GetComponent<Animator>().AddState("Show", 6f, false);
		GameObject canvas = global::Build.Object("Canvas", incident.transform, typeof(RectTransform), typeof(Canvas), typeof(CanvasGroup));
		canvas.GetComponent<Canvas>().renderMode = RenderMode.WorldSpace;
		GameObject transport = global::Build.UI("TransportImage", canvas.transform, typeof(Image));
		var view = incident.GetComponent<GlobeIncidentView>();
		global::Build.Set(view, "_transportImage", transport.GetComponent<Image>());
		global::Build.Set(view, "_dayText", global::Build.Text("Day", canvas.transform));
		global::Build.Set(view, "_incidentText", global::Build.Text("Text", canvas.transform));
		global::Build.Set(view, "_animator", incident.GetComponent<Animator>());
		global::Build.Set(view, "_canvasGroup", canvas.GetComponent<CanvasGroup>());
		global::Build.Set(view, "_canvas", canvas.GetComponent<Canvas>());
		return view;
	}

	// Audio: Music, Audioscapes, Stings and SFX under GameAudio.
	static void BuildAudio(Transform game)
	{
		GameObject audio = global::Build.Object("Audio", game, typeof(GameAudio));

		GameObject music = global::Build.Object("Music", audio.transform, typeof(MusicController));
		var musicController = music.GetComponent<MusicController>();
		musicController.mainThemeMusicClip = AudioClip.Placeholder("MainTheme", 180f);
		musicController.epilogueWinMusicClip = AudioClip.Placeholder("EpilogueWin", 60f);
		musicController.epilogueLoseMusicClip = AudioClip.Placeholder("EpilogueLose", 60f);
		musicController.musicPlayers = global::Build.Object("MusicPlayers", music.transform);
		musicController.audioSourcePrefab = global::Build.Prefab("FadingAudioPlayer", typeof(AudioSource), typeof(FadingAudioPlayer))
			.GetComponent<FadingAudioPlayer>();

		GameObject audioscapes = global::Build.Object("Audioscapes", audio.transform, typeof(AudioscapeController));
		var element = global::Build.Prefab("AudioscapeElementInstance", typeof(AudioSource), typeof(FadingAudioPlayer), typeof(AudioscapeElementInstance));
		var instance = global::Build.Prefab("AudioscapeInstance", typeof(AudioscapeInstance)).GetComponent<AudioscapeInstance>();
		instance.audioscapeElementInstancePrefab = element.GetComponent<AudioscapeElementInstance>();
		audioscapes.GetComponent<AudioscapeController>().audioscapeInstancePrefab = instance;

		global::Build.Object("Stings", audio.transform, typeof(AudioSource), typeof(StingController));

		GameObject sfx = global::Build.Object("SFX", audio.transform, typeof(SFXController));
		var sfxController = sfx.GetComponent<SFXController>();
		sfxController.coinsCheap = new[] { AudioClip.Placeholder("CoinsCheap") };
		sfxController.coinsAverage = new[] { AudioClip.Placeholder("CoinsAverage") };
		sfxController.coinsExpensive = new[] { AudioClip.Placeholder("CoinsExpensive") };
		sfxController.newspaper = new[] { AudioClip.Placeholder("Newspaper") };
		sfxController.clockAdvanceTime = AudioClip.Placeholder("ClockAdvanceTime");
		sfxController.pickUpMarketItem = AudioClip.Placeholder("PickUpMarketItem");
		sfxController.dropMarketItem = AudioClip.Placeholder("DropMarketItem");
		sfxController.uiClickSFX = AudioClip.Placeholder("UIClick");
		sfxController.uiCommitSFX = AudioClip.Placeholder("UICommit");
		sfxController.clickCitySFX = AudioClip.Placeholder("ClickCity");
		sfxController.openCaseSFX = AudioClip.Placeholder("OpenCase");
		sfxController.closeCaseSFX = AudioClip.Placeholder("CloseCase");
	}
}
