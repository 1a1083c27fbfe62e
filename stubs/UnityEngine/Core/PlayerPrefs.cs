// Stands in for Unity's PlayerPrefs: kept in playerprefs.json in Application.persistentDataPath.
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
	/// <summary>
	/// Holds only int and float values. Unity's GetString/SetString, DeleteKey and GetInt(key)
	/// without a default are not in this stub.
	/// </summary>
	public static class PlayerPrefs
	{
		static Dictionary<string, JToken> s_values;

		static string FilePath { get { return Path.Combine(Application.persistentDataPath, "playerprefs.json"); } }

		static Dictionary<string, JToken> Values
		{
			get
			{
				if (s_values == null)
				{
					s_values = new Dictionary<string, JToken>();
					if (File.Exists(FilePath))
					{
						var o = JObject.Parse(File.ReadAllText(FilePath));
						foreach (var p in o.Properties()) s_values[p.Name] = p.Value;
					}
				}
				return s_values;
			}
		}

		internal static void Reload() { s_values = null; }

		public static void SetInt(string key, int value) { Values[key] = new JValue(value); }
		public static void SetFloat(string key, float value) { Values[key] = new JValue(value); }

		public static int GetInt(string key, int defaultValue)
		{
			JToken v;
			return Values.TryGetValue(key, out v) && v.Type == JTokenType.Integer ? v.Value<int>() : defaultValue;
		}

		public static float GetFloat(string key) { return GetFloat(key, 0f); }
		public static float GetFloat(string key, float defaultValue)
		{
			JToken v;
			return Values.TryGetValue(key, out v) && v.Type == JTokenType.Float ? v.Value<float>() : defaultValue;
		}

		public static bool HasKey(string key) { return Values.ContainsKey(key); }
		public static void DeleteAll() { Values.Clear(); }

		public static void Save()
		{
			var o = new JObject();
			foreach (var pair in Values) o[pair.Key] = pair.Value;
			File.WriteAllText(FilePath, o.ToString());
		}
	}
}
