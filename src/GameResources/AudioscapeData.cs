/*
 * Loads the audioscapes JSON in Awake and builds an Audioscape for each top-level key. It resolves
 * includes only after all of them exist, so an audioscape can include any other regardless of its
 * order in the file. The finished set is exposed by name, read-only.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Newtonsoft.Json.Linq;
using Utils;

namespace GameResources
{
    public class AudioscapeData : MonoBehaviour, IAudioscapeData
    {
        private IDictionary<string, IAudioscape> _audioscapes;
        const string audioscapeResourceLocation = "Imported/GameData/audioscapes";

        public IAudioscape GetAudioscape(String name)
        {
            // Null, empty and "NONE" all mean no audioscape, so they return null without a lookup.
            if (String.IsNullOrEmpty(name) || name == "NONE")
            {
                return null;
            }

            return _audioscapes.GetOrDefault(name);
        }

        void Awake()
        {
            var json = Resources.Load<TextAsset>(audioscapeResourceLocation).text;
            var root = Utils.JSON.Deserialise(json);
            this._audioscapes = ParseAudioscapeData(root);
        }

        static IDictionary<string, IAudioscape> ParseAudioscapeData(JToken token)
        {
            var tmp = new Dictionary<string, Audioscape>();
            foreach (var item in (JObject)token)
            {
                var name = item.Key;
                var config = item.Value;
                tmp[name] = new Audioscape(name, config);
            }

            foreach (var item in tmp.Values)
            {
                // This second pass runs once every audioscape exists, so include names can refer
                // to entries defined later in the file.
                item.ParseIncludes(tmp.AsReadOnly());
            }

            // The entries are copied into a new dictionary because Dictionary<string, Audioscape>
            // cannot be used as IDictionary<string, IAudioscape>; generic dictionaries are
            // invariant.
            var result = new Dictionary<string, IAudioscape>();
            foreach (var item in tmp)
            {
                result[item.Key] = item.Value;
            }
            return result.AsReadOnly();
        }
    }
}
