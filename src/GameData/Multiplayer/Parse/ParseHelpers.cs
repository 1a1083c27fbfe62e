using Parse;

namespace GameData.Multiplayer.Parse {
	/// <summary>
	/// Settings shared by everything the game uploads to the server.
	/// </summary>
	public static class ParseHelpers {
		/// <summary>
		/// Owned by the signed-in user and readable by everyone, so other players can see the
		/// uploads as ghosts and incidents.
		/// </summary>
		public static ParseACL defaultACL {
			get {
				return new ParseACL(ParseUser.CurrentUser) { PublicReadAccess = true };
			}
		}
	}
}
