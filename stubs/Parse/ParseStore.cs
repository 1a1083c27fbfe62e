// Stand-in for the Parse SDK's server: a local store in the data folder. Each class is a JSON file
// under Application.persistentDataPath/parse/, mapping object ids to their records; saved files
// are kept under parse/files/. Values are encoded the way Parse sends them (pointers, files,
// dates as typed objects) and decoded back into dictionaries, lists, longs and doubles.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Parse {
	internal static class ParseStore {
		/// <summary>All reads and writes of the store take this lock; callers run on worker threads too.</summary>
		internal static readonly object storeLock = new object();

		private static readonly Random _idRandom = new Random();
		private const string kIdCharacters = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789";

		internal static string rootPath => Path.Combine(UnityEngine.Application.persistentDataPath, "parse");

		internal static string filesPath => Path.Combine(rootPath, "files");

		private static string PathForClass(string className) => Path.Combine(rootPath, className + ".json");

		internal static string NewObjectId() {
			lock (_idRandom) {
				var chars = new char[10];
				for (int i = 0; i < chars.Length; i++) {
					chars[i] = kIdCharacters[_idRandom.Next(kIdCharacters.Length)];
				}
				return new string(chars);
			}
		}

		/// <summary>The records of a class by object id; empty when the class has none yet.</summary>
		internal static JObject LoadClass(string className) {
			var path = PathForClass(className);
			if (!File.Exists(path)) {
				return new JObject();
			}
			using (var reader = new JsonTextReader(new StringReader(File.ReadAllText(path)))) {
				reader.DateParseHandling = DateParseHandling.None;
				return JObject.Load(reader);
			}
		}

		internal static void SaveClass(string className, JObject records) {
			Directory.CreateDirectory(rootPath);
			var path = PathForClass(className);
			var temporaryPath = path + ".tmp";
			File.WriteAllText(temporaryPath, records.ToString(Formatting.Indented));
			if (File.Exists(path)) {
				File.Delete(path);
			}
			File.Move(temporaryPath, path);
		}

		internal static string EncodeDate(DateTime date) {
			// The round-trip "o" format keeps seven fractional digits, while the Parse SDK writes
			// ISO dates to the millisecond, so times saved and fetched here keep precision Parse
			// would drop.
			return date.ToUniversalTime().ToString("o", CultureInfo.InvariantCulture);
		}

		internal static DateTime DecodeDate(string iso) {
			return DateTime.Parse(iso, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
		}

		internal static JToken Encode(object value) {
			switch (value) {
				case null:
					return JValue.CreateNull();
				case ParseObject parseObject:
					if (parseObject.ObjectId == null) {
						parseObject.Save();
					}
					return new JObject {
						{ "__type", "Pointer" },
						{ "className", parseObject.ClassName },
						{ "objectId", parseObject.ObjectId },
					};
				case ParseFile file:
					return new JObject {
						{ "__type", "File" },
						{ "name", file.Name },
						{ "url", file.Url == null ? null : file.Url.AbsoluteUri },
					};
				case ParseACL acl:
					return acl.Encode();
				case DateTime date:
					return new JObject {
						{ "__type", "Date" },
						{ "iso", EncodeDate(date) },
					};
				case string text:
					return new JValue(text);
				case bool flag:
					return new JValue(flag);
				case IDictionary dictionary: {
					var result = new JObject();
					foreach (DictionaryEntry entry in dictionary) {
						result[System.Convert.ToString(entry.Key, CultureInfo.InvariantCulture)] = Encode(entry.Value);
					}
					return result;
				}
				case IEnumerable list: {
					var result = new JArray();
					foreach (var element in list) {
						result.Add(Encode(element));
					}
					return result;
				}
				case IConvertible number when number.GetTypeCode() != TypeCode.Object:
					return new JValue(value);
				default:
					throw new ArgumentException("Invalid type for a Parse value: " + value.GetType());
			}
		}

		internal static object Decode(JToken token) {
			switch (token.Type) {
				case JTokenType.Object: {
					var obj = (JObject)token;
					var type = (string)obj["__type"];
					if (type == "Pointer") {
						return ParseObject.CreateWithoutData((string)obj["className"], (string)obj["objectId"]);
					}
					if (type == "File") {
						var url = (string)obj["url"];
						return new ParseFile((string)obj["name"], url == null ? null : new Uri(url));
					}
					if (type == "Date") {
						return DecodeDate((string)obj["iso"]);
					}
					if (type == "ACL") {
						return ParseACL.Decode(obj);
					}
					var dictionary = new Dictionary<string, object>();
					foreach (var property in obj.Properties()) {
						dictionary[property.Name] = Decode(property.Value);
					}
					return dictionary;
				}
				case JTokenType.Array: {
					var list = new List<object>();
					foreach (var element in (JArray)token) {
						list.Add(Decode(element));
					}
					return list;
				}
				case JTokenType.Integer:
					return token.Value<long>();
				case JTokenType.Float:
					return token.Value<double>();
				case JTokenType.String:
					return token.Value<string>();
				case JTokenType.Boolean:
					return token.Value<bool>();
				case JTokenType.Null:
				case JTokenType.Undefined:
					return null;
				default:
					return token.ToString();
			}
		}

		/// <summary>
		/// Turns a decoded value into the type a caller asks for: numbers between numeric types,
		/// lists and string-keyed dictionaries element by element.
		/// </summary>
		internal static object ConvertTo(object value, Type type) {
			if (value == null) {
				return type.IsValueType ? Activator.CreateInstance(type) : null;
			}
			if (type.IsInstanceOfType(value)) {
				return value;
			}
			if (type.IsGenericType) {
				var definition = type.GetGenericTypeDefinition();
				var arguments = type.GetGenericArguments();
				if (value is IList sourceList && arguments.Length == 1
					&& (definition == typeof(IList<>) || definition == typeof(List<>) || definition == typeof(IEnumerable<>)
						|| definition == typeof(ICollection<>) || definition == typeof(IReadOnlyList<>))) {
					var result = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(arguments[0]));
					foreach (var element in sourceList) {
						result.Add(ConvertTo(element, arguments[0]));
					}
					return result;
				}
				if (value is IDictionary sourceDictionary && arguments.Length == 2 && arguments[0] == typeof(string)
					&& (definition == typeof(IDictionary<,>) || definition == typeof(Dictionary<,>))) {
					var result = (IDictionary)Activator.CreateInstance(typeof(Dictionary<,>).MakeGenericType(arguments));
					foreach (DictionaryEntry entry in sourceDictionary) {
						result[System.Convert.ToString(entry.Key, CultureInfo.InvariantCulture)] = ConvertTo(entry.Value, arguments[1]);
					}
					return result;
				}
				if (definition == typeof(Nullable<>)) {
					return ConvertTo(value, arguments[0]);
				}
			}
			if (value is IConvertible && (type.IsPrimitive || type == typeof(string) || type == typeof(decimal))) {
				return System.Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
			}
			throw new InvalidCastException("Cannot convert " + value.GetType() + " to " + type);
		}

		/// <summary>Orders query values: nulls first, then numbers, dates and strings by their kind.</summary>
		internal static int CompareValues(object lhs, object rhs) {
			if (lhs == null || rhs == null) {
				return (lhs == null ? 0 : 1) - (rhs == null ? 0 : 1);
			}
			if (IsNumber(lhs) && IsNumber(rhs)) {
				return System.Convert.ToDouble(lhs, CultureInfo.InvariantCulture).CompareTo(System.Convert.ToDouble(rhs, CultureInfo.InvariantCulture));
			}
			if (lhs is DateTime lhsDate && rhs is DateTime rhsDate) {
				return lhsDate.ToUniversalTime().CompareTo(rhsDate.ToUniversalTime());
			}
			return string.CompareOrdinal(System.Convert.ToString(lhs, CultureInfo.InvariantCulture), System.Convert.ToString(rhs, CultureInfo.InvariantCulture));
		}

		internal static bool ValuesEqual(object lhs, object rhs) {
			if (lhs is ParseObject lhsObject && rhs is ParseObject rhsObject) {
				return lhsObject.ClassName == rhsObject.ClassName && lhsObject.ObjectId != null && lhsObject.ObjectId == rhsObject.ObjectId;
			}
			if (lhs == null || rhs == null) {
				return lhs == null && rhs == null;
			}
			if (IsNumber(lhs) && IsNumber(rhs)) {
				return System.Convert.ToDouble(lhs, CultureInfo.InvariantCulture) == System.Convert.ToDouble(rhs, CultureInfo.InvariantCulture);
			}
			return lhs.Equals(rhs);
		}

		private static bool IsNumber(object value) {
			switch (Type.GetTypeCode(value.GetType())) {
				case TypeCode.Byte: case TypeCode.SByte: case TypeCode.Int16: case TypeCode.UInt16:
				case TypeCode.Int32: case TypeCode.UInt32: case TypeCode.Int64: case TypeCode.UInt64:
				case TypeCode.Single: case TypeCode.Double: case TypeCode.Decimal:
					return true;
				default:
					return false;
			}
		}
	}
}
