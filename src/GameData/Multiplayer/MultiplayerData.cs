/*
 * Unity component that implements IMultiplayerData as a front over a MultiplayerCollection and a
 * SaveUploader. Both are created on demand by their properties. The uploader is created once
 * saving is enabled and the user is logged in, and the collection once the user is logged in and
 * game setup is complete. Until then, queries return empty lists or null, and ghost and upload
 * calls do nothing; local incidents are still kept in memory. Awake re-raises the collection's
 * events under the public event names and turns the login event into a refresh request, which
 * Update hands to the collection.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using GameData.Multiplayer.Parse;
using Utils;

namespace GameData.Multiplayer {

	public class MultiplayerData : MonoBehaviour, IMultiplayerData {

		public void InitiateLogin () {
			// The login result arrives later through the kEvent_MultiplayerLoggedIn listener set
			// up in Awake.
			if (multiplayerEnabled) {
				AutomaticUserCreation.InitiateLogin ();
			}
		}

		public bool isLoggedIn {
			get {
				return AutomaticUserCreation.isLoggedIn;
			}
		}

		public void Reset () {
			if (multiplayerCollection != null) {
				multiplayerCollection.Reset ();
			}
		}

		public void Refresh () {
			// Only sets a flag; Update passes it to the collection on a later frame.
			_tryMultiplayerRefresh = true;
		}

		#region Incidents

		public void AddLocalIncident (IIncident incident) {
			// The incident is kept locally even when no uploader exists yet; in that case it is
			// not uploaded, and it is not sent later.
			_localIncidents.Add (incident);
			if (parseSaveUploader != null) {
				parseSaveUploader.UploadIncident (incident);
			}
		}

		public IList<IIncident> remoteIncidents {
			get {
				if (multiplayerCollection != null) {
					return multiplayerCollection.ambientIncidents;
				}
				else {
                    return new List<IIncident>();
				}
			}
		}

		public IList<IIncident> localIncidents {
			get {
				// A read-only view over the live list, so callers see later additions but cannot
				// add.
				return _localIncidents.AsReadOnly();
			}
		}

		#endregion

		#region Upload State

		public void StartNewPlaythrough () {
			if (parseSaveUploader != null) {
				parseSaveUploader.StartNewPlaythrough ();
			}
		}

		public void UploadUpdatedPlaythrough (Ghost ghost) {
			if (parseSaveUploader != null) {
				parseSaveUploader.UploadUpdatedPlaythrough (ghost);
			}
		}

		public global::Parse.ParseObject currentPlaythrough {
			get {
				return parseSaveUploader == null ? null : parseSaveUploader.currentPlaythrough;
			}
		}

		public string currentPlaythroughId {
			get {
				return parseSaveUploader == null ? null : parseSaveUploader.currentPlaythroughObjectId;
			}
		}

		#endregion

		#region Users

		public Ghost MostRecentLocalCompletedPlaythrough () {
			if (multiplayerCollection != null) {
				return multiplayerCollection.MostRecentLocalCompletedPlaythrough ();
			}
			else {
				return null;
			}
		}

		public void AddGhost (Ghost ghost) {
			if (multiplayerCollection != null) {
				multiplayerCollection.AddGhost (ghost);
			}
		}

		public void UpdateGhost (Ghost ghost) {
			if (multiplayerCollection != null) {
				multiplayerCollection.UpdateGhost (ghost);
			}
		}

		public void RemoveGhost (Ghost ghost) {
			if (multiplayerCollection != null) {
				multiplayerCollection.RemoveGhost (ghost);
			}
		}

		public void AsyncFetchIncidentsForGhost (Ghost ghost, Action<IList<IIncident>> resultHandler) {
			if (multiplayerCollection != null) {
				multiplayerCollection.AsyncFetchIncidentsForGhost (ghost, (IList<IIncident> mutableIncidents) => {
					// Copies the result into a new list before handing it on.
					IList<IIncident> immutableIncidents = mutableIncidents.Cast<IIncident> ().ToList();
					resultHandler (immutableIncidents);
				});
			}
			else {
				// With no collection, the handler is called synchronously with an empty list.
				resultHandler(new List<IIncident>());
			}
		}

		public IList<Ghost> ghosts {
			get {
				if (multiplayerCollection != null) {
					return multiplayerCollection.ghosts;
				}
				else {
                    return new List<Ghost>();
				}
			}
		}

		#endregion

		void Awake () {
			_eventHelper.AddListener (Constants.kEvent_MultiplayerCollectionPlayersUpdated, (object source, DynamicEvent.Args data) => {
				DynamicEvent.Raise (Constants.kEvent_MultiplayerPlaythroughsUpdated);
			});
			_eventHelper.AddListener (Constants.kEvent_MultiplayerCollectionIncidentsUpdated, (object source, DynamicEvent.Args data) => {
				DynamicEvent.Raise (Constants.kEvent_MultiplayerIncidentsUpdated);
			});
			_eventHelper.AddListener (Constants.kEvent_MultiplayerLoggedIn, (object source, DynamicEvent.Args data) => {
				OnMultiplayerLoggedIn ();
			});
		}

		void OnDestroy () {
			// Removes the listeners added in Awake so destroyed instances no longer receive
			// events.
			_eventHelper.RemoveAllListeners ();
		}

		void Update () {
			// Drives the collection's timer each frame.
			if (multiplayerCollection != null) {
				multiplayerCollection.Update ();
				if (_tryMultiplayerRefresh) {
					multiplayerCollection.TriggerRefresh ();
					// The flag is cleared only when a collection exists, so a refresh asked for
					// before login or setup is applied once the collection is created.
					_tryMultiplayerRefresh = false;
				}
			}
		}

		private SaveUploader parseSaveUploader {
			get {
				// Reading this property creates the uploader as a side effect; once created it is
				// kept even if the login state later changes.
				if (_parseSaveUploader == null && Constants.kEnableSaveToParse && isLoggedIn) {
					_parseSaveUploader = new SaveUploader ();
				}
				return _parseSaveUploader;
			}
		}

		private MultiplayerCollection multiplayerCollection {
			get {
				if (_multiplayerCollection == null && isLoggedIn && game != null && game.isGameSetupComplete) {
					// Adding the component runs its Awake, which adds the data provider and resets
					// it; its Start later loads the offline ghosts.
					_multiplayerCollection = gameObject.AddComponent<MultiplayerCollection> ();
				}
				return _multiplayerCollection;
			}
		}

		private void OnMultiplayerLoggedIn () {
			Refresh ();
		}

		public static readonly bool multiplayerEnabled = true;

		private SaveUploader _parseSaveUploader;
		private MultiplayerCollection _multiplayerCollection;
		/// <summary>
		/// Local incidents are never cleared here; Reset only resets the collection.
		/// </summary>
		private IList<IIncident> _localIncidents = new List<IIncident> ();
		private DynamicEventHelper _eventHelper = new DynamicEventHelper ();
		private bool _tryMultiplayerRefresh;

		private static Game.IGame game { get { return Game.Static.game; } }
	}

}
