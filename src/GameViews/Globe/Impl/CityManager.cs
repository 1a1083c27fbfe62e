/*
 * Builds one City per map-data entry in Start and indexes them by city name, answering lookups by
 * info, name or map location. Lookups made before Start has run find nothing. showCities pushes
 * visibility only to cities in the game data's visible set, and only when the flag changes.
 */
using GameData;
using GameResources.MapData;
using System.Collections.Generic;
using UnityEngine;
using Utils;

namespace GameViews.Globe.Impl {
	public class CityManager : MonoBehaviour, ICityManager {
		public GradientMap gradientMap = null;
		public Clock gameClock = null;
		public Transform cityPrefab = null;

		public IMutableCity GetCity(ICityInfo cityInfo) {
			return GetCityWithName(cityInfo.name);
		}

		public IMutableCity GetCityWithName(string name) {
			IMutableCity city;
			// A missing name leaves city null, so callers get null instead of an exception.
			_cities.TryGetValue(name, out city);
			return city;
		}

		public IMutableCity FindCityAtLocation(Vector2 location) {
			// Returns null when the map data finds no city at that location.
			ICityInfo cityInfo = mapData.FindCityAtLocation(location);
			if (cityInfo != null) {
				return GetCity(cityInfo);
			}
			
			return null;
		}

		public bool showCities {
			get { return _showCities; }
			set {
				// Cities outside the visible set keep their own showCity value.
				if (value != _showCities) {
					var newVisibleCities = gameData.cities.visibleCities;
					foreach (IMutableCity city in mutableCities.Values) {
						if (newVisibleCities.Contains(city.cityInfo)) {
							city.showCity = value;
						}
					}
				}

				_showCities = value;
			}
		}

		public IDictionary<string, ICity> cities {
			get {
				// A fresh copy is built on every access, so it costs one pass over all cities and
				// later additions do not appear in an already returned copy.
				Dictionary<string, ICity> immutableCities = new Dictionary<string, ICity>();
				foreach (KeyValuePair<string, IMutableCity> entry in _cities) {
					immutableCities.Add(entry.Key, entry.Value);
				}

				return immutableCities.AsReadOnly();
			}
		}

		public IDictionary<string, IMutableCity> mutableCities {
			get { return _cities.AsReadOnly(); }
		}

		private void Awake() {
		}

		// Use this for initialization
		private void Start() {
			foreach (KeyValuePair<string, ICityInfo> entry in mapData.cities) {
				ICityInfo cityInfo = entry.Value;

				// Just create a basic representation of the city on the globe.
				City newCity = UnityEngine.Object.Instantiate(cityPrefab).GetComponent<City>();
				// Keeps the prefab's local transform under the manager; City.Start later sets the
				// local position and rotation anyway.
				newCity.transform.SetParentKeepingLocalTransform(transform);
				// If there's a city name, set the name of the game object to that name.
				newCity.gameObject.name = cityInfo.name;
				newCity.owner = this;
				// Pass the relevant info to this newly created City object.
				newCity.cityInfo = cityInfo;
				// The indexer overwrites, so of two entries with the same name the last one wins;
				// cityInfo is set here before the new City's Start runs.
				_cities[cityInfo.name] = newCity;
			}
		}

		//==================PRIVATE IMPLEMENTATIONS==================//

		private static GameData.IGameData gameData {
			get { return GameData.Static.gameData; }
		}

		private static GameResources.MapData.IMapData mapData {
			get { return GameResources.Static.mapData; }
		}

		private bool _showCities = true;

		private Dictionary<string, IMutableCity> _cities = new Dictionary<string, IMutableCity>();
	}
}
