using NUnit.Framework;
using UnityEngine;

/// <summary>
/// The globe's maths: coordinates on the map to a point on the globe and back, and the ray test that
/// globe clicks rest on.
/// </summary>
public class GlobeMathsTests
{
	[Test]
	public void CoordinatesToWorldAndBack()
	{
		var london = new Vector2(0.3f, 0.29f);
		Vector3 point = GlobeMaths.CoordinatesToWorld(london);
		Assert.AreEqual(1f, point.magnitude, 1e-5f);
		Vector2 back = GlobeMaths.WorldToCoordinates(point);
		Assert.AreEqual(london.x, back.x, 1e-5f);
		Assert.AreEqual(london.y, back.y, 1e-5f);
	}

	[Test]
	public void OffsetTakesTheShorterWayRound()
	{
		Vector2 offset = GlobeMaths.OffsetBetweenCoordinates(new Vector2(0.9f, 0.5f), new Vector2(0.1f, 0.5f));
		Assert.AreEqual(0.2f, offset.x, 1e-5f);
	}

	[Test]
	public void RayHitsTheGlobeOnlyWhenAimedAtIt()
	{
		Vector3 hit;
		Assert.IsTrue(GlobeMaths.IntersectUnitSphereWithRay(new Vector3(0, 0, -5), Vector3.forward, out hit));
		Assert.AreEqual(-1f, hit.z, 1e-4f);
		Assert.IsFalse(GlobeMaths.IntersectUnitSphereWithRay(new Vector3(0, 2, -5), Vector3.forward));
	}
}
