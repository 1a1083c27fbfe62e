/*
 * Loads a JSON asset-data resource in Awake into lookup tables. The tables map transports to image
 * and icon file names, cities or regions to gradient names, cities and transports to audioscape
 * names, and some city names to the name whose art they share. Public methods resolve a name
 * through these tables and pass the result to image-placement, map and audioscape services reached
 * through static accessors. Audioscape names are picked in priority order: an explicit list that
 * contains the name, then a regional or category mapping, then a fixed fallback name. Transport
 * icons are loaded from Resources on first request and then cached. Every lookup expects Awake to
 * have run already, because the tables stay null until then.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Newtonsoft.Json.Linq;

using Utils;
using GameResources.MapData;

namespace GameResources
{
    /// <summary>
    /// Thrown by ImagePlacementForTransport when the transport name has no entry in the images
    /// table.
    /// </summary>
    class TransportImageNotFoundException : Exception
    {
        public TransportImageNotFoundException(string message) : base(message)
        {
        }
    }

    public class AssetData : MonoBehaviour, IAssetData
    {
        const string assetDataResourceLocation = "Imported/GameData/assetdata";

        /// <summary>
        /// Keyed by the suffixed icon file name. The result of Resources.Load is stored even when
        /// it is null, so TryGetValue then succeeds and a missing sprite is not loaded again.
        /// </summary>
        private IDictionary<string, Sprite> _transportIconCache = new Dictionary<string, Sprite>();
        IDictionary<string, string> _transportImages;
        IDictionary<string, string> _transportIcons;
        IDictionary<string, string> _gradients;
        IDictionary<string, string> _audioscapesCitiesRegional;
        IDictionary<string, IList<string>> _audioscapesCitiesSpecific;
        IDictionary<string, string> _audioscapesTransportCategories;
        IDictionary<string, IList<string>> _audioscapesTransportSpecific;
        IDictionary<string, string> _locationDuplicates;

        public LandmarkImageData ImagePlacementForCity(string cityName)
        {
            // Cities listed in locationDuplicates borrow another city's landmark art. Any other
            // city keeps its own name.
            cityName = ArtNameForCity(cityName);
            return imagePlacements.GetLandmarkPlacement(cityName);
        }

        public TransportImageData ImagePlacementForTransport(string transportName)
        {
            string transportImageFileName;
            try
            {
                // The dictionary indexer throws KeyNotFoundException for an unknown name. It is
                // turned into the more specific exception below.
                transportImageFileName = _transportImages[transportName];
            }
            catch ( KeyNotFoundException )
            {
                throw new TransportImageNotFoundException($"Could not find image for transport with name: {transportName}");
            }

            return imagePlacements.GetTransportPlacement(transportImageFileName);
        }

        public Sprite IconForTransport(string transportName)
        {
            // The literal "none" means no icon, so the method returns null without a table lookup.
            if (transportName != "none")
            {
                string transportIconFileName;
                try
                {
                    transportIconFileName = _transportIcons[transportName];
                }
                catch (KeyNotFoundException)
                {
                    // An unknown transport name propagates the original KeyNotFoundException
                    // unchanged.
                    throw;
                }

                // The "@2x" suffix is appended to the table value before it is combined with the
                // Transport-Icons folder and used as the cache key.
                transportIconFileName += "@2x";

                Sprite transportIcon;
                if (!_transportIconCache.TryGetValue(transportIconFileName, out transportIcon))
                {
                    transportIcon = Resources.Load<Sprite>(Utils.Resource.PathCombine("Transport-Icons", transportIconFileName));
                    _transportIconCache[transportIconFileName] = transportIcon;
                }
                return transportIcon;
            }
            return null;
        }

        public string GradientNameForCityOrRegion(string cityOrRegionName)
        {
            return _gradients.GetOrDefault(cityOrRegionName);
        }

        public IAudioscape AudioscapeForCity(ICityInfo city)
        {
            var name = AudioscapeNameForCity(city);
            return AudioscapeWithName(name);
        }

        public IAudioscape AudioscapeForTransport(string transportName)
        {
            var name = AudioscapeNameForTransport(transportName);
            return AudioscapeWithName(name);
        }

        public IAudioscape AudioscapeWithName(string audioscapeName)
        {
            return audioscapeData.GetAudioscape(audioscapeName);
        }

        // privates
        private string ArtNameForCity(string cityName)
        {
            if (_locationDuplicates.ContainsKey(cityName))
            {
                return _locationDuplicates[cityName];
            }

            return cityName;
        }

        string AudioscapeNameForCity(ICityInfo city)
        {
            var cityName = city.name;
            // If a city appears under more than one key, the first entry reached while enumerating
            // the dictionary wins.
            foreach (var item in _audioscapesCitiesSpecific)
            {
                if (item.Value.Contains(cityName))
                {
                    return item.Key;
                }
            }

            // The city's continent serves as the key into the regional table.
            var region = city.continent;
            if (_audioscapesCitiesRegional.ContainsKey(region))
            {
                return _audioscapesCitiesRegional[region];
            }

            // Used when the city matches neither a specific list nor a regional entry.
            return "SimpleDayNight";
        }

        string AudioscapeNameForTransport(string transportName)
        {
            foreach (var item in _audioscapesTransportSpecific)
            {
                if (item.Value.Contains(transportName))
                {
                    return item.Key;
                }
            }

            // The category can be null. The null check comes first because a null key would make
            // ContainsKey throw.
            var category = mapData.TransportCategoryFromTransportType(transportName);
            if (category != null && _audioscapesTransportCategories.ContainsKey(category))
            {
                return _audioscapesTransportCategories[category];
            }

            return "TransportFallback";
        }

#region unity

        void Awake()
        {
            // If the resource is missing, Resources.Load returns null and this line throws, so
            // every table stays null.
            var json = Resources.Load<TextAsset>(assetDataResourceLocation).text;
            var root = Utils.JSON.Deserialise(json);

            var transportRoot = root["transports"];

            // Both of these tables sit under the "transports" object of the JSON root.
            _transportImages = ReadDictionaryOf<string>(transportRoot["images"]);
            _transportIcons = ReadDictionaryOf<string>(transportRoot["icons"]);
            _gradients = ReadDictionaryOf<string>(root["gradients"]);

            var audioscapeData = root["audioScapes"];
            _audioscapesCitiesRegional = ReadDictionaryOf<string>(audioscapeData["RegionalCities"]);
            _audioscapesCitiesSpecific = ReadDictionaryOf<IList<string>>(audioscapeData["SpecificCities"]);
            _audioscapesTransportCategories = ReadDictionaryOf<string>(audioscapeData["TransportCategories"]);
            _audioscapesTransportSpecific = ReadDictionaryOf<IList<string>>(audioscapeData["SpecificTransports"]);

            // Unlike the other tables, this one is read with a type filter. Entries whose JSON
            // value does not become a string are skipped instead of failing the load.
            _locationDuplicates = ReadDictionaryValuesOfType<string>(root["locationDuplicates"]);
        }

        IDictionary<string, ValuesType> ReadDictionaryOf<ValuesType>(JToken dataToken)
        {
            // Converts the whole JSON object in one step. A value that cannot convert to
            // ValuesType makes this throw.
            return dataToken.ToObject<IDictionary<string, ValuesType>>();
        }

        IDictionary<string, ValuesType> ReadDictionaryValuesOfType<ValuesType>(JToken dataToken)
        {
            var ret = new Dictionary<string, ValuesType>();
            // If the token is not a JSON object, jobject is null and the foreach throws
            // NullReferenceException.
            var jobject = dataToken as JObject;
            foreach (var item in jobject)
            {
                var key = item.Key;
                // A JSON string becomes a .NET string here. Numbers, arrays and objects become
                // other types and fail the check below.
                var value = item.Value.ToObject<System.Object>();
                if (value is ValuesType)
                {
                    ret[key] = (ValuesType)value;
                }
            }

            return ret;
        }

    #endregion

        /// <summary>
        /// These accessors read Static on every use, so they always return whatever service is
        /// currently registered there.
        /// </summary>
        static IImagePlacements imagePlacements { get { return Static.imagePlacements; } }
        static global::GameResources.MapData.IMapData mapData { get { return Static.mapData; } }
        static IAudioscapeData audioscapeData { get { return Static.audioscapeData; } }
    }
}
