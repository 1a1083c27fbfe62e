using System.Linq;
using NUnit.Framework;
using UnityEngine;
using GameResources.MapData;
using GameResources.MapData.RouteFinder;

/// <summary>
/// Route finding over the game's map data (MapData on its GameObject, loading the data files) as
/// the city list orders cities east of the player: the best route home to London, estimated leg by
/// leg, and no route that passes through London.
/// </summary>
public class RouteFinderTests
{
	[TearDown]
	public void TearDown()
	{
		EngineLoop.Reset();
	}

	[Test]
	public void RouteRoundTheWorldToLondon()
	{
		var mapData = new GameObject("Resources").AddComponent<MapData>();
		Assert.IsTrue(mapData.asyncLoadTask.Wait(10000));
		ICityInfo london = mapData.cities["London"];
		ICityInfo start = london.outboundJourneys[0].destinationCity;

		var finder = RouteFinder.InitUsingTheoreticalInformationWithStartingCity(start, london);
		ComputedRoute route = finder.bestRoute;
		Assert.AreSame(start, route.startCity);
		Assert.AreSame(london, route.endCity);
		Assert.IsTrue(route.crossesMeridianLine);
		// Each leg starts where the last ended; without timetables a leg takes a day per 300 km
		// (rounded down) plus one, and after the first a day's wait.
		int expectedDays = 0;
		ICityInfo at = start;
		foreach (IJourneyInfo journey in route.journeys)
		{
			Assert.AreSame(at, journey.startCity);
			expectedDays += (int)(journey.surfaceDistance / 300) + 1 + (at == start ? 0 : 1);
			at = journey.destinationCity;
		}
		Assert.AreEqual(expectedDays, route.durationOfRouteInDays);
		Assert.AreEqual(0, finder.RouteTo(start).durationOfRouteInDays);

		// The end city is not travelled through: the city after London is out of reach.
		var fromSecond = RouteFinder.InitUsingTheoreticalInformationWithStartingCity(route.journeys[0].destinationCity, london);
		Assert.IsNotNull(fromSecond.bestRoute);
		Assert.IsNull(fromSecond.RouteTo(start));
	}
}
