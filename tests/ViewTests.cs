using System;
using System.Collections.Generic;
using System.Linq;
using NUnit.Framework;
using UnityEngine;
using UnityEngine.UI;
using Game.Player;
using GameResources.MapData;
using GameViews;
using GameViews.Converse;
using GameViews.Departure;
using GameViews.Story;

/// <summary>
/// The views the game drives, in the loaded game, clicked where a player clicks: the story view
/// from a knot to its end, the departure view's embark, a conversation to its exit; and the
/// show/hide state machine most views rest on.
/// </summary>
public class ViewTests
{
	readonly List<string> _events = new List<string>();
	readonly List<KeyValuePair<string, EventHandler<DynamicEvent.Args>>> _listeners = new List<KeyValuePair<string, EventHandler<DynamicEvent.Args>>>();

	void Listen(string eventName)
	{
		EventHandler<DynamicEvent.Args> listener = (source, args) => _events.Add(eventName);
		DynamicEvent.AddListener(eventName, listener);
		_listeners.Add(new KeyValuePair<string, EventHandler<DynamicEvent.Args>>(eventName, listener));
	}

	[TearDown]
	public void TearDown()
	{
		foreach (var listener in _listeners)
			DynamicEvent.RemoveListener(listener.Key, listener.Value);
		_listeners.Clear();
		_events.Clear();
		GameScenes.Unload();
	}

	static IPlayer player { get { return Game.Static.player; } }

	[Test]
	public void StoryViewPlaysTheProloguesChoiceToItsEnd()
	{
		Listen("StoryViewDidFinishStorySection");
		Listen("StoryViewDidComplete");
		GameScenes.Load();
		StoryView view = GameScenes.storyView;
		GameScenes.RunUntil(() => view.isFullyVisible && view.GetComponentsInChildren<StoryChoiceElement>().Length == 2, "the prologue's choices");
		StringAssert.StartsWith("It was the evening of the second of October", view.currentText);
		StringAssert.EndsWith("\n Pack the bags\n Ask about the wager", view.currentText);
		CollectionAssert.IsEmpty(_events);

		// The second choice diverts through "wager" to "pack", where the section ends.
		GameScenes.RunSeconds(4);
		GameScenes.Click(view.GetComponentsInChildren<StoryChoiceElement>()[1]);
		StringAssert.Contains("Twenty thousand pounds, he said", view.currentText);
		StringAssert.EndsWith("a great deal of money.", view.currentText);
		CollectionAssert.AreEqual(new[] { "StoryViewDidFinishStorySection" }, _events);

		StoryContinueElement next = view.GetComponentInChildren<StoryContinueElement>();
		GameScenes.RunUntil(() => next.alpha > 0, "the continue button");
		GameScenes.Click(next);
		CollectionAssert.AreEqual(new[] { "StoryViewDidFinishStorySection", "StoryViewDidComplete" }, _events);
		// The game hides the view and goes on with the prologue's descent to London.
		GameScenes.RunUntil(() => view.isFullyHidden && !view.hasStory, "the story view to close");
		GameScenes.RunUntil(() => !Game.Static.game.prologueActive, "the prologue to end");
	}

	[Test]
	public void DepartureViewsEmbarkBeginsTheJourney()
	{
		Listen("DepartureViewControllerRequestedClose");
		GameScenes.LoadReadyToLeaveLondon();
		IJourneyInfo journey = player.journeysAvailableToLeaveNow.First();
		var cost = GameData.Static.journeyData.CostOfTicketForJourney(journey);
		var money = player.money;

		// The info card's embark asks for the departure view of that journey.
		DynamicEvent.Raise("InfoCardChoseEmbarkOnJourney", new Dictionary<string, object> { { "journey", journey } });
		var view = (DepartureView)GameViews.Static.departureView;
		GameScenes.RunUntil(() => view.isFullyVisible, "the departure view");
		Assert.AreEqual(journey.destinationCity.displayName.ToUpper(), view.titleText.text);
		Assert.IsTrue(view.embarkButton.interactable);

		GameScenes.Click(view.embarkButton);
		Assert.AreEqual(PlayerState.Travelling, player.state);
		Assert.AreSame(journey, player.activeJourney.journey);
		Assert.IsNull(player.currentCity);
		Assert.AreEqual(money - cost, player.money);
		CollectionAssert.AreEqual(new[] { "DepartureViewControllerRequestedClose" }, _events);
		GameScenes.RunUntil(() => view.isFullyHidden, "the departure view to close");

		// A story on the way that delays the arrival by an hour keeps its day.
		var arrival = player.activeJourney.arrivalTime;
		Game.Static.game.story.TriggerAction("ChangeArrivalTime", new Dictionary<string, object> { { "by", 1 } });
		Assert.AreEqual(arrival + Utils.Time.ForHours(1), player.activeJourney.arrivalTime);
	}

	[Test]
	public void ConversationOnAJourneyRunsToItsExit()
	{
		Listen("ConverseViewControllerRequestedExit");
		GameScenes.LoadReadyToLeaveLondon();
		IJourneyInfo journey = player.journeysAvailableToLeaveNow.First();
		Game.Static.gameController.ShowDepartureViewControllerForJourney(journey);
		GameScenes.RunUntil(() => GameViews.Static.departureView.isShown, "the departure view");
		GameViews.Static.departureView.PressEnterKey();
		Assert.AreEqual(PlayerState.Travelling, player.state);

		// The travel menu's converse: a character on the journey, or Fogg.
		DynamicEvent.Raise("TravelMenuConverseChosen");
		var view = (ConversationView)GameViews.Static.converseView;
		GameScenes.RunUntil(() => view.isFullyVisible, "the conversation view");
		Assert.AreEqual(PlayerState.Conversation, player.state);
		Assert.AreEqual(view.characterName, view.characterNameText.text);

		GameScenes.Click(view.optionsView.goodbyeText.GetComponentInParent<Button>());
		CollectionAssert.AreEqual(new[] { "ConverseViewControllerRequestedExit" }, _events);
		GameScenes.RunUntil(() => view.isFullyHidden, "the conversation view to close");
		Assert.AreEqual(PlayerState.Travelling, player.state);
	}

	/// <summary>A view whose transition is as far as the test says.</summary>
	class TestView : ShowHideViewBase
	{
		public float alpha;
		public override float GetShownAlpha() { return alpha; }
	}

	[Test]
	public void ShowHideViewMovesOneStateAtATimeAsItsAlphaAllows()
	{
		EngineLoop.Reset();
		var view = new GameObject("View").AddComponent<TestView>();
		int shown = 0, hidden = 0;
		EngineLoop.RunFrame();
		Assert.AreEqual(ViewState.Hidden, view.viewState);
		Assert.IsFalse(view.gameObject.activeSelf, "a hidden view stops updating");

		// Showing waits for an alpha of exactly 1; the action runs once, on arrival.
		view.ShowAndThenDoAction(() => shown++);
		Assert.IsTrue(view.gameObject.activeSelf);
		EngineLoop.RunFrame();
		Assert.AreEqual(ViewState.Showing, view.viewState);
		view.alpha = 0.99f;
		EngineLoop.RunFrame();
		Assert.AreEqual(ViewState.Showing, view.viewState);
		view.alpha = 1;
		EngineLoop.RunFrame();
		Assert.AreEqual(ViewState.Shown, view.viewState);
		EngineLoop.RunFrame();
		Assert.AreEqual(1, shown);

		// Hiding can turn back half way; a hide's action waits for an alpha of 0.
		view.HideAndThenDoAction(() => hidden++);
		EngineLoop.RunFrame();
		Assert.AreEqual(ViewState.Hiding, view.viewState);
		view.Show();
		EngineLoop.RunFrame();
		Assert.AreEqual(ViewState.Shown, view.viewState);
		Assert.AreEqual(0, hidden);
		view.Hide();
		view.alpha = 0;
		EngineLoop.RunFrame();
		Assert.AreEqual(ViewState.Hidden, view.viewState);
		Assert.AreEqual(1, hidden);
		Assert.IsFalse(view.gameObject.activeSelf);
		Assert.AreEqual(1, shown);
	}
}
