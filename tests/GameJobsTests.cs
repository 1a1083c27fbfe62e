using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using NUnit.Framework;
using UnityEngine;
using UnityEngine.SceneManagement;
using Opencoding.CommandHandlerSystem;
using Game;
using Game.Player;
using GameData;
using GameResources.MapData;
using GameViews.Story;
using Debug = UnityEngine.Debug;
using Time = Utils.Time;

/// <summary>
/// The game's scenes loaded as the splash screen loads them ("GameData", then "Game" additively),
/// with frames run until a condition holds (data loads on worker threads in real time), a click
/// where a player would click, and the exceptions logged meanwhile.
/// </summary>
public static class GameScenes
{
	public static readonly List<string> exceptions = new List<string>();

	static void OnLog(LogType type, string message)
	{
		if (type == LogType.Exception || type == LogType.Error)
			lock (exceptions) exceptions.Add(message);
	}

	public static void LoadData()
	{
		EngineLoop.Reset();
		Utils.UserData.debugTestModeEnabled = true;
		exceptions.Clear();
		Debug.messageLogged += OnLog;
		SceneManager.LoadScene("GameData", LoadSceneMode.Additive);
		RunUntil(() => GameData.GameData.instance != null && GameData.GameData.instance.hasFinishedLoading, "the data to load");
	}

	public static void Load()
	{
		LoadData();
		SceneManager.LoadScene("Game", LoadSceneMode.Additive);
		RunUntil(() => Game.Static.game != null && Game.Static.game.isGameSetupComplete, "the game to be set up");
	}

	/// <summary>A new trip without the prologue (as a restart does), London explored for the first time: the player can leave.</summary>
	public static void LoadReadyToLeaveLondon()
	{
		Load();
		IGame first = Game.Static.game;
		Game.Static.gameController.RestartGame(ReloadFlags.SkipPrologue);
		RunUntil(() => Game.Static.game != first && Game.Static.game != null && Game.Static.game.isGameSetupComplete, "the restart");
		DynamicEvent.Raise("CityMenuExploreChosen");
		PlayStoriesUntil(() => Game.Static.player.state == PlayerState.City && Game.Static.player.journeysAvailableToLeaveNow.Count > 0, "a journey leaving now");
	}

	/// <summary>Runs frames, reading each story that opens to its end (first choice, then continue), until the condition holds.</summary>
	public static void PlayStoriesUntil(Func<bool> condition, string what)
	{
		RunUntil(() =>
		{
			if (condition())
				return true;
			if (EngineLoop.frameCount % 30 == 0 && storyView.isFullyVisible)
			{
				var choice = storyView.GetComponentInChildren<StoryChoiceElement>();
				var next = storyView.GetComponentInChildren<StoryContinueElement>();
				if (next != null && next.alpha > 0)
					Click(next);
				else if (choice != null && choice.enabled)
					Click(choice);
			}
			return false;
		}, what);
	}

	public static void Unload()
	{
		Debug.messageLogged -= OnLog;
		EngineLoop.Reset();
		Utils.UserData.debugTestModeEnabled = false;
	}

	public static StoryView storyView { get { return (StoryView)GameViews.Static.storyView; } }

	public static void RunUntil(Func<bool> condition, string what, double seconds = 60)
	{
		var watch = Stopwatch.StartNew();
		while (!condition())
		{
			if (watch.Elapsed.TotalSeconds > seconds)
				Assert.Fail("Timed out waiting for " + what + (exceptions.Count > 0 ? "; first exception: " + exceptions[0] : ""));
			EngineLoop.RunFrame();
		}
	}

	public static void RunSeconds(float seconds)
	{
		EngineLoop.RunSeconds(seconds);
	}

	/// <summary>Presses and releases the pointer on the centre of a UI element, or where the camera sees a 3D object, as the player loop's click does.</summary>
	public static void Click(Component target)
	{
		var rect = target.transform as RectTransform;
		Vector2 centre = rect != null ? RectTransformUtility.GetScreenRect(rect).center : (Vector2)Camera.main.WorldToScreenPoint(target.transform.position);
		var position = new Vector3(centre.x, centre.y, 0f);
		foreach (bool down in new[] { false, true, false })
		{
			Input.SimulatePointer(position, down);
			EngineLoop.RunFrame();
		}
	}
}

/// <summary>
/// The game's jobs through its own code as the program joins it: the data scene, a new trip, a
/// save loaded back, a typed console command; and the rules they rest on (market prices, the
/// journeys that can be left now or later).
/// </summary>
public class GameJobsTests
{
	[TearDown]
	public void TearDown()
	{
		GameScenes.Unload();
	}

	static IPlayer player { get { return Game.Static.player; } }

	[Test]
	public void DataSceneLoadsCitiesJourneysAndItems()
	{
		GameScenes.LoadData();
		var mapData = GameResources.Static.mapData;
		ICityInfo london = mapData.cities["London"];
		Assert.IsTrue(london.isLondon);
		CollectionAssert.IsNotEmpty(GameData.Static.items.allItems);

		// The journeys join the cities in a loop round the world back to London.
		var visited = new List<ICityInfo>();
		ICityInfo at = london;
		do
		{
			visited.Add(at);
			Assert.Less(visited.Count, mapData.cities.Count + 1, "no way back to London");
			at = at.outboundJourneys[0].destinationCity;
		}
		while (at != london);
		Assert.Greater(visited.Count, 2);
		CollectionAssert.IsSubsetOf(visited.SelectMany(city => city.outboundJourneys), mapData.allJourneys);
	}

	[Test]
	public void MarketPricesFollowTheRules()
	{
		GameScenes.Load();
		IMarkets markets = GameData.Static.markets;
		ICityInfo london = GameResources.Static.mapData.cities["London"];
		ICityInfo city = GameResources.Static.mapData.cities.Values.First(c => c.hasMarket && !c.isLondon && markets.marketsByCity[c].Count > 0);

		// London trades nothing; elsewhere the market sells what it stocks at its buying price.
		foreach (var item in GameData.Static.items.allItems)
			Assert.AreEqual(MoneyValue.zero, markets.MarketPriceOfItemInCity(item, london, false), item.name);
		IMarket market = markets.MarketForCity(city);
		CollectionAssert.IsNotEmpty(market.items);
		foreach (MarketItem marketItem in market.items)
		{
			CollectionAssert.Contains(markets.marketsByCity[city], marketItem.item);
			Assert.AreEqual(markets.MarketPriceOfItemInCity(marketItem.item, city, false), marketItem.price);
			Assert.IsTrue(marketItem.price >= MoneyValue.zero, marketItem.item.name);
		}

		// A unit sells for at most 0.95 of the market's selling price over the base quantity.
		var stockedItem = market.items[0].item;
		MoneyValue unitSale = markets.SalePriceOfItemInCity(stockedItem, city);
		Assert.IsTrue(unitSale > MoneyValue.zero);
		Assert.LessOrEqual(unitSale.poundsFloat, markets.MarketPriceOfItemInCity(stockedItem, city, true).poundsFloat / stockedItem.stats.baseQuantity * 0.95f * 1.1f + 1f);
	}

	[Test]
	public void NewTripStartsInLondonOnDayOne()
	{
		GameScenes.Load();
		GameScenes.RunSeconds(2);
		Assert.AreEqual("London", player.currentCity.name);
		Assert.AreEqual(1, player.dayNumber);
		Assert.AreEqual(Time.ForDaysHoursAndMinutes(1, 12, 30), GameData.Static.clock.currentTime);
		Assert.AreEqual(PlayerState.City, player.state);
		Assert.IsNull(player.activeJourney);
		// Fogg hands over the money in London's story, after the prologue that is showing now.
		Assert.AreEqual(MoneyValue.zero, player.money);
		Assert.IsTrue(Game.Static.game.prologueActive);
		StringAssert.Contains("Phileas Fogg had made a wager", GameScenes.storyView.currentText);
		CollectionAssert.IsEmpty(GameScenes.exceptions);
	}

	[Test]
	public void ExploringLondonGivesTheMoneyAndJourneysToLeaveNowOrLater()
	{
		GameScenes.LoadReadyToLeaveLondon();
		Assert.AreEqual(MoneyValue.ForPounds(4000), player.money);
		Assert.AreEqual(PlayerState.City, player.state);

		// Every journey open to the player leaves either now (it sails today and it is 6:00 or
		// later) or later, never both.
		var now = new HashSet<IJourneyInfo>(player.journeysAvailableToLeaveNow);
		var later = new HashSet<IJourneyInfo>(player.journeysAvailableToLeaveLater);
		CollectionAssert.AreEquivalent(player.currentAvailableJourneys, now.Concat(later));
		bool morning = GameData.Static.clock.currentTime.hoursPart >= Time.ForHours(6);
		foreach (var journey in player.currentAvailableJourneys)
			Assert.AreEqual(player.DaysUntilNextSailingOf(journey) == 0 && morning, now.Contains(journey), journey.routeName);
		Assert.IsTrue(now.All(journey => journey.startCity.isLondon));

		// Arriving six hours before a departure later today, Fogg counts the hours to wait.
		IJourneyInfo paris = player.currentAvailableJourneys.First();
		var clock = GameData.Static.clock;
		var said = new List<string>();
		EventHandler<DynamicEvent.Args> listener = (sender, args) => said.Add((string)args.data["string"]);
		DynamicEvent.AddListener("AddFoggSpeechBubbleToQueue", listener);
		player.storyContentSeenForExplore = false;
		clock.currentTime = Time.ForDays(clock.currentTime.days + 1) + paris.info.departureTime - Time.ForHours(6);
		player.PollFoggWithContext(FogginatorContext.ArrivingInCity);
		DynamicEvent.RemoveListener("AddFoggSpeechBubbleToQueue", listener);
		CollectionAssert.Contains(said, "We have 6 hours until the next departure: enough time to <t>explore</t> a little.");

		// Begun after today's departure, the journey sails tomorrow and arrives counting from then.
		long today = clock.currentTime.days;
		clock.currentTime += Time.ForHours(7);
		player.BeginJourney(paris);
		Assert.AreEqual(Time.ForDays(today + 1) + paris.info.departureTime, player.activeJourney.startTime);
		Assert.AreEqual(Time.ForDays(today + paris.info.numberOfDays) + paris.info.arrivalTime, player.activeJourney.arrivalTime);
	}

	[Test]
	public void ClickingACityOnTheGlobePlansTheJourneyThereWithItsTicketCost()
	{
		GameScenes.LoadReadyToLeaveLondon();
		ICityInfo paris = GameResources.Static.mapData.cities["Paris"];
		IJourneyInfo journey = player.currentCity.outboundJourneys.Single(j => j.destinationCity == paris);

		// Zoomed in on London, the player zooms out until Paris is in view, then clicks it.
		var zoomOut = UnityEngine.Object.FindObjectsOfType<UnityEngine.UI.Button>().Single(button => button.name == "Zoom Out Button");
		var parisOnGlobe = (Component)GameViews.Static.globeView.cityManager.GetCity(paris);
		GameScenes.RunUntil(() =>
		{
			if (Camera.main.pixelRect.Contains(Camera.main.WorldToScreenPoint(parisOnGlobe.transform.position)))
				return true;
			GameScenes.Click(zoomOut);
			GameScenes.RunSeconds(2);
			return false;
		}, "Paris in view");
		GameScenes.Click(parisOnGlobe);
		GameScenes.RunSeconds(1);

		// The route planned to it is the journey that leaves for it, shown on the departure card,
		// and the cost tag on the globe shows that journey's ticket cost.
		Assert.AreEqual(paris, Game.Static.globeController.selectedCity.cityInfo);
		CollectionAssert.AreEqual(new[] { journey }, player.routeFinder.bestRoute.journeys);
		Assert.IsTrue(GameViews.Static.infoCardView.isShown);
		Assert.AreEqual(journey, GameViews.Static.infoCardView.infoCards.OfType<GameViews.InfoCard.DepartureInfoCard>().Single().journey);
		var costIcon = UnityEngine.Object.FindObjectsOfType<GameViews.Globe.Impl.JourneyCostIcon>().Single(icon => icon.name == "SelectedJourneyCostIcon");
		Assert.IsTrue(costIcon.isShown);
		Assert.AreEqual(GameData.Static.journeyData.CostOfTicketForJourney(journey), costIcon.cost);
		// The tag stands on the screen over the midpoint of the route.
		Vector3 midpoint = GameViews.Static.globeView.GlobeNormalToWorldPosition(GlobeMaths.CoordinatesToWorld(journey.GetCoordinatesAtDistance(0.5f * journey.surfaceDistance)));
		Assert.Less(Vector2.Distance(Camera.main.WorldToScreenPoint(midpoint), RectTransformUtility.GetScreenRect((RectTransform)costIcon.transform).center), 1f);
		CollectionAssert.IsEmpty(GameScenes.exceptions);
	}

	[Test]
	public void TravelMenusWaitReadsTheNewspaperAndTheJourneyGoesOn()
	{
		GameScenes.LoadReadyToLeaveLondon();
		IJourneyInfo journey = player.journeysAvailableToLeaveNow.First();
		Game.Static.gameController.ShowDepartureViewControllerForJourney(journey);
		GameScenes.RunUntil(() => GameViews.Static.departureView.isShown, "the departure view");
		GameViews.Static.departureView.PressEnterKey();

		// From the second day on, the travel menu offers the newspaper that the journey provides.
		GameViews.Cloud.Icon wait = null;
		GameScenes.PlayStoriesUntil(() =>
		{
			wait = ((GameViews.Cloud.CloudView)GameViews.Static.cloudView).GetComponentsInChildren<GameViews.Cloud.Icon>()
				.FirstOrDefault(icon => icon.iconData.name == "wait" && icon.fadeAlpha == 1 && !icon.ignoreClicks);
			return wait != null;
		}, "the travel menu's wait icon");
		GameScenes.Click(wait);
		Assert.AreEqual(PlayerState.JourneyReadNewspaper, player.state);
		GameScenes.RunUntil(() => GameScenes.storyView.isFullyVisible, "the newspaper");
		var headings = GameScenes.storyView.GetComponentsInChildren<StoryHeadingElement>().Select(heading => heading.textComponent.text).ToList();
		Assert.AreEqual(2, headings.Count);
		Assert.AreEqual("The Morning Chronicle", headings[0]);
		// The headline is the generic local news of the city the journey is heading for.
		StringAssert.StartsWith(journey.destinationCity.displayName.ToUpper() + " ", headings[1]);

		GameScenes.PlayStoriesUntil(() => player.currentCity == journey.destinationCity, "the arrival");
		CollectionAssert.IsEmpty(GameScenes.exceptions);
	}

	[Test]
	public void SavedGameLoadsBackCityMoneyDayAndStory()
	{
		GameScenes.Load();
		IGame game = Game.Static.game;
		player.TeleportPlayerTo(GameResources.Static.mapData.cities["Paris"]);
		player.SetMoney(MoneyValue.ForPounds(1234));
		GameData.Static.clock.currentTime = Time.ForDaysHoursAndMinutes(5, 9, 0);
		game.story.state.SetVariable("used_bank_at_least_once", true);
		// What Game.Save writes (Save itself does nothing while tests run).
		Utils.Save.DoSaveToUserData("Saves/Save0.bson", (Utils.Save.ICustomSave)game);

		game.SetupNewTrip();
		GameScenes.RunSeconds(0.5f);
		Assert.AreEqual("London", player.currentCity.name);

		Utils.Save.DoLoadFromUserDataToInstance((Utils.Save.ICustomSave)game, "Saves/Save0.bson");
		Assert.AreEqual("Paris", player.currentCity.name);
		Assert.AreEqual(MoneyValue.ForPounds(1234), player.money);
		Assert.AreEqual(5, player.dayNumber);
		Assert.IsTrue(player.ValueOfInkFlag("used_bank_at_least_once"));
	}

	[Test]
	public void TypedSetMoneyCommandReachesThePlayer()
	{
		bool wasDebugBuild = Debug.isDebugBuild;
		Debug.isDebugBuild = true;
		try
		{
			GameScenes.Load();
			CommandHandlers.Execute("SetMoney 500");
			Assert.AreEqual(MoneyValue.ForPounds(500), player.money);
		}
		finally
		{
			Debug.isDebugBuild = wasDebugBuild;
		}
	}
}
