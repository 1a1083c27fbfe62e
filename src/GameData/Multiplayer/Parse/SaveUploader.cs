using System.Collections.Generic;
using Parse;

namespace GameData.Multiplayer.Parse {
	/// <summary>
	/// Uploads this playthrough to the server as a "Playthrough" object, in the fields a Ghost is
	/// read back from, and uploads the player's incidents linked to it.
	/// </summary>
	public class SaveUploader {
		public ParseObject currentPlaythrough {
			get {
				return _currentPlaythrough;
			}
		}

		public string currentPlaythroughObjectId {
			get {
				return _currentPlaythrough == null ? null : _currentPlaythrough.ObjectId;
			}
		}

		/// <summary>
		/// A new playthrough object for the current seed, saved at once so it has an id to share.
		/// </summary>
		public void StartNewPlaythrough() {
			var playthrough = new ParseObject(Constants.kPlaythroughClassParseName);
			playthrough.ACL = ParseHelpers.defaultACL;
			playthrough["user"] = ParseUser.CurrentUser;
			playthrough["saveVersion"] = Constants.kParseCurrentSaveVersion;
			playthrough["seed"] = Static.random == null ? 0 : Static.random.seedIndex;
			playthrough["completedTrip"] = false;
			_currentPlaythrough = playthrough;
			Save(playthrough);
		}

		/// <summary>
		/// Writes the ghost's route, position and clock time (in minutes) into the current
		/// playthrough object, starting one first if there is none.
		/// </summary>
		public void UploadUpdatedPlaythrough(Ghost ghost) {
			if (_currentPlaythrough == null) {
				StartNewPlaythrough();
			}
			var playthrough = _currentPlaythrough;
			playthrough["routeHistory"] = ghost.routeHistory.parseData;
			playthrough["completedTrip"] = ghost.completedTrip;
			if (ghost.uncensoredName != null) {
				playthrough["playerName"] = ghost.uncensoredName;
			}
			playthrough["coordinates"] = new List<float> { ghost.coordinates.x, ghost.coordinates.y };
			playthrough["clockTime"] = ghost.time.minutes;
			playthrough["saveVersion"] = Constants.kParseCurrentSaveVersion;
			Save(playthrough);
		}

		/// <summary>
		/// Uploads a valid incident with its user and playthrough, so it can be fetched for this
		/// playthrough's ghost.
		/// </summary>
		public void UploadIncident(IIncident incident) {
			if (!incident.isValid) {
				return;
			}
			var incidentObject = incident.parseObject;
			if (incidentObject == null) {
				return;
			}
			incidentObject["user"] = ParseUser.CurrentUser;
			if (_currentPlaythrough != null) {
				incidentObject["playthrough"] = _currentPlaythrough;
			}
			Save(incidentObject);
		}

		private static void Save(ParseObject parseObject) {
			parseObject.SaveAsync().ContinueWith(task => {
				if (task.IsFaulted) {
					UnityEngine.Debug.LogWarning("Upload of " + parseObject.ClassName + " failed: " + task.Exception.GetBaseException().Message);
				}
			});
		}

		private ParseObject _currentPlaythrough;
	}
}
