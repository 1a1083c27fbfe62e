using System.Collections.Generic;
using GameResources.MapData;
using UnityEngine;

namespace GameViews.Globe {
	/// <summary>
	/// The city markers on the globe, looked up by city, name or location.
	/// Implemented by CityManager.
	/// </summary>
	public interface ICityManager {
		IMutableCity GetCity(ICityInfo cityInfo);
		IMutableCity GetCityWithName(string name);
		IMutableCity FindCityAtLocation(Vector2 location);
		bool showCities { get; set; }
		IDictionary<string, ICity> cities { get; }
		IDictionary<string, IMutableCity> mutableCities { get; }
	}
}
