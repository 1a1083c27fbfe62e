/*
 * Debug console commands that drive the game: resets, reloads, time control, teleporting,
 * exploring, health, money, story variables, store stats and achievements, debug views and user
 * data. Awake registers the handlers only in debug builds, and most commands also check
 * Debug.isDebugBuild themselves. State is reached through static properties that read the global
 * Static holders on every access, so commands always act on the current game instance. Several
 * commands that change player or story state call DisableMultiplayerUploads first.
 */
using UnityEngine;
using Opencoding.Console;
using System;
using System.Linq;
using System.Collections.Generic;

using Game;
using GameViews;
using GameData;
using Utils.Debug.Views;
using GameResources;
using GameResources.MapData;

using Opencoding.CommandHandlerSystem;

/// <summary>
/// Container for game specific commands
/// </summary>
public class GameDebugCommands : MonoBehaviour
{
	[CommandHandlerAttribute]
	public void ResetGame()
	{
		// User data is cleared before the reload is issued with a reset random seed.
		if(Debug.isDebugBuild && game != null)
		{
			Utils.UserData.Reset();
            game.Reload(Game.ReloadFlags.ResetRandomSeed);
		}
	}

	[CommandHandlerAttribute]
	public void ResetPlayerPrefs()
	{
		// Deletes every PlayerPrefs key, not only the game's own.
		if(Debug.isDebugBuild)
			PlayerPrefs.DeleteAll();
	}

	[CommandHandlerAttribute]
    public void RestartGame()
    {
        // Unlike ResetGame, this keeps user data and moves to the next random seed.
        if (Debug.isDebugBuild && game != null)
            game.Restart(Game.ReloadFlags.IncrementRandomSeed);
    }
	
	[CommandHandlerAttribute]
    public void RestartGameSkipIntro()
	{
		// The flags are combined bitwise, so the restart both skips the prologue and increments
		// the seed.
		if (Debug.isDebugBuild && game != null)
            game.Restart(Game.ReloadFlags.SkipPrologue | Game.ReloadFlags.IncrementRandomSeed);
	}
	
	[CommandHandlerAttribute]
	public void UseFixedGameSeedIndex(int seedIndex)
	{
        // The index is stored on the random service as given. No range check is made here.
        if (Debug.isDebugBuild)
		    gameRandom.debugFixedSeedIndex = seedIndex;
	}

	[CommandHandlerAttribute]
    public void Reload()
    {
		// Passing 0 reloads with no ReloadFlags set.
		if(Debug.isDebugBuild)
			game.Reload(0);
    }
	
	[CommandHandlerAttribute]
    public void SaveGame()
	{
		if(Debug.isDebugBuild)
			game.Save();
	}
	
	[CommandHandlerAttribute]
	public void RevertToPreviousSave()
	{
		if(Debug.isDebugBuild && game != null)
		{
			// The save is reverted first so that the reload which follows reads the reverted
			// state.
			game.RevertSave();
			game.Reload(0);
		}
	}
	
	[CommandHandlerAttribute]
	void InjectParseFeedbackSave(string saveRefId)
	{
		// Null or empty ids are ignored. This command has no debug-build check of its own and
		// relies on registration happening only in debug builds.
		if(!String.IsNullOrEmpty(saveRefId))
		{
			game.InjectFeedbackUploadedSave(saveRefId);
		}
	}
	
	[CommandHandlerAttribute]
	void InjectParseFailedLoadSave(string saveRefId)
	{
		if(!String.IsNullOrEmpty(saveRefId))
		{
			game.InjectFailedLoadUploadedSave(saveRefId);
		}
	}
	
	[CommandHandlerAttribute]
	public void ListCities()
    {
		if(Debug.isDebugBuild)
		{
	        var citiesString = String.Join(",", teleportCityNames.ToArray());
		}
	}
	
	[CommandHandlerAttribute]
    public void ExploreCity(string cityName)
    {
		// The name must exactly match a non-fake city name, including case, unlike TeleportTo.
		if(Debug.isDebugBuild && player != null && teleportCityNames.Contains(cityName))
		{
			DisableMultiplayerUploads();
			
			// The list is read, changed and assigned back, so the player's setter runs with the
			// new contents.
			var explored = player.exploredCityNames;
	        explored.Add(cityName);
	        player.exploredCityNames = explored;
	
	        // Exploring the city the player is in also marks its story content as seen and raises
	        // the event.
	        if(player != null && player.currentCity != null && player.currentCity.name == cityName)
			{
	            player.storyContentSeenForExplore = true;
	            DynamicEvent.Raise("PlayerExploredCurrentCity");
	        }
	        // Journeys are revealed at once, without waiting for the reveal animation.
	        globeController.journeyRevealController.RevealVisibleJourneysImmediately();
		}
	}
	
	[CommandHandlerAttribute]
	public void ExploreCurrentCity()
    {
		if(Debug.isDebugBuild && player != null)
		{
            // If the player is between cities, the active journey's destination is explored
            // instead. With neither, nothing happens.
            if(player.currentCity != null)
			{
                var currentCityName = player.currentCity.name;
                ExploreCity(currentCityName);
            }
			else if(player.activeJourney != null)
			{
                var destinationCityName = player.activeJourney.destinationCity.name;
                ExploreCity(destinationCityName);
            } 
		}
	}
	
	[CommandHandlerAttribute]
	public void ExploreAllCities()
    {
		if(Debug.isDebugBuild)
		{
			// All non-fake names replace the explored list. ExploreCurrentCity then runs the
			// current-city handling that ExploreCity provides.
			player.exploredCityNames = this.teleportCityNames;
            this.ExploreCurrentCity();
            globeController.journeyRevealController.RevealVisibleJourneysImmediately();
		}
	}
	
	[CommandHandlerAttribute]
	public void TeleportTo(string cityName)
    {
		if(Debug.isDebugBuild && !String.IsNullOrEmpty(cityName))
		{
			// Finds the canonical spelling by comparing case-insensitively. If nothing matches,
			// the raw input is used for the lookup.
			foreach(var name in teleportCityNames)
			{
	            if(name.ToLower() == cityName.ToLower())
				{
	                cityName = name;
	                break;
	            }
	        }
	        var location = mapData.cities.GetOrDefault(cityName);
	        // An unknown name produces no teleport and leaves uploads enabled.
	        if(location != null)
			{
				DisableMultiplayerUploads();
	            game.player.TeleportPlayerTo(location);
	        }
		}
	}
	
	[CommandHandlerAttribute]
    public void PauseTime()
	{
		if (Debug.isDebugBuild)
			clock.PauseTime(ClockLayer.DebugPause);
	}

	[CommandHandlerAttribute]
    public void ResumeTime()
	{
		if (Debug.isDebugBuild)
			clock.CancelTimeCommandForLayer(ClockLayer.DebugPause);
	}

	[CommandHandlerAttribute]
    public void SkipHour()
	{
		if (Debug.isDebugBuild)
			player.TrySkipHour();
	}

	[CommandHandlerAttribute]
    public void SkipDay()
	{
		if (Debug.isDebugBuild)
			clock.PassTimeUntilGameTime(clock.currentTime + Utils.Time.ForDays(1), 0.03f, ClockLayer.ClockTapSkip);
	}
	
	[CommandHandlerAttribute]
    public void SetDay(int day)
	{
		if (Debug.isDebugBuild)
			clock.currentTime = Utils.Time.ForDays(day);
	}

	[CommandHandlerAttribute]
    public void PassTimeToDay(int day)
	{
		if (Debug.isDebugBuild)
			clock.PassTimeUntilGameTime(Utils.Time.ForDays(day), 0.001f, ClockLayer.ClockTapSkip);
	}
	
	[CommandHandlerAttribute]
    public void RefillHealth()
	{
		if (Debug.isDebugBuild)
            SetHealth(100);
	}
	
	[CommandHandlerAttribute]
    public void SetHealth(int health)
	{
		if (Debug.isDebugBuild)
		{
			DisableMultiplayerUploads();
            player.health = health;
        }
	}

	[CommandHandlerAttribute]
    public void RefillMoney()
	{
		if (Debug.isDebugBuild)
			SetMoney(4000);
	}
	
	[CommandHandlerAttribute]
    public void SetMoney(int pounds)
	{
		if (Debug.isDebugBuild)
			player.SetMoney(GameData.MoneyValue.ForPounds(pounds));
	}
	
	[CommandHandlerAttribute]
    public void FastStory()
	{
		if (Debug.isDebugBuild)
			GameViews.GameViews.instance.storyView.EnableDebugFastMode();
	}

	[CommandHandlerAttribute]
    public void SetStoryVariable(string variableName, string value)
	{
		if (Debug.isDebugBuild && !String.IsNullOrEmpty(variableName))
		{
			// The text is parsed into int, float or bool. Unparseable text leaves the story and
			// uploads unchanged.
			object storyValue = VariableValueToObject(value);
			if (storyValue != null)
			{
				DisableMultiplayerUploads();
				story.state.SetVariable(variableName, storyValue);
			}
		}
	}

	[CommandHandlerAttribute]
	public void GetStoryVariable(string variableName)
	{
		if (Debug.isDebugBuild && !String.IsNullOrEmpty(variableName))
		{
			story.state.GetVariable(variableName);
		}
	}

	[CommandHandlerAttribute]
	public void SetGlobeGradient(string gradientName)
	{
		if (Debug.isDebugBuild && gradientName != null)
		{
			// The game is read straight from Game.Static here, with the gradient shown over 1
			// second.
			Game.Static.game.globeController.ShowGradientNamed(gradientName, 1f);
		}
	}

	[CommandHandlerAttribute]
	public void HasStoreAchievement(string achievementName)
	{
		if (Debug.isDebugBuild)
			if (!String.IsNullOrEmpty(achievementName)) {
				store.GetAchievement(achievementName);
			}
	}

	[CommandHandlerAttribute]
	public void GiveStoreAchievement(string achievementName)
	{
		if (Debug.isDebugBuild)
			if (!String.IsNullOrEmpty(achievementName)) {
				// store is null whenever there is no game instance.
				store.GiveAchievement(achievementName);
			}
	}

	[CommandHandlerAttribute]
	public void ClearStoreAchievement(string achievementName)
	{
		if (Debug.isDebugBuild)
			if (!String.IsNullOrEmpty(achievementName)) {
				store.ClearAchievement(achievementName);
			}
	}

	[CommandHandlerAttribute]
	public void GetStoreStatInt(string statName)
	{
		if (!String.IsNullOrEmpty(statName)) {
			var outValue = 0;
			store.GetStat(statName, out outValue);
		}
	}

	[CommandHandlerAttribute]
	public void SetStoreStatInt(string statName, int value)
	{
		if (Debug.isDebugBuild)
			if (!String.IsNullOrEmpty(statName)) {
				store.SetStat(statName, value);
			}
	}

	[CommandHandlerAttribute]
	public void GetStoreStatFloat(string statName)
	{
		if (!String.IsNullOrEmpty(statName)) {
			var outValue = 0f;
			store.GetStat(statName, out outValue);
		}
	}

	[CommandHandlerAttribute]
	public void SetStoreStatFloat(string statName, float value)
	{
		if (Debug.isDebugBuild)
			if (!String.IsNullOrEmpty(statName)) {
				store.SetStat(statName, value);
			}
	}

	[CommandHandlerAttribute]
	public void ClearStoreStatsAndAchievements()
	{
		if (Debug.isDebugBuild) {
			store.ClearStatsAndAchievements();
		}
	}

	[CommandHandlerAttribute]
	public void ShowDebugView(string viewName)
	{
		if (Debug.isDebugBuild)
			debugViewController.ShowDebugView(viewName);
	}
	
	[CommandHandlerAttribute]
	public void HideDebugView()
	{
		if (Debug.isDebugBuild)
			debugViewController.HideDebugView();
	}
	
	[CommandHandlerAttribute]
	public void RemoveUserDataEntry(string path)
	{
		// Only existing paths are removed.
		if (Debug.isDebugBuild && !String.IsNullOrEmpty(path) && Utils.UserData.Exists(path)) {
			Utils.UserData.RemoveEntry(path);
		}
	}
	
	[CommandHandlerAttribute]
	public void RemoveUserDataEntriesMatching(string pathRegex)
	{
		if (Debug.isDebugBuild && !String.IsNullOrEmpty(pathRegex))
		{
			// The pattern is treated as a regular expression. All matching entries are gathered
			// first and then removed one by one.
			var entries = Utils.UserData.EntriesMatching(pathRegex);
			foreach (var entry in entries) {
				Utils.UserData.RemoveEntry(entry);
			}
		}
	}
	
	//------------------------------------------------------------------------

	object VariableValueToObject(string value)
	{
		// Tries int, then float, then bool, so whole numbers stay ints. For example, "5" gives 5,
		// "5.5" gives 5.5f, "true" gives true and "abc" gives null. Float parsing follows the
		// current culture.
		if (value != null)
		{
			var outInt = 0;
			if (Int32.TryParse(value, out outInt))
				return outInt;

			float outFloat = 0;
			if (Single.TryParse(value, out outFloat))
				return outFloat;

			bool outBool = false;
			if (Boolean.TryParse(value, out outBool))
				return outBool;

			// no corresponding string?
			return null;
		}
		return null;
	}

	void DisableMultiplayerUploads()
	{
		game.DisableMultiplayerUploads();
	}

	void Awake()
	{
		// Registration happens only in debug builds, so release builds expose none of these
		// commands. OnDestroy mirrors this check.
		if (Debug.isDebugBuild)
			CommandHandlers.RegisterCommandHandlers(this);
	}
	
	void OnDestroy()
	{
		if (Debug.isDebugBuild)
			CommandHandlers.UnregisterCommandHandlers(this);
	}

	IList<string> teleportCityNames
	{
		get
		{
	        // Builds a new, sorted list of non-fake city names on every access. ExploreCity and
	        // TeleportTo rebuild it on each call.
	        var names = new List<string>();
	        foreach(var city in mapData.cities.Values)
			{
	            if(!city.isFakeCity)
	                names.Add(city.name);
	        }
	        names.Sort();
	        return names;
	    }
	}
	
	static Game.IGame game { get { return Game.Static.game; } }
	static Game.Player.IPlayer player { get { return Game.Static.player; } }
	static IMapData mapData { get { return GameResources.Static.mapData; } }
	static IDebugViewController debugViewController { get { return GameViews.Static.debugViewController; } }
	
	static IGameRandom gameRandom { get { return GameData.Static.random; } }
	/// <summary>
	/// story, store and globeController are null when there is no game, and callers dereference
	/// them directly.
	/// </summary>
	static Teltedor.Story story { get { return game != null ? game.story : null; } }
	static IMutableClock clock { get { return GameData.Static.clock; } }
	static StoreWrapper store { get { return game != null ? game.store : null; } }
	static GlobeController globeController { get { return game != null ? game.globeController : null; } }
}
