// Stands in for Unity's Resources and TextAsset: assets are the files under the Resources folder next
// to the binaries, found by path without extension (any extension, case-insensitive). A TextAsset holds
// the file's text and bytes; Sprite, Texture2D and AudioClip are blank placeholders for a file that is
// there; a ScriptableObject asset is a .json file of its serialized fields, where a reference to another
// asset (a sprite) is that asset's path; anything else (or no file) loads as null.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace UnityEngine
{
	public class TextAsset : Object
	{
		readonly byte[] _bytes;

		public TextAsset(string text) { _bytes = Encoding.UTF8.GetBytes(text ?? ""); }
		internal TextAsset(byte[] bytes) { _bytes = bytes; }

		public string text
		{
			get
			{
				int start = _bytes.Length >= 3 && _bytes[0] == 0xEF && _bytes[1] == 0xBB && _bytes[2] == 0xBF ? 3 : 0;
				return Encoding.UTF8.GetString(_bytes, start, _bytes.Length - start);
			}
		}

		public byte[] bytes { get { return _bytes; } }

		public override string ToString() { return text; }
	}

	public static class Resources
	{
		static readonly Dictionary<string, Object> s_cache = new Dictionary<string, Object>();

		static string Root { get { return Path.Combine(AppContext.BaseDirectory, "Resources"); } }

		public static T Load<T>(string path) where T : Object { return (T)Load(path, typeof(T)); }

		public static Object Load(string path, Type systemTypeInstance)
		{
			string file = FindFile(path);
			return file == null ? null : LoadFile(file, systemTypeInstance);
		}

		public static T[] LoadAll<T>(string path) where T : Object { return LoadAll(path, typeof(T)).Cast<T>().ToArray(); }

		public static Object[] LoadAll(string path, Type systemTypeInstance)
		{
			string dir = FindDirectory(path);
			var files = new List<string>();
			if (dir != null) files.AddRange(Directory.GetFiles(dir, "*", SearchOption.AllDirectories).OrderBy(f => f, StringComparer.Ordinal));
			else
			{
				string file = FindFile(path);
				if (file != null) files.Add(file);
			}
			return files.Select(f => LoadFile(f, systemTypeInstance)).Where(o => o != null).ToArray();
		}

		static Object LoadFile(string file, Type type)
		{
			string key = file + "|" + type.FullName;
			Object cached;
			if (s_cache.TryGetValue(key, out cached) && cached) return cached;
			string name = Path.GetFileNameWithoutExtension(file);
			Object result = null;
			if (type == typeof(Sprite)) result = Sprite.Placeholder(name);
			else if (type == typeof(Texture2D) || type == typeof(Texture)) result = Texture2D.Placeholder(name);
			else if (type == typeof(AudioClip)) result = AudioClip.Placeholder(name);
			else if (type.IsAssignableFrom(typeof(TextAsset))) result = new TextAsset(File.ReadAllBytes(file)) { name = name };
			else if (typeof(ScriptableObject).IsAssignableFrom(type) && !type.IsAbstract && file.EndsWith(".json", StringComparison.OrdinalIgnoreCase))
			{
				// A ScriptableObject asset: its serialized fields, written as JSON.
				ScriptableObject asset = ScriptableObject.CreateInstance(type);
				asset.name = name;
				Newtonsoft.Json.JsonConvert.PopulateObject(File.ReadAllText(file), asset,
					new Newtonsoft.Json.JsonSerializerSettings { Converters = { new AssetReference() } });
				result = asset;
			}
			if (result != null) s_cache[key] = result;
			return result;
		}

		static string FindFile(string path)
		{
			string[] parts = path.Replace('\\', '/').Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
			if (parts.Length == 0) return null;
			string dir = Walk(parts.Take(parts.Length - 1));
			if (dir == null) return null;
			string last = parts[parts.Length - 1];
			return Directory.GetFiles(dir).OrderBy(f => f, StringComparer.Ordinal)
				.FirstOrDefault(f => string.Equals(Path.GetFileNameWithoutExtension(f), last, StringComparison.OrdinalIgnoreCase)
					&& !f.EndsWith(".meta", StringComparison.OrdinalIgnoreCase));
		}

		static string FindDirectory(string path)
		{
			return Walk(path.Replace('\\', '/').Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries));
		}

		/// <summary>Reads an asset's field that refers to another asset, written as that asset's path.</summary>
		sealed class AssetReference : Newtonsoft.Json.JsonConverter
		{
			public override bool CanConvert(Type objectType) { return typeof(Object).IsAssignableFrom(objectType); }

			public override object ReadJson(Newtonsoft.Json.JsonReader reader, Type objectType, object existingValue, Newtonsoft.Json.JsonSerializer serializer)
			{
				return reader.Value == null ? null : Load((string)reader.Value, objectType);
			}

			public override void WriteJson(Newtonsoft.Json.JsonWriter writer, object value, Newtonsoft.Json.JsonSerializer serializer) { throw new NotSupportedException(); }
		}

		// Follows folder names case-insensitively from the Resources folder.
		static string Walk(IEnumerable<string> folders)
		{
			string dir = Root;
			if (!Directory.Exists(dir)) return null;
			foreach (var part in folders)
			{
				string next = Directory.GetDirectories(dir).FirstOrDefault(d => string.Equals(Path.GetFileName(d), part, StringComparison.OrdinalIgnoreCase));
				if (next == null) return null;
				dir = next;
			}
			return dir;
		}
	}
}
