using System;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Bson;
using Newtonsoft.Json.Linq;

namespace Utils
{
	/// <summary>
	/// Saving and loading of game state as a tree of JSON tokens, one key per saved member. A value
	/// that is an ICustomSave writes and reads its own section; anything else goes through
	/// Newtonsoft with the settings below. Whole saves are kept in UserData as BSON.
	/// </summary>
	public static class Save
	{
		/// <summary>
		/// An object that saves its own members into, or loads them from, the section it is given.
		/// </summary>
		public interface ICustomSave
		{
			void OnSaveOrLoad(ref JToken saveData, Operation operation);
		}

		/// <summary>
		/// Whether OnSaveOrLoad is writing the section or reading it.
		/// </summary>
		public enum Operation
		{
			Save,
			Load,
		}

		/// <summary>
		/// Members declared as interfaces or base classes are written with their concrete type
		/// ($type) so that they load back as that type. Loading replaces collections and objects
		/// rather than filling the ones a constructor made, so that property setters run.
		/// </summary>
		static readonly JsonSerializerSettings kSerializerSettings = new JsonSerializerSettings
		{
			TypeNameHandling = TypeNameHandling.Auto,
			ObjectCreationHandling = ObjectCreationHandling.Replace,
		};

		static JsonSerializer _serializer;
		static JsonSerializer serializer
		{
			get
			{
				if (_serializer == null)
				{
					_serializer = JsonSerializer.Create(kSerializerSettings);
				}
				return _serializer;
			}
		}

		#region Values
		/// <summary>
		/// On save writes value under key; on load reads it back into value. An ICustomSave that
		/// already exists saves and loads itself, so on load the existing instance is filled in.
		/// </summary>
		public static void DoSaveOrLoadFor<T>(ref T value, JToken saveData, string key, Operation operation)
		{
			if (operation == Operation.Save)
			{
				DoSaveFor<T>(value, saveData, key);
				return;
			}

			var customSave = value as ICustomSave;
			if (customSave != null)
			{
				JToken section = saveData[key];
				customSave.OnSaveOrLoad(ref section, Operation.Load);
			}
			else if (!typeof(ICustomSave).IsAssignableFrom(typeof(T)))
			{
				value = DoLoadFor<T>(saveData, key);
			}
		}

		public static T DoSaveOrLoadFor<T>(T value, JToken saveData, string key, Operation operation)
		{
			DoSaveOrLoadFor<T>(ref value, saveData, key, operation);
			return value;
		}

		public static void DoSaveFor<T>(T value, JToken saveData, string key)
		{
			saveData[key] = TokenFor<T>(value);
		}

		/// <summary>
		/// A key that isn't there loads as default(T).
		/// </summary>
		public static T DoLoadFor<T>(this JToken saveData, string key)
		{
			return ObjectFor<T>(saveData[key]);
		}

		static JToken TokenFor<T>(T value)
		{
			var customSave = value as ICustomSave;
			if (customSave != null)
			{
				JToken section = new JObject();
				customSave.OnSaveOrLoad(ref section, Operation.Save);
				return section;
			}

			using (var writer = new JTokenWriter())
			{
				serializer.Serialize(writer, value, typeof(T));
				return writer.Token ?? JValue.CreateNull();
			}
		}

		static T ObjectFor<T>(JToken token)
		{
			if (token == null)
			{
				return default(T);
			}
			using (var reader = new JTokenReader(token))
			{
				return (T)serializer.Deserialize(reader, typeof(T));
			}
		}
		#endregion

		#region User data
		/// <summary>
		/// Writes the whole object as one user data entry.
		/// </summary>
		public static void DoSaveToUserData<T>(string location, T value)
		{
			UserData.WriteBytes(location, BytesFor(TokenFor<T>(value)));
		}

		public static T DoLoadFromUserData<T>(string location)
		{
			return ObjectFor<T>(TokenFor(UserData.ReadBytes(location)));
		}

		public static void DoLoadFromUserDataToInstance(ICustomSave instance, string location)
		{
			JToken saveData = TokenFor(UserData.ReadBytes(location));
			instance.OnSaveOrLoad(ref saveData, Operation.Load);
		}

		/// <summary>
		/// The "Description" member of a saved entry; null if it has none or can't be read.
		/// </summary>
		public static string DoLoadDescriptionFromUserData(string location)
		{
			try
			{
				var saveData = TokenFor(UserData.ReadBytes(location)) as JObject;
				return saveData == null ? null : DoLoadFor<string>(saveData, "Description");
			}
			catch (Exception)
			{
				return null;
			}
		}

		static byte[] BytesFor(JToken token)
		{
			using (var stream = new MemoryStream())
			{
				using (var writer = new BsonWriter(stream))
				{
					token.WriteTo(writer);
				}
				return stream.ToArray();
			}
		}

		static JToken TokenFor(byte[] bytes)
		{
			if (bytes == null)
			{
				throw new FileNotFoundException("No user data entry to load");
			}
			using (var reader = new BsonReader(new MemoryStream(bytes)))
			{
				return JToken.ReadFrom(reader);
			}
		}
		#endregion
	}
}
