/*
 * Treats a set of multiplayer ghosts as one marker on the globe, with its position, transport icon
 * and journeys read from that set. Position and icon come from whichever member the hash set
 * returns first, so callers are expected to group only ghosts that are close together. An empty
 * group makes those reads throw, because First has nothing to return. Membership is fixed when the
 * group is built.
 */
using System.Collections.Generic;
using System.Linq;
using GameData.Multiplayer;
using GameResources;
using GameResources.MapData;
using UnityEngine;

namespace GameViews.Globe.Impl {
public class GhostGroup : IGhostGroup {
	public GhostGroup(ICollection<Ghost> ghosts) {
		// The constructor copies into its own set, so duplicate ghosts collapse to one and later
		// changes to the caller's collection do not alter the group.
		_ghosts = new HashSet<Ghost>(ghosts);
	}

	public ICollection<Ghost> ghosts => _ghosts.AsReadOnly();
	/// <summary>
	/// HashSet has no defined order, so this can be any member.
	/// </summary>
	public Vector2 coordinates => _ghosts.First().coordinates;
	public Vector2 coordinatesAtCurrentTime => _ghosts.First().coordinatesAtCurrentTime;

	public int numGhosts => ghosts.Count;

	public Sprite transportImageAtCurrentTime {
		get {
			string transportType = _ghosts.First().transportTypeAtCurrentTime;
			return !string.IsNullOrEmpty(transportType) ?
				assetData.IconForTransport(transportType) : null;
		}
	}

	public bool hasLocalPlayer {
		get {
			foreach (var ghost in ghosts) {
				if (ghost.isLocalPlayer) {
					return true;
				}
			}

			return false;
		}
	}

	public bool hasSavedOffline {
		get {
			foreach (var ghost in ghosts) {
				if (ghost.savedOffline) {
					return true;
				}
			}

			return false;
		}
	}

	public bool ContainsGhost(Ghost ghost) {
		return _ghosts.Contains(ghost);
	}

	public bool ContainsExactly(IEnumerable<Ghost> ghosts) {
		// SetEquals ignores order and duplicates, so the lists [A, B] and [B, A, A] both match a
		// group holding A and B.
		return _ghosts.SetEquals(ghosts);
	}

	public ICollection<IJourneyInfo> journeysOnRoutes {
		get {
			// A union is used so that a journey shared by several ghosts appears only once.
			HashSet<IJourneyInfo> unionSet = new HashSet<IJourneyInfo>();
				
			foreach (var ghost in ghosts) {
				unionSet.UnionWith(ghost.journeysOnRoute);
			}

			return unionSet;
		}
	}

	#region Injected Dependencies 

	private static IAssetData assetData => GameResources.Static.assetData;

	#endregion


	#region Data 

	
	private HashSet<Ghost> _ghosts;

	#endregion
}
}
