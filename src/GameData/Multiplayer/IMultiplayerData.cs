using System;
using System.Collections.Generic;

namespace GameData.Multiplayer {
	/// <summary>
	/// Multiplayer: the login, this playthrough's uploads, and the ghosts and incidents of other
	/// playthroughs.
	/// </summary>
	public interface IMultiplayerData {
		void InitiateLogin();
		bool isLoggedIn { get; }
		void Reset();
		void Refresh();

		void AddLocalIncident(IIncident incident);
		IList<IIncident> remoteIncidents { get; }

		void StartNewPlaythrough();
		void UploadUpdatedPlaythrough(Ghost ghost);
		global::Parse.ParseObject currentPlaythrough { get; }
		string currentPlaythroughId { get; }

		Ghost MostRecentLocalCompletedPlaythrough();
		void AddGhost(Ghost ghost);
		void UpdateGhost(Ghost ghost);
		void AsyncFetchIncidentsForGhost(Ghost ghost, Action<IList<IIncident>> resultHandler);
		IList<Ghost> ghosts { get; }
	}
}
