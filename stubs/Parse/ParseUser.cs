// Stand-in for the Parse SDK's ParseUser: a user object in the local store's "_User" class. Signing
// up stores the user and makes it the current user, which is remembered in the data folder.
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace Parse {
	public class ParseUser : ParseObject {
		internal const string kClassName = "_User";

		private static ParseUser _currentUser;
		private static bool _currentUserLoaded;
		private static string _currentUserDataPath;
		private string _password;

		public ParseUser() : base(kClassName) { }

		public string Username {
			get { return ContainsKey("username") ? Get<string>("username") : null; }
			set { this["username"] = value; }
		}

		public string Password {
			set { _password = value; }
		}

		/// <summary>The signed-up user of this data folder, or null when there is none.</summary>
		public static ParseUser CurrentUser {
			get {
				lock (ParseStore.storeLock) {
					var dataPath = UnityEngine.Application.persistentDataPath;
					if (!_currentUserLoaded || _currentUserDataPath != dataPath) {
						_currentUserLoaded = true;
						_currentUserDataPath = dataPath;
						_currentUser = LoadCurrentUser();
					}
					return _currentUser;
				}
			}
		}

		/// <summary>Stores a new user; fails if the name is taken or the name or password is missing.</summary>
		public Task SignUpAsync() {
			try {
				lock (ParseStore.storeLock) {
					if (string.IsNullOrEmpty(Username) || string.IsNullOrEmpty(_password)) {
						throw new InvalidOperationException("A user needs a username and a password to sign up.");
					}
					foreach (var record in ParseStore.LoadClass(kClassName).Properties()) {
						if ((string)record.Value["data"]["username"] == Username) {
							throw new InvalidOperationException("The username " + Username + " is already taken.");
						}
					}
					this["passwordHash"] = Hash(_password);
					_password = null;
					Save();
					_currentUser = this;
					_currentUserLoaded = true;
					_currentUserDataPath = UnityEngine.Application.persistentDataPath;
					Directory.CreateDirectory(ParseStore.rootPath);
					File.WriteAllText(currentUserPath, ObjectId);
				}
				return Task.CompletedTask;
			}
			catch (Exception e) {
				return Task.FromException(e);
			}
		}

		private static string currentUserPath => Path.Combine(ParseStore.rootPath, "currentUser");

		private static ParseUser LoadCurrentUser() {
			if (!File.Exists(currentUserPath)) {
				return null;
			}
			var objectId = File.ReadAllText(currentUserPath).Trim();
			var record = ParseStore.LoadClass(kClassName)[objectId] as JObject;
			if (record == null) {
				return null;
			}
			var user = (ParseUser)CreateWithoutData(kClassName, objectId);
			user.LoadRecord(record);
			return user;
		}

		private static string Hash(string password) {
			using (var sha = SHA256.Create()) {
				return System.Convert.ToBase64String(sha.ComputeHash(Encoding.UTF8.GetBytes(password)));
			}
		}
	}
}
