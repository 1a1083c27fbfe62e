using System.Collections.Generic;
using GameData.Multiplayer;
using GameResources.MapData;
using UnityEngine;

namespace GameViews.Globe {
	/// <summary>
	/// Ghosts that sit at the same place on the globe. Implemented by GhostGroup.
	/// </summary>
	public interface IGhostGroup {
		ICollection<Ghost> ghosts { get; }
		Vector2 coordinatesAtCurrentTime { get; }
		int numGhosts { get; }
		Sprite transportImageAtCurrentTime { get; }
		bool hasLocalPlayer { get; }
		bool hasSavedOffline { get; }
		ICollection<IJourneyInfo> journeysOnRoutes { get; }

		bool ContainsGhost(Ghost ghost);
		bool ContainsExactly(IEnumerable<Ghost> ghosts);
	}
}
