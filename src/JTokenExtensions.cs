using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

public static class JTokenExtensions
{
    #region Child as Object
    public static T ChildAsObject<T>(this JToken self, object key)
    {
        return self.ChildAsObject<T>(key, default(T));
    }

    public static T ChildAsObject<T>(this JToken self, object key, T defaultValue)
    {
        // JObject takes a string key, and JArray takes an int index.
        var child = self[key];
        // A property present with a JSON null value is a token rather than C# null, so it is
        // converted and not replaced by defaultValue.
        if (child != null)
        {
            return child.ToObject<T>();
        }
        return defaultValue;
    }
    #endregion

    // Converts the object to the specified type
    // Because this can throw an exception we'll return null if it's not
    // able to perform the conversion
    public static T TryToObject<T>(this JToken self)
    {
        T result = default(T);
        try
        {
            // Only JsonSerializationException is swallowed. Other exception types still propagate.
            result = self.ToObject<T>();
        }
        catch (JsonSerializationException)
        {
        }
        return result;
    }

    // Converts the child object to the specified type
    // Because this can throw an exception we'll return null if it's not
    // able to perform the conversion
    public static T TryChildAsObject<T>(this JToken self, object key)
    {
        return self.TryChildAsObject<T>(key, default(T));
    }

    public static T TryChildAsObject<T>(this JToken self, object key, T defaultValue)
    {
        var child = self[key];
        // defaultValue applies only when the child is missing. A failed conversion returns
        // default(T), not defaultValue.
        if (child != null)
        {
            return child.TryToObject<T>();
        }
        return defaultValue;
    }

}
