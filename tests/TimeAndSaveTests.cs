using NUnit.Framework;
using UnityEngine;
using GameData.Journeys;
using GameData.Multiplayer;
using Time = Utils.Time;

/// <summary>
/// The game's time value as the clock, the route finder and the calendar text read it, and a
/// saved ghost written to the user data and read back as the multiplayer collection does it.
/// </summary>
public class TimeAndSaveTests
{
	[Test]
	public void TimePartsAndArithmetic()
	{
		Time time = Time.ForDays(3) + Time.ForHoursAndMinutes(14, 5);
		Assert.AreEqual(3, time.days);
		Assert.AreEqual(Time.ForHoursAndMinutes(14, 5), time.hoursPart);
		Assert.AreEqual("2:05 PM", TextGen.Calendar.TimeInWordsForTime(time));
		Assert.AreEqual("afternoon", TextGen.Calendar.DepartureTimeDescription(time));
		// The route finder truncates a sum to whole days; the clock counts whole minutes.
		Assert.AreEqual(5, (Time.ForDays(2) + Time.ForDays(1) + Time.ForDays(2.5)).days);
		Assert.AreEqual(90, Time.ForHours(1.5).minutes);
		// A negative time is a stopped timer or a sentinel, below zero and before day 0.
		Assert.IsTrue(Time.ForMinutes(-1) < Time.zero);
		Assert.AreEqual(-1, Time.ForMinutes(-1).days);
		Assert.AreEqual(Time.ForHours(23) + Time.ForMinutes(59), Time.ForMinutes(-1).hoursPart);
		// Callers assign and compare null.
		Time none = null;
		Assert.IsTrue(none == null);
		Assert.IsFalse(time == null);
	}

	[Test]
	public void GhostSavedToUserDataReadsBack()
	{
		const string location = "Multiplayer/Ghosts/completion2.bson";
		var ghost = new Ghost(new RouteHistory())
		{
			isLocalPlayer = true,
			completionIndex = 2,
			coordinates = new Vector2(0.5f, 0.25f),
			time = Time.ForDays(79) + Time.ForHours(20),
			playerName = "Phileas",
		};
		Utils.Save.DoSaveToUserData(location, ghost);

		CollectionAssert.Contains(Utils.UserData.EntriesMatching("^Multiplayer/Ghosts/completion[0-7]+[.]bson$"), location);
		var loaded = Utils.Save.DoLoadFromUserData<Ghost>(location);
		Assert.IsInstanceOf<RouteHistory>(loaded.routeHistory);
		Assert.AreEqual(ghost.time, loaded.time);
		Assert.AreEqual(ghost.coordinates, loaded.coordinates);
		Assert.AreEqual("Phileas", loaded.uncensoredName);
		Assert.AreEqual(ghost, loaded);

		Utils.UserData.RemoveEntry(location);
		Assert.IsFalse(Utils.UserData.Exists(location));
	}
}
