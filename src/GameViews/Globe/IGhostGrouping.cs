using GameData.Multiplayer;

namespace GameViews.Globe {
	/// <summary>
	/// Sorts the ghosts into groups by place. Implemented by GhostGrouping.
	/// </summary>
	public interface IGhostGrouping {
		IGhostGroup GetGroupForGhost(Ghost ghost);
	}
}
