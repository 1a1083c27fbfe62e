using GameData.Multiplayer;

namespace GameViews.Globe {
	/// <summary>
	/// Other players' ghosts on the globe and which of them is selected.
	/// Implemented by MultiplayerManager.
	/// </summary>
	public interface IMultiplayerManager {
		bool isShown { get; set; }
		bool showLocalPlayerIncidentBreadcrumbTrail { get; set; }
		Ghost selectedGhost { get; set; }
		IGhostGroup selectedGhostGroup { get; set; }
		Ghost previousRouteGhost { get; set; }

		IGhostGroup GetGhostGroupForGhost(Ghost ghost);
	}
}
