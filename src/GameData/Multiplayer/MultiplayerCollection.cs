/*
 * Unity component that keeps the ghosts and ambient incidents shown to the player. Ghosts come
 * from two sources: ghosts stored on the device, which are loaded once, and ghosts fetched through
 * a MultiplayerDataProvider added in Awake. A countdown timer, ticked from Update, starts
 * cancelled and only runs after TriggerRefresh. When it reaches zero, Refresh re-checks unfinished
 * remote offline ghosts and works out how many new ghosts to request. It then merges the fetched
 * ghosts with kept ones, validates them, replaces the incidents and raises the collection events.
 * Offline ghosts are written to and removed from user data as they are added, updated or removed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GameData.Multiplayer.Parse;
using UnityEngine;
using Utils;
using Time = Utils.Time;

namespace GameData.Multiplayer {
	public class MultiplayerCollection : MonoBehaviour {
		/// <summary>
		/// Target total of ghosts across both sources; at least kMinimumNumberOfMultiplayerGhosts
		/// are still requested when offline ghosts already fill it.
		/// </summary>
		private const int kNumberOfGhosts = 20;
		private const int kMinimumNumberOfMultiplayerGhosts = 5;

		private const int kNumberOfIncidentsPerFetch = 50;

		private static readonly Time kTimeBetweenRefresh = Time.ForMinutes(15);
		/// <summary>
		/// A negative value means the timer is stopped, and UpdateRefreshTimer ignores it.
		/// </summary>
		private Time _refreshTimer = Time.ForSeconds(-1);

		private const string ghostsUserDataDir = "Multiplayer/Ghosts/";

		private MultiplayerDataProvider _parseDataProvider;

		// The ghosts collected by this device, which are persisted to disk.  These can be both multiplayer ghosts and single player ghosts.
		private IList<Ghost> _offlineGhosts;

		// The ghosts downloaded from the web based on recent play throughs
		private IList<Ghost> _multiplayerGhosts = null;

		private IList<IIncident> _ambientIncidents;

		#region Public Accessors

		/// <summary>
		/// Builds a new list on each call, with offline ghosts first and then multiplayer ghosts,
		/// so changes to the returned list do not touch either stored list.
		/// </summary>
		public IList<Ghost> ghosts {
			get {
				List<Ghost> composite = new List<Ghost> ();
				if (_offlineGhosts != null) {
					composite.AddRange (_offlineGhosts);
				}
				if (_multiplayerGhosts != null) {
					composite.AddRange (_multiplayerGhosts);
				}
				return composite.ToList();
			}
		}

		/// <summary>
		/// Reset replaces this list, while MultiplayerDataProviderFetchedIncidents refills it in
		/// place, so a caller holding it sees later fetches until the next Reset.
		/// </summary>
		public IList<IIncident> ambientIncidents {
			get {
				return _ambientIncidents;
			}
			private set {
				_ambientIncidents = ambientIncidents;
			}
		}

		public void Awake () {
			// The provider is added to this same GameObject before Reset, so Refresh finds it
			// non-null.
			_parseDataProvider = gameObject.AddComponent<MultiplayerDataProvider> ();
			Reset ();
		}

		public void Start () {
			RefreshOfflineGhosts ();
		}

		/// <summary>
		/// Drops fetched ghosts and incidents and stops the timer; offline ghosts stay loaded.
		/// </summary>
		public void Reset () {
			_multiplayerGhosts = null;
			_ambientIncidents = new List<IIncident>();
			CancelRefreshTimer ();
		}

		public void Update () {
			// The timer runs when no game exists, or once the game has begun and its setup is
			// complete; otherwise it is paused.
			if (game == null || (game.hasBegunGame && game.isGameSetupComplete)) {
				UpdateRefreshTimer (Time.unscaledDeltaTime);
			}
		}

		public void TriggerRefresh () {
			// Zero makes the next UpdateRefreshTimer call refresh at once: max(0 - dt, 0) is 0,
			// which matches the zero check.
			_refreshTimer = Time.zero;
		}

		#endregion

		#region refresh

		/** Loads the ghosts saved on this device the first time it is called.
		 */
		private void RefreshOfflineGhosts () {

			// _offlineGhosts null means the ghosts have not been loaded from disk yet
			if (_offlineGhosts == null) {
				// LoadAvailableGhosts always returns a list, possibly empty, so later calls skip
				// the load.
				_offlineGhosts = LoadAvailableGhosts ();

				if (_offlineGhosts.Count > 0) {
					DynamicEvent.Raise (Constants.kEvent_MultiplayerCollectionPlayersUpdated);
				}
			}
		}

		private void Refresh () {
			// When a fetch is still running, this refresh is skipped, and the caller has already
			// reset the timer to the full interval.
			if (_parseDataProvider == null || _parseDataProvider.isRefreshing) {
				return;
			}


			RefreshOfflineGhosts ();
			// Only remote ghosts whose trip is not complete are refreshed; the loop runs over a
			// snapshot list.
			foreach (Ghost ghost in _offlineGhosts
				.Where (ghost => !ghost.completedTrip && !ghost.isLocalPlayer).ToList()) {
				ghost.RefreshFromCloud ();
			}

			// Completed multiplayer ghosts are kept across refreshes, and unfinished ones are
			// dropped in favour of the new fetch.
			IList<Ghost> multiplayerGhostsStillFresh = _multiplayerGhosts != null ? _multiplayerGhosts.Where (ghost => ghost.completedTrip).ToList () : null;

			// Get the Parse data only if we don't already have enough old data from this device.
			int numberOfPlayerGhostsToGet = kNumberOfGhosts - _offlineGhosts.Count;
			numberOfPlayerGhostsToGet = Mathf.Max (numberOfPlayerGhostsToGet, kMinimumNumberOfMultiplayerGhosts); // ensure a minimum number of multiplayer ghosts
			numberOfPlayerGhostsToGet -= multiplayerGhostsStillFresh != null ? multiplayerGhostsStillFresh.Count : 0;
			if (numberOfPlayerGhostsToGet < 0) {
				numberOfPlayerGhostsToGet = 0;
			}

			if (_parseDataProvider != null) {
				_parseDataProvider.AsyncFetchPlaythroughsAndIncidents (numberOfPlayerGhostsToGet, kNumberOfIncidentsPerFetch, (IList<Ghost> ghosts, IList<IIncident> incidents) => {

					List<Ghost> ghostsToDisplay = null;
					if (multiplayerGhostsStillFresh != null && multiplayerGhostsStillFresh.Count > 0) {
						// A kept ghost is dropped when the fetch returned the same playthrough id,
						// so each playthrough appears once, and the fetched copy is used.
						ICollection<string> newGhostsPlaythroughIds = new HashSet<string> (ghosts.Select (currGhost => currGhost.parsePlaythroughId));

						ghostsToDisplay = multiplayerGhostsStillFresh
							.Where (currGhost => !newGhostsPlaythroughIds.Contains (currGhost.parsePlaythroughId)).ToList ();
						// Kept ghosts come first, followed by the fetched ones.
						ghostsToDisplay.AddRange (ghosts);
					}
					else {
						ghostsToDisplay = new List<Ghost> (ghosts);
					}

					DidRefreshWithMultiplayerGhosts (ghostsToDisplay);
					MultiplayerDataProviderFetchedIncidents (incidents);
				});
			}
		}

		/// <summary>
		/// With no provider the handler is called at once with null.
		/// </summary>
		public void AsyncFetchIncidentsForGhost (Ghost player, System.Action<IList<IIncident>> resultHandler) {
			if (_parseDataProvider != null) {
				_parseDataProvider.AsyncFetchIncidentsForGhost (player, resultHandler);
			}
			else {
				resultHandler (null);
			}
		}

		public void AsyncFetchGhostForPlaythroughId (string playthrough, System.Action<Ghost> resultHandler) {
			// A match among offline ghosts is returned synchronously; only otherwise is the
			// provider queried, and fetched multiplayer ghosts are not searched.
			if (_offlineGhosts != null) {
				foreach (Ghost ghost in _offlineGhosts) {
					if (ghost.parsePlaythroughId == playthrough) {
						resultHandler (ghost);
						return;
					}
				}
			}
			if (_parseDataProvider != null) {
				_parseDataProvider.AsyncFetchGhostForPlaythroughId (playthrough, resultHandler);
			}
			else {
				resultHandler (null);
			}
		}

		public Ghost MostRecentLocalCompletedPlaythrough () {
			// Starting at -1 lets a ghost with completionIndex 0 qualify; the result is null when
			// there are no local ghosts.
			int maxCompletionIndex = -1;
			Ghost mostRecentGhost = null;
			if (_offlineGhosts != null) {
				foreach (Ghost ghost in _offlineGhosts) {
					if (ghost != null && ghost.isLocalPlayer && ghost.completionIndex > maxCompletionIndex) {
						mostRecentGhost = ghost;
						maxCompletionIndex = ghost.completionIndex;
					}
				}
			}
			return mostRecentGhost;
		}

		public void AddGhost (Ghost ghost) {
			// Expects offline ghosts to be loaded already (Start), since _offlineGhosts is null
			// before that.
			_offlineGhosts.Add (ghost);
			SaveGhost (ghost);
			DynamicEvent.Raise (Constants.kEvent_MultiplayerCollectionPlayersUpdated);
		}

		public void UpdateGhost (Ghost ghost) {
			// Only rewrites the stored copy; no event is raised.
			SaveGhost (ghost);
		}

		public void RemoveGhost (Ghost ghost) {
			// Storage is cleared before the ghost leaves the list; savedOffline is set false even
			// when the ghost has no save location.
			RemoveSavedGhost (ghost);
			_offlineGhosts.Remove (ghost);
			DynamicEvent.Raise (Constants.kEvent_MultiplayerCollectionPlayersUpdated);
		}

		#endregion

		#region Ghost Saving

		private void SaveGhost (Ghost ghost) {
			// A ghost with no save location is not written and is marked as not saved offline.
			if (SaveLocationForGhost (ghost) != null) {
				ghost.savedOffline = true;

				Utils.Save.DoSaveToUserData (SaveLocationForGhost (ghost), ghost);
			}
			else {
				ghost.savedOffline = false;
			}
		}

		private void RemoveSavedGhost (Ghost ghost) {
			string saveLocation = SaveLocationForGhost (ghost);
			if (saveLocation != null) {
				UserData.RemoveEntry (saveLocation);
			}
			ghost.savedOffline = false;
		}

		private string SaveLocationForGhost (Ghost ghost) {
			string saveFilename = null;
			if (ghost.isLocalPlayer) {
				// Example: a local ghost with completionIndex 3 maps to
				// Multiplayer/Ghosts/completion3.bson, while a remote ghost maps to its
				// playthrough id plus .bson.
				saveFilename = "completion" + ghost.completionIndex + ".bson";
			}
			else {
				saveFilename = ghost.parsePlaythroughId != null ? (ghost.parsePlaythroughId + ".bson") : null;
			}
			if (saveFilename != null) {
				return Path.Combine (ghostsUserDataDir, saveFilename);
			}
			else {
				return null;
			}
		}

		public IList<Ghost> LoadAvailableGhosts () {
			// Only local completion files are loaded, and only those whose index is made of digits
			// 0 to 9; remote ghosts saved by playthrough id are never loaded here.
			List<Ghost> ghosts = UserData.EntriesMatching ("^" + ghostsUserDataDir + "completion[0-9]+[.]bson$")
				.Select<string, Ghost> (ghostPath =>
					{
						Ghost ghost;
						try {
							ghost = Save.DoLoadFromUserData<Ghost> (ghostPath);
						}
						catch (Exception) {
							ghost = null;
						}

						// Validate returning any non-null message rejects the ghost.
						if (ghost != null && ghost.Validate () != null) {
							ghost = null;
						}
						if (ghost == null) {
							// Entries that fail to load or validate are deleted from user data, so
							// they are not retried on later loads.
							UserData.RemoveEntry (ghostPath);
						}
						return ghost;
					})
				.ToList ()
				.Where (ghost => ghost != null)
				.ToList ();
			
			return ghosts.ToList();
		}

		#endregion

		#region MultiplayerDataProvider Callbacks

		private void DidRefreshWithMultiplayerGhosts (IList<Ghost> ghosts) {
			// Replaces the previous multiplayer ghosts wholesale, keeping only those whose
			// Validate message is null or empty.
			_multiplayerGhosts = ghosts.Select<Ghost, Ghost> (ghost => {
				string validationError = ghost.Validate ();
				if (!string.IsNullOrEmpty (validationError)) {
					return null;
				}
				return ghost;
			}).Where (ghost => ghost != null).ToList();
			DynamicEvent.Raise (Constants.kEvent_MultiplayerCollectionPlayersUpdated);
		}

		private void MultiplayerDataProviderFetchedIncidents (IList<IIncident> incidents) {
			// Clears and refills the existing list rather than assigning a new one.
			ambientIncidents.Clear ();
			ambientIncidents.AddRange (incidents.Cast<IIncident> ().ToList());
			DynamicEvent.Raise (Constants.kEvent_MultiplayerCollectionIncidentsUpdated);
		}

		#endregion

		#region Refresh Timer

		private void CancelRefreshTimer () {
			_refreshTimer = Time.ForSeconds (-1);
		}

		private void ResetRefreshTimer () {
			_refreshTimer = kTimeBetweenRefresh;
		}

		private void UpdateRefreshTimer (Time deltaTime) {
			if (_refreshTimer >= Time.zero) {
				// Clamped at zero so an overshooting frame still triggers exactly on zero.
				_refreshTimer = Time.Max (_refreshTimer - deltaTime, Time.zero);
				if (_refreshTimer == Time.zero) {
					TimerCausedRefresh ();
					// Restarting at the full interval after each refresh yields one refresh per 15
					// minutes of ticked time.
					ResetRefreshTimer ();
				}
			}
		}

		private static IGameData gameData { get { return Static.gameData; } }

		private void TimerCausedRefresh () {
			var timer = new Utils.Profiling.Timer ();
			Refresh ();
		}

		#endregion

		private static Game.IGame game { get { return Game.Static.game; } }
	}
}
