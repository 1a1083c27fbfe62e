// Stand-in for the Parse SDK's ParseObject: an object of a named class with keyed values, kept in
// the local store (ParseStore). Saving gives it an object id and timestamps; fetching reads it back.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace Parse {
	public class ParseObject {
		private readonly Dictionary<string, object> _data = new Dictionary<string, object>();

		public ParseObject(string className) {
			ClassName = className;
		}

		public static ParseObject Create(string className) {
			return new ParseObject(className);
		}

		public static ParseQuery<ParseObject> GetQuery(string className) {
			return new ParseQuery<ParseObject>(className);
		}

		public string ClassName { get; }

		public string ObjectId { get; private set; }

		public DateTime? CreatedAt { get; private set; }

		public DateTime? UpdatedAt { get; private set; }

		public ParseACL ACL { get; set; }

		public object this[string key] {
			get {
				lock (_data) {
					if (!_data.TryGetValue(key, out var value)) {
						throw new KeyNotFoundException("The key '" + key + "' was not found on this ParseObject.");
					}
					return value;
				}
			}
			set {
				lock (_data) {
					_data[key] = value;
				}
			}
		}

		public bool ContainsKey(string key) {
			lock (_data) {
				return _data.ContainsKey(key);
			}
		}

		public T Get<T>(string key) {
			return (T)ParseStore.ConvertTo(this[key], typeof(T));
		}

		public Task SaveAsync() {
			try {
				Save();
				return Task.CompletedTask;
			}
			catch (Exception e) {
				return Task.FromException(e);
			}
		}

		/// <summary>Reads the saved values back from the store, replacing the ones held here.</summary>
		public Task<ParseObject> FetchAsync() {
			try {
				lock (ParseStore.storeLock) {
					var record = ObjectId == null ? null : ParseStore.LoadClass(ClassName)[ObjectId] as JObject;
					if (record == null) {
						throw new KeyNotFoundException("No " + ClassName + " object with id " + ObjectId + " in the store.");
					}
					LoadRecord(record);
				}
				return Task.FromResult(this);
			}
			catch (Exception e) {
				return Task.FromException<ParseObject>(e);
			}
		}

		/// <summary>Writes this object's values to its class in the store.</summary>
		internal void Save() {
			lock (ParseStore.storeLock) {
				var now = DateTime.UtcNow;
				var data = new JObject();
				lock (_data) {
					foreach (var pair in _data) {
						data[pair.Key] = ParseStore.Encode(pair.Value);
					}
				}
				var records = ParseStore.LoadClass(ClassName);
				if (ObjectId == null) {
					do {
						ObjectId = ParseStore.NewObjectId();
					} while (records[ObjectId] != null);
					CreatedAt = now;
				}
				UpdatedAt = now;
				var record = new JObject {
					{ "createdAt", ParseStore.EncodeDate(CreatedAt ?? now) },
					{ "updatedAt", ParseStore.EncodeDate(now) },
					{ "data", data },
				};
				if (ACL != null) {
					record["ACL"] = ACL.Encode();
				}
				records[ObjectId] = record;
				ParseStore.SaveClass(ClassName, records);
			}
		}

		internal void LoadRecord(JObject record) {
			CreatedAt = ParseStore.DecodeDate((string)record["createdAt"]);
			UpdatedAt = ParseStore.DecodeDate((string)record["updatedAt"]);
			var acl = record["ACL"] as JObject;
			ACL = acl == null ? null : ParseACL.Decode(acl);
			var data = (JObject)record["data"];
			lock (_data) {
				_data.Clear();
				foreach (var property in data.Properties()) {
					_data[property.Name] = ParseStore.Decode(property.Value);
				}
			}
		}

		/// <summary>The value a query looks at for a key, including the built-in id and dates.</summary>
		internal object ValueForQuery(string key) {
			switch (key) {
				case "objectId":
					return ObjectId;
				case "createdAt":
					return CreatedAt;
				case "updatedAt":
					return UpdatedAt;
				default:
					lock (_data) {
						return _data.TryGetValue(key, out var value) ? value : null;
					}
			}
		}

		/// <summary>An object known only by its class and id, as a pointer to it is read.</summary>
		internal static ParseObject CreateWithoutData(string className, string objectId) {
			var parseObject = className == ParseUser.kClassName ? new ParseUser() : new ParseObject(className);
			parseObject.ObjectId = objectId;
			return parseObject;
		}
	}
}
