using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace Utils
{
	/// <summary>
	/// Reading JSON text into tokens, and tokens into plain objects.
	/// </summary>
	public static class JSON
	{
		public static JToken Deserialise(string json)
		{
			return JToken.Parse(json);
		}

		/// <summary>
		/// Objects become Dictionary&lt;string, object&gt;, arrays List&lt;object&gt;, and values
		/// their plain value (long, double, string, bool or null).
		/// </summary>
		public static object ToObject(JToken token)
		{
			if (token == null)
			{
				return null;
			}
			switch (token.Type)
			{
				case JTokenType.Object:
					var dictionary = new Dictionary<string, object>();
					foreach (var property in ((JObject)token).Properties())
					{
						dictionary[property.Name] = ToObject(property.Value);
					}
					return dictionary;
				case JTokenType.Array:
					var list = new List<object>();
					foreach (var item in (JArray)token)
					{
						list.Add(ToObject(item));
					}
					return list;
				default:
					return ((JValue)token).Value;
			}
		}
	}
}
