using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using DalbeVel.Utils.Tasks;
using Parse;
using UnityEngine;

namespace GameData.Multiplayer.Parse {
	/// <summary>
	/// Fetches other playthroughs and incidents from the server. The queries run on a worker
	/// thread; ghosts and incidents are built and handed over on the main thread.
	/// </summary>
	public class MultiplayerDataProvider : MonoBehaviour {
		private const string kIncidentClassParseName = "Incident";

		public bool isRefreshing {
			get {
				return _isRefreshing;
			}
		}

		/// <summary>
		/// The most recently updated playthroughs of the current seed (other than this one) and the
		/// most recent incidents of other playthroughs. The handler is not called if the fetch
		/// fails.
		/// </summary>
		public void AsyncFetchPlaythroughsAndIncidents(int numGhosts, int numIncidents, Action<IList<Ghost>, IList<IIncident>> resultHandler) {
			_isRefreshing = true;
			int seed = Constants.kDebugGetParsePlayersWithZeroSeed || Static.random == null ? 0 : Static.random.seedIndex;
			var currentPlaythrough = Static.multiplayerData == null ? null : Static.multiplayerData.currentPlaythrough;
			var currentPlaythroughId = currentPlaythrough == null ? null : currentPlaythrough.ObjectId;

			Task.Run(() => {
				var playthroughs = ParseObject.GetQuery(Constants.kPlaythroughClassParseName)
					.WhereGreaterThanOrEqualTo("saveVersion", Constants.kParseMinimumSaveVersionToGetFromServer)
					.WhereEqualTo("seed", seed)
					.WhereNotEqualTo("objectId", currentPlaythroughId)
					.OrderByDescending("updatedAt")
					.Limit(numGhosts)
					.FindAsync().Result.ToList();
				var incidents = ParseObject.GetQuery(kIncidentClassParseName)
					.WhereNotEqualTo("playthrough", currentPlaythrough)
					.OrderByDescending("createdAt")
					.Limit(numIncidents)
					.FindAsync().Result.ToList();
				return new KeyValuePair<List<ParseObject>, List<ParseObject>>(playthroughs, incidents);
			}).ContinueWith(task => {
				TaskUtils.RunOnMainThread(() => {
					_isRefreshing = false;
					if (task.IsFaulted || task.IsCanceled) {
						Debug.LogWarning("Multiplayer refresh failed: " + (task.Exception == null ? "cancelled" : task.Exception.GetBaseException().Message));
						return;
					}
					IList<Ghost> ghosts = task.Result.Key.Select(Ghost.GhostWithPlaythroughParseObject).Where(ghost => ghost != null).ToList();
					IList<IIncident> incidents = task.Result.Value.Select(IncidentWithParseObject).Where(incident => incident != null).ToList();
					resultHandler(ghosts, incidents);
				});
			});
		}

		/// <summary>
		/// The incidents uploaded with the ghost's playthrough, in clock time order; none for a
		/// ghost that has no playthrough on the server.
		/// </summary>
		public void AsyncFetchIncidentsForGhost(Ghost ghost, Action<IList<IIncident>> resultHandler) {
			var playthrough = ghost.parsePlaythrough;
			if (playthrough == null || playthrough.ObjectId == null) {
				resultHandler(new List<IIncident>());
				return;
			}
			Task.Run(() => {
				return ParseObject.GetQuery(kIncidentClassParseName)
					.WhereEqualTo("playthrough", playthrough)
					.FindAsync().Result.ToList();
			}).ContinueWith(task => {
				TaskUtils.RunOnMainThread(() => {
					var incidents = new List<IIncident>();
					if (task.IsFaulted || task.IsCanceled) {
						Debug.LogWarning("Fetching a ghost's incidents failed: " + (task.Exception == null ? "cancelled" : task.Exception.GetBaseException().Message));
					}
					else {
						incidents.AddRange(task.Result.Select(IncidentWithParseObject).Where(incident => incident != null));
						incidents.Sort((lhs, rhs) => lhs.clockTime.CompareTo(rhs.clockTime));
					}
					resultHandler(incidents);
				});
			});
		}

		/// <summary>
		/// The ghost of the playthrough with that id, or null if there is none or it is not valid.
		/// </summary>
		public void AsyncFetchGhostForPlaythroughId(string playthroughId, Action<Ghost> resultHandler) {
			ParseObject.GetQuery(Constants.kPlaythroughClassParseName).GetAsync(playthroughId).ContinueWith(task => {
				TaskUtils.RunOnMainThread(() => {
					resultHandler(task.IsFaulted || task.IsCanceled ? null : Ghost.GhostWithPlaythroughParseObject(task.Result));
				});
			});
		}

		/// <summary>
		/// Reads an incident back from the fields Game.Incident writes; null if a field is missing
		/// or the incident is not valid.
		/// </summary>
		private static IIncident IncidentWithParseObject(ParseObject incidentObject) {
			try {
				var incident = new Game.Incident();
				incident.text = incidentObject.Get<string>("text");
				incident.transportType = incidentObject.ContainsKey("transportType") ? incidentObject.Get<string>("transportType") : null;
				incident.coordinates = CoordinatesFromString(incidentObject.Get<string>("coordinates"));
				incident.clockTime = Utils.Time.ForMinutes(incidentObject.Get<float>("clockTime"));
				if (incidentObject.ContainsKey("gameEvent")) {
					// Stored with a 'k' in front of the event name.
					incident.gameEvent = incidentObject.Get<string>("gameEvent").Substring(1);
				}
				incident.money = MoneyValue.ForPence(incidentObject.Get<long>("moneyInPence"));
				incident.health = incidentObject.Get<int>("health");
				incident.dayAdjustedForDateLine = incidentObject.Get<int>("dayAdjustedForDateLine");
				return incident.isValid ? incident : null;
			}
			catch (Exception) {
				return null;
			}
		}

		/// <summary>
		/// Coordinates written as "{x, y}" with '.' as the decimal separator.
		/// </summary>
		private static Vector2 CoordinatesFromString(string coordinates) {
			var parts = coordinates.Trim('{', '}').Split(new[] { ", " }, StringSplitOptions.None);
			return new Vector2(float.Parse(parts[0], CultureInfo.InvariantCulture), float.Parse(parts[1], CultureInfo.InvariantCulture));
		}

		private bool _isRefreshing;
	}
}
