// Stand-in for the Parse SDK's ParseACL: who may read and write an object. The local store keeps it
// with the object; there is only one player, so nothing is refused on its account.
using Newtonsoft.Json.Linq;

namespace Parse {
	public class ParseACL {
		private readonly string _ownerId;

		public ParseACL(ParseUser owner) {
			_ownerId = owner == null ? null : owner.ObjectId;
		}

		public bool PublicReadAccess { get; set; }

		internal JObject Encode() {
			return new JObject {
				{ "__type", "ACL" },
				{ "owner", _ownerId },
				{ "publicRead", PublicReadAccess },
			};
		}

		internal static ParseACL Decode(JObject encoded) {
			var acl = new ParseACL((string)encoded["owner"]);
			acl.PublicReadAccess = (bool?)encoded["publicRead"] ?? false;
			return acl;
		}

		private ParseACL(string ownerId) {
			_ownerId = ownerId;
		}
	}
}
