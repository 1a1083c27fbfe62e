// Stand-in for the Parse SDK's ParseFile: bytes with a name. Saving writes them under
// Application.persistentDataPath/parse/files/ and gives the file a file:// Url to download from.
using System;
using System.IO;
using System.Threading.Tasks;

namespace Parse {
	public class ParseFile {
		private byte[] _data;

		public ParseFile(string name, byte[] data) {
			Name = name;
			_data = data;
		}

		internal ParseFile(string name, Uri url) {
			Name = name;
			Url = url;
		}

		public string Name { get; }

		public Uri Url { get; private set; }

		public Task SaveAsync() {
			try {
				if (Url == null) {
					lock (ParseStore.storeLock) {
						Directory.CreateDirectory(ParseStore.filesPath);
						var path = Path.Combine(ParseStore.filesPath, ParseStore.NewObjectId() + "-" + Path.GetFileName(Name));
						File.WriteAllBytes(path, _data);
						Url = new Uri(Path.GetFullPath(path));
					}
				}
				return Task.CompletedTask;
			}
			catch (Exception e) {
				return Task.FromException(e);
			}
		}
	}
}
