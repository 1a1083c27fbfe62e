using System;
using System.Collections.Generic;
using System.Linq;
using NUnit.Framework;
using UnityEngine;
using Teltedor;

/// <summary>
/// The story engine as the game drives it: a story read from JSON on its GameObject, its text and
/// options, an option taken, variables set by the game and by the story, an action reaching the
/// handler registered for it, and a peek ahead that changes nothing.
/// </summary>
public class StoryTests
{
	const string kStory = @"{
		""initial"": ""club"",
		""variables"": { ""money"": 0, ""visits"": 0 },
		""stitches"": {
			""club"": { ""content"": [
				""Fogg reads the paper."",
				{ ""if"": { ""func"": ""GreaterThan"", ""params"": [ { ""get"": ""money"" }, 100 ] }, ""then"": "" He is rich."", ""else"": "" He is poor."" },
				{ ""option"": ""Go to the bank"", ""linkPath"": ""bank"" },
				{ ""option"": ""Wait"", ""linkPath"": ""wait"" } ] },
			""bank"": { ""content"": [
				""The clerk counts the notes. "",
				{ ""return"": { ""set"": [ ""money"", 150 ] } },
				{ ""return"": { ""func"": ""Increment"", ""params"": [ ""visits"" ] } },
				{ ""action"": ""StartBankTimer"", ""userInfo"": { ""hours"": 2 } },
				{ ""divert"": ""club"" } ] },
			""wait"": { ""content"": ""Nothing happens."" }
		}
	}";

	/// <summary>
	/// Records what the story tells its observer, as Player does.
	/// </summary>
	class Observer : IStoryVariableObserver
	{
		public readonly Dictionary<string, object> changes = new Dictionary<string, object>();

		public void OnVariableChanged(string variableName, object newValue)
		{
			changes[variableName] = newValue;
		}
	}

	[TearDown]
	public void TearDown()
	{
		EngineLoop.Reset();
	}

	static string Text(StoryChunk chunk)
	{
		return string.Concat(chunk.Content.OfType<string>());
	}

	static Story CreateStory(string json)
	{
		var storyObject = new GameObject("Story");
		storyObject.SetActive(false);
		var story = storyObject.AddComponent<Story>();
		story.mainJSON = new TextAsset(json);
		storyObject.SetActive(true);
		return story;
	}

	[Test]
	public void StoryRunsOptionsVariablesAndActions()
	{
		Story story = CreateStory(kStory);

		var actions = new List<IDictionary<string, object>>();
		story.RegisterForAction("StartBankTimer", arguments => actions.Add(arguments));
		var observer = new Observer();
		story.state.storyVariableObserver = observer;
		story.state.SetVariable("money", 50);

		StoryChunk first = story.ContinueFrom("club");
		Assert.AreEqual("Fogg reads the paper. He is poor.", Text(first));
		CollectionAssert.AreEqual(new[] { "Go to the bank", "Wait" }, first.Options.Select(option => option.title));

		StoryChunk second = story.ContinueFrom(first.Options[0].linkPath);
		StringAssert.StartsWith("The clerk counts the notes. Fogg reads the paper. He is rich.", Text(second));
		Assert.AreEqual(150, Convert.ToInt32(story.state.GetVariable("money")));
		Assert.AreEqual(1, Convert.ToInt32(story.state.GetVariable("visits")));
		Assert.AreEqual(150, Convert.ToInt32(observer.changes["money"]));
		Assert.AreEqual(1, actions.Count);
		Assert.AreEqual(2, Convert.ToInt32(actions[0]["hours"]));

		// A peek shows the text without acting or keeping its changes.
		StoryChunk peek = story.PeekAheadFrom(second.Options[0].linkPath);
		StringAssert.StartsWith("The clerk counts the notes.", Text(peek));
		Assert.AreEqual(1, actions.Count);
		Assert.AreEqual(1, Convert.ToInt32(story.state.GetVariable("visits")));

		Assert.IsFalse(story.IsFinished);
		story.ContinueFrom(second.Options[1].linkPath);
		Assert.IsTrue(story.IsFinished);
	}

	[Test]
	public void LoadedStateTakesBackTheVisitsMadeAfterItsSave()
	{
		Story story = CreateStory(@"{
			""initial"": ""club"",
			""variables"": {},
			""stitches"": { ""club"": { ""content"": { ""sequence"": [ ""First visit."", ""Second visit."" ] } } }
		}");
		var saved = story.state.tokenOfData;
		Assert.AreEqual("First visit.", Text(story.ContinueFrom("club")));
		// The game keeps the logic and drops the chunks when a story section ends.
		story.state.ResetChunksPreservingLogic();

		story.state.LoadFromToken(saved, story);
		Assert.AreEqual("First visit.", Text(story.ContinueFrom("club")));
	}
}
