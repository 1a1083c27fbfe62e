/*
 * Clusters the multiplayer ghosts by their current position and keeps group objects stable between
 * updates. UpdateGroupings puts each ghost into a bucket keyed by a coordinate, then turns each
 * bucket into a group. When an existing group has exactly the same members, that same object is
 * reused. Callers that key views by group identity therefore keep their views while membership is
 * unchanged. The groups list is replaced in full on each call.
 */
using System.Collections.Generic;
using UnityEngine;

namespace GameViews.Globe.Impl {
public class GhostGrouping : IGhostGrouping {
	public GhostGrouping() {
	}

	/// <summary>
	/// The threshold is compared with GlobeMaths.SurfaceDistanceBetweenCoordinates, in whatever
	/// units that returns.
	/// </summary>
	private const float kMaxGroupJoinDistance = 0.002f;

	private IList<IGhostGroup> _currentGroups = new List<IGhostGroup>();

	public void UpdateGroupings() {
		var ghosts = multiplayerData.ghosts;
		IDictionary<Vector2, IList<GameData.Multiplayer.Ghost>>
			locationsToGhostsMap = new Dictionary<Vector2, IList<GameData.Multiplayer.Ghost>>();

		foreach (var ghost in ghosts) {
			var ghostCoord = ghost.coordinatesAtCurrentTime;
			bool foundMatch = false;

			// A ghost at an exact key joins that bucket. Otherwise it joins the first bucket whose
			// key lies within range. Distance is measured only to the bucket's key, which is its
			// first ghost, so results depend on iteration order. For example, B at 0.0015 from A
			// joins A, but C at 0.0015 beyond B (0.003 from A) starts a new bucket.
			if (locationsToGhostsMap.ContainsKey(ghostCoord)) {
				locationsToGhostsMap[ghostCoord].Add(ghost);
				foundMatch = true;

			} else {
				foreach (var kv in locationsToGhostsMap) {
					var currCoord = kv.Key;
					if (GlobeMaths.SurfaceDistanceBetweenCoordinates(
					               ghostCoord, currCoord) < kMaxGroupJoinDistance) {
						kv.Value.Add(ghost);
						foundMatch = true;
						break;
					}
				}
			}

			if (!foundMatch) {
				locationsToGhostsMap[ghostCoord] = new List<GameData.Multiplayer.Ghost>() { ghost };
			}
		}

		IList<IGhostGroup> newGroupings = new List<IGhostGroup>();
		foreach (var kv in locationsToGhostsMap) {
			// The existing group object is reused so references to it stay valid. A change in
			// membership gives a new object instead.
			IGhostGroup matchingGroup = FindGroupContainingExactly(kv.Value);
			if (matchingGroup != null) {
				newGroupings.Add(matchingGroup);
			} else {
				newGroupings.Add(new GhostGroup(kv.Value));
			}
		}

		// Groups missing from this update are simply dropped.
		_currentGroups = newGroupings;
	}

	public IList<IGhostGroup> currentGroups { get => _currentGroups; }

	public IGhostGroup GetGroupForGhost(GameData.Multiplayer.Ghost ghost) {
		foreach (var group in currentGroups) {
			if (group.ContainsGhost(ghost)) {
				return group;
			}
		}

		return null;
	}

	public IGhostGroup FindGroupContainingExactly(
	            IEnumerable <GameData.Multiplayer.Ghost> ghosts) {
		foreach (var group in currentGroups) {
			if (group.ContainsExactly(ghosts)) {
				return group;
			}
		}

		return null;
	}

	#region Injected Dependencies 

	private static GameData.Multiplayer.IMultiplayerData multiplayerData =>
		GameData.Static.multiplayerData;

	#endregion
}
}
