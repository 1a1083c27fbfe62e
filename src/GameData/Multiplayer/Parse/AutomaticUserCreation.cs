using System;
using DalbeVel.Utils.Tasks;
using Parse;

namespace GameData.Multiplayer.Parse {
	/// <summary>
	/// Logs the player in without asking anything: the user signed up on this device is used, and
	/// if there is none, one is signed up with a generated name and password. Raises
	/// "MultiplayerLoggedIn" on the main thread once logged in.
	/// </summary>
	public static class AutomaticUserCreation {
		public static bool isLoggedIn {
			get {
				return ParseUser.CurrentUser != null;
			}
		}

		public static void InitiateLogin() {
			if (isLoggedIn) {
				DynamicEvent.Raise(Constants.kEvent_MultiplayerLoggedIn);
				return;
			}
			// A sign-up already under way will raise the event itself.
			if (_isSigningUp) {
				return;
			}
			_isSigningUp = true;

			var user = new ParseUser {
				Username = Guid.NewGuid().ToString("N"),
				Password = Guid.NewGuid().ToString("N"),
			};
			user.SignUpAsync().ContinueWith(task => {
				TaskUtils.RunOnMainThread(() => {
					_isSigningUp = false;
					if (task.IsFaulted || task.IsCanceled) {
						UnityEngine.Debug.LogWarning("Multiplayer sign-up failed: " + (task.Exception == null ? "cancelled" : task.Exception.GetBaseException().Message));
					}
					else {
						DynamicEvent.Raise(Constants.kEvent_MultiplayerLoggedIn);
					}
				});
			});
		}

		private static bool _isSigningUp;
	}
}
