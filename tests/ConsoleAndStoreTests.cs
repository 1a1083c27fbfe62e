using NUnit.Framework;
using UnityEngine;
using Opencoding.CommandHandlerSystem;

/// <summary>
/// A typed debug command reaching GameDebugCommands with its argument, and the store wrapper: a
/// stat the store can't take yet is queued and retried, and the ownership check ends Failed.
/// </summary>
public class ConsoleAndStoreTests
{
	bool _wasDebugBuild;

	[SetUp]
	public void SetUp()
	{
		EngineLoop.Reset();
		_wasDebugBuild = Debug.isDebugBuild;
	}

	[TearDown]
	public void TearDown()
	{
		EngineLoop.Reset();
		Debug.isDebugBuild = _wasDebugBuild;
	}

	[Test]
	public void TypedCommandRemovesMatchingUserDataEntries()
	{
		Debug.isDebugBuild = true;
		new GameObject("GameDebugCommands").AddComponent<GameDebugCommands>();
		Utils.UserData.WriteInt("Saves/Save1.bson", 1);
		Utils.UserData.WriteInt("Saves/Save2.bson", 2);
		Utils.UserData.WriteInt("Settings/Volume", 7);

		Assert.AreEqual("ok", CommandHandlers.Execute("RemoveUserDataEntriesMatching ^Saves/Save[0-9]+[.]bson$"));
		CollectionAssert.IsEmpty(Utils.UserData.EntriesMatching("^Saves/"));
		Assert.AreEqual(7, Utils.UserData.ReadInt("Settings/Volume", 0));
		Utils.UserData.RemoveEntry("Settings/Volume");
	}

	[Test]
	public void StatQueuedUntilTheStoreTakesIt()
	{
		var store = new GameObject("Store").AddComponent<StoreWrapper>();
		store.ClearStatsAndAchievements();
		store.SetStat("num_trips_completed", 3);
		int value;
		Assert.IsFalse(store.GetStat("num_trips_completed", out value), "store not initialised yet");

		store.InitAndBeginValidation();
		EngineLoop.RunSeconds(30f);
		Assert.IsFalse(store.GetStat("num_trips_completed", out value), "retried once a minute");
		EngineLoop.RunSeconds(31f);
		Assert.IsTrue(store.GetStat("num_trips_completed", out value));
		Assert.AreEqual(3, value);
	}

	[Test]
	public void OwnershipCheckEndsFailed()
	{
		var store = new GameObject("Store").AddComponent<StoreWrapper>();
		store.InitAndBeginValidation();
		Assert.AreEqual(StoreWrapper.ValidationResult.Incomplete, store.validationResult);
		// Nobody signs in: thirty one-second checks, then the check, answered on a later frame.
		EngineLoop.RunSeconds(31f);
		for (int frame = 0; frame < 600 && store.validationResult == StoreWrapper.ValidationResult.Incomplete; frame++)
		{
			System.Threading.Thread.Sleep(1);
			EngineLoop.RunFrame();
		}
		Assert.AreEqual(StoreWrapper.ValidationResult.Failed, store.validationResult);
	}
}
