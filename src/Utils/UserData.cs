using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace Utils
{
	/// <summary>
	/// The player's own data: named entries such as "Saves/Save3.bson", each a file under the
	/// UserData folder of Application.persistentDataPath, with '/' between folder names. Ints are
	/// entries holding the number as text.
	/// While auto-flush is disabled, writes and removals are held in memory (and seen by reads) and
	/// reach the disk together when it is resumed. In debug test mode the entries are held in
	/// memory only, starting empty, so tests leave the player's data alone.
	/// </summary>
	public static class UserData
	{
		const string kFolderName = "UserData";

		static int _autoFlushDisableCount = 0;
		// Entries changed while auto-flush is disabled; null marks a removal.
		static readonly Dictionary<string, byte[]> _unflushedEntries = new Dictionary<string, byte[]>();

		static bool _debugTestModeEnabled = false;
		static readonly Dictionary<string, byte[]> _testModeEntries = new Dictionary<string, byte[]>();

		public static bool debugTestModeEnabled
		{
			get { return _debugTestModeEnabled; }
			set
			{
				if (value != _debugTestModeEnabled)
				{
					_testModeEntries.Clear();
				}
				_debugTestModeEnabled = value;
			}
		}

		static string rootFolder
		{
			get { return Path.Combine(UnityEngine.Application.persistentDataPath, kFolderName); }
		}

		static string FilePathFor(string entryName)
		{
			return Path.Combine(rootFolder, entryName.Replace('/', Path.DirectorySeparatorChar));
		}

		#region Entries
		public static bool Exists(string entryName)
		{
			return ReadBytes(entryName) != null;
		}

		/// <summary>
		/// Null when there is no such entry.
		/// </summary>
		public static byte[] ReadBytes(string entryName)
		{
			if (entryName == null)
			{
				return null;
			}
			byte[] bytes;
			if (_unflushedEntries.TryGetValue(entryName, out bytes))
			{
				return bytes;
			}
			if (_debugTestModeEnabled)
			{
				return _testModeEntries.TryGetValue(entryName, out bytes) ? bytes : null;
			}
			var path = FilePathFor(entryName);
			return File.Exists(path) ? File.ReadAllBytes(path) : null;
		}

		public static void WriteBytes(string entryName, byte[] bytes)
		{
			SetEntry(entryName, bytes);
		}

		public static void RemoveEntry(string entryName)
		{
			SetEntry(entryName, null);
		}

		public static int ReadInt(string entryName, int defaultValue)
		{
			var bytes = ReadBytes(entryName);
			int value;
			if (bytes != null && int.TryParse(Encoding.UTF8.GetString(bytes), NumberStyles.Integer, CultureInfo.InvariantCulture, out value))
			{
				return value;
			}
			return defaultValue;
		}

		public static void WriteInt(string entryName, int value)
		{
			WriteBytes(entryName, Encoding.UTF8.GetBytes(value.ToString(CultureInfo.InvariantCulture)));
		}

		/// <summary>
		/// The names of the entries that the pattern matches, as a list made now, so the caller
		/// may remove entries while going through it.
		/// </summary>
		public static string[] EntriesMatching(Regex pattern)
		{
			return AllEntryNames().Where(name => pattern.IsMatch(name)).OrderBy(name => name, System.StringComparer.Ordinal).ToArray();
		}

		public static string[] EntriesMatching(string pattern)
		{
			return EntriesMatching(new Regex(pattern));
		}

		/// <summary>
		/// Removes every entry.
		/// </summary>
		public static void Reset()
		{
			foreach (var entryName in AllEntryNames())
			{
				RemoveEntry(entryName);
			}
		}
		#endregion

		#region Flushing
		public static void DisableAutoFlush()
		{
			++_autoFlushDisableCount;
		}

		/// <summary>
		/// Calls pair with DisableAutoFlush; the held changes are written when the outermost pair
		/// ends.
		/// </summary>
		public static void ResumeAutoFlush()
		{
			if (_autoFlushDisableCount > 0)
			{
				--_autoFlushDisableCount;
			}
			if (_autoFlushDisableCount == 0)
			{
				Flush();
			}
		}

		static void SetEntry(string entryName, byte[] bytes)
		{
			_unflushedEntries[entryName] = bytes;
			if (_autoFlushDisableCount == 0)
			{
				Flush();
			}
		}

		static void Flush()
		{
			foreach (var entry in _unflushedEntries)
			{
				if (_debugTestModeEnabled)
				{
					if (entry.Value == null)
					{
						_testModeEntries.Remove(entry.Key);
					}
					else
					{
						_testModeEntries[entry.Key] = entry.Value;
					}
					continue;
				}

				var path = FilePathFor(entry.Key);
				if (entry.Value == null)
				{
					if (File.Exists(path))
					{
						File.Delete(path);
					}
				}
				else
				{
					Directory.CreateDirectory(Path.GetDirectoryName(path));
					File.WriteAllBytes(path, entry.Value);
				}
			}
			_unflushedEntries.Clear();
		}

		static HashSet<string> AllEntryNames()
		{
			var names = new HashSet<string>();
			if (_debugTestModeEnabled)
			{
				names.UnionWith(_testModeEntries.Keys);
			}
			else if (Directory.Exists(rootFolder))
			{
				var root = rootFolder;
				foreach (var path in Directory.GetFiles(root, "*", SearchOption.AllDirectories))
				{
					names.Add(path.Substring(root.Length + 1).Replace(Path.DirectorySeparatorChar, '/'));
				}
			}
			foreach (var entry in _unflushedEntries)
			{
				if (entry.Value == null)
				{
					names.Remove(entry.Key);
				}
				else
				{
					names.Add(entry.Key);
				}
			}
			return names;
		}
		#endregion
	}
}
