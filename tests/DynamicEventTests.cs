using System;
using System.Collections.Generic;
using NUnit.Framework;

/// <summary>
/// The game's event bus: named events reach their listeners with their data, and stop once removed.
/// </summary>
public class DynamicEventTests
{
	[Test]
	public void RaisedEventReachesListenerUntilRemoved()
	{
		var received = new List<DynamicEvent.Args>();
		EventHandler<DynamicEvent.Args> listener = (sender, args) => received.Add(args);
		DynamicEvent.AddListener("TestEvent", listener);
		DynamicEvent.Raise("TestEvent", new Dictionary<string, object> { { "day", 3 } });
		DynamicEvent.Raise("OtherEvent");
		DynamicEvent.RemoveListener("TestEvent", listener);
		DynamicEvent.Raise("TestEvent");

		Assert.AreEqual(1, received.Count);
		Assert.AreEqual("TestEvent", received[0].name);
		Assert.AreEqual(3, received[0].data["day"]);
	}
}
