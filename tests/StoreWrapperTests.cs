using NUnit.Framework;
using UnityEngine;

/// <summary>
/// The store wrapper: a stat the store can't take yet is queued and retried, and the ownership
/// check waits for a sign-in before it is asked.
/// </summary>
public class StoreWrapperTests
{
	[SetUp]
	public void SetUp()
	{
		EngineLoop.Reset();
	}

	[TearDown]
	public void TearDown()
	{
		EngineLoop.Reset();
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
	public void OwnershipCheckWaitsForSignInBeforeItIsAsked()
	{
		var store = new GameObject("Store").AddComponent<StoreWrapper>();
		store.InitAndBeginValidation();
		// Nobody signs in: thirty one-second checks, then the check is asked, answered on a later frame.
		EngineLoop.RunSeconds(29f);
		Assert.AreEqual(StoreWrapper.ValidationResult.Incomplete, store.validationResult);
		EngineLoop.RunSeconds(2f);
		for (int frame = 0; frame < 600 && store.validationResult == StoreWrapper.ValidationResult.Incomplete; frame++)
		{
			System.Threading.Thread.Sleep(1);
			EngineLoop.RunFrame();
		}
		Assert.AreNotEqual(StoreWrapper.ValidationResult.Incomplete, store.validationResult);
	}
}
