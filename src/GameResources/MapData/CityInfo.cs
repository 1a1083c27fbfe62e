/*
 * Describes one city on the game map, built from a JSON token and then linked into the map's
 * network as journeys are attached. The constructor reads each field and fills fixed defaults for
 * the optional ones. Derived properties compute the wrapped east-west distance, the gradient
 * choice and whether the city carries any story content. Outbound journeys are kept per
 * destination in read-only collections that AddOutboundJourney replaces rather than mutates.
 * Image, gradient and audioscape lookups go through the Static facade, so they need a registered
 * GameResources instance.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using GameResources;
using System.Collections.ObjectModel;
using System.Linq;
using Utils;
using Newtonsoft.Json.Linq;
using Parse;
using UnityEngine.SceneManagement;

namespace GameResources.MapData {
	class CityInfo : ICityInfo {
		/// Member vars

		/// Member variables for the City description.
		private string _name;
		private int _index;
		private string _displayName;
		private string _allContextKnot;
		private string _daytimeContentKnot;
		private string _overnightContentKnot;
		private string _genericOvernightKnot;
		private string _sleepingRoughKnot;
		private Vector2 _location;
		private bool   _hasMarket;
		private bool   _hasHotel;
		private bool   _cantBeg;
		private bool   _isWaypoint;
		private string _bankKnot;
		private MarketData _market;
		private string _audioRegion;
		private string _continent;
		public int index { get { return _index; } }
		public string name { get { return _name; } }
		/// <summary>
		/// Falls back to the internal key when the JSON had no name entry.
		/// </summary>
		public string displayName { get { return _displayName ?? name; } }
		public string allContextKnot { get { return _allContextKnot; } }
		public string daytimeContentKnot { get { return _daytimeContentKnot; } }
		public string overnightContentKnot { get { return _overnightContentKnot; } }
		public string genericOvernightKnot { get { return _genericOvernightKnot; } }
		public string sleepingRoughKnot { get { return _sleepingRoughKnot; } }
		public bool contextFreeStory { get { return allContextKnot != null; } }
		public Vector2 location { get { return _location; } }
		public bool hasMarket { get { return _hasMarket; } }
		public bool hasHotel { get { return _hasHotel; } }
		public bool hasBank { get { return bankKnot != null; } }
		public bool cantBeg { get { return _cantBeg; } }
		public bool isLondon { get { return name == "London"; } }
		public bool isWaypoint { get { return _isWaypoint; } }
		/// <summary>
		/// True when none of the three story knots is set. genericOvernightKnot and
		/// sleepingRoughKnot always get defaults, so they do not count here.
		/// </summary>
		public bool isFakeCity { get { return overnightContentKnot == null
			&& allContextKnot == null && daytimeContentKnot == null; } }
		public string bankKnot { get { return _bankKnot; } }
		public MarketData market { get { return _market; } }
		public string audioRegion { get { return _audioRegion; } }
		public string continent { get { return _continent; } }

		/// Member variables for the City in relation to other Cities.
		public string gradientName {
			// Tries the city name first, then the continent, which is INCONTINENT when the JSON
			// had none.
			get { return
					assetData.GradientNameForCityOrRegion(name) ??
					assetData.GradientNameForCityOrRegion(continent); }
		}
		public IAudioscape audioscape { get { return assetData.AudioscapeForCity(this); } }
		public float distanceEastOfLondon {
			get {
				// Measures from x = 0.5 and wraps negatives by adding 1, assuming x lies in 0..1.
				// For example, x = 0.7 gives 0.2, while x = 0.3 gives -0.2 + 1 = 0.8.
				var delta = location.x - 0.5f;
				if (delta < 0.0f) {
					delta += 1.0f;
				}
				return delta;
			}
		}
		public bool IsEastOf (ICityInfo otherCity) {
			return distanceEastOfLondon > otherCity.distanceEastOfLondon;
		}
		public float DistanceFrom (ICityInfo otherCity) {
			// Plain Euclidean distance on the wrapped east value and the raw y. Two cities at x =
			// 0.49 and x = 0.51 come out 0.99 and 0.01, so they are about 0.98 apart.
			return Mathf.Sqrt(Mathf.Pow(distanceEastOfLondon - otherCity.distanceEastOfLondon, 2.0f) + Mathf.Pow(location.y - otherCity.location.y, 2.0f));
		}
		
		
		/// Member variables related to the map of connected cities.
		private Dictionary<ICityInfo, ReadOnlyCollection<IJourneyInfo>> _outboundJourneysByDestination = new Dictionary<ICityInfo, ReadOnlyCollection<IJourneyInfo>>();

		public Utils.ReadOnlyDictionary<ICityInfo, ReadOnlyCollection<IJourneyInfo>> journeysByDestinationCity { get { return _outboundJourneysByDestination.AsReadOnly(); } }
		
		/// <summary>
		/// Returns the first journey recorded for that destination, or null when none was added.
		/// </summary>
		public IJourneyInfo GetOutboundJourneyTo (ICityInfo destination) { return GetOutboundJourneysTo(destination)?.FirstOrDefault(); }
		public ReadOnlyCollection<IJourneyInfo> GetOutboundJourneysTo (ICityInfo destination) { return _outboundJourneysByDestination.GetOrDefault(destination); }
		
		public ReadOnlyCollection<IJourneyInfo> outboundJourneys {
			get {
				// Builds a fresh list on each call, joining the per-destination lists in
				// dictionary enumeration order.
				List<IJourneyInfo> mutableList = new List<IJourneyInfo>();
				foreach (var outboundJourneyList in journeysByDestinationCity.Values) {
					mutableList.AddRange(outboundJourneyList);
				}
				return mutableList.AsReadOnly();
			}
		}
		
		/// Member variables relating to the visual representations of the City.
		public LandmarkImageData cityImagePlacementInfo { get { return imagePlacements.GetLandmarkPlacement(name); } }
		
		
		/// Object lifecycle.
		public CityInfo(MapData owner, string name, JToken cityData) {
			_name = name;
			// -1 marks a city whose JSON has no index.
			_index = cityData["index"]?.ToObject<int>() ?? -1;
			{
				var jToken = cityData["name"];
				if (jToken != null) _displayName = jToken.ToObject<string>();
			}

			{
				var jToken = cityData["default-knot"];
				_allContextKnot = jToken?.ToObject<string>();
			}
			{
				var jToken = cityData["explore-knot"];
				_daytimeContentKnot = jToken?.ToObject<string>();
			}
			{
				var jToken = cityData["overnight-knot"];
				_overnightContentKnot = jToken?.ToObject<string>();
			}

			{
				var jToken = cityData["override-generic-overnight"];
				_genericOvernightKnot = jToken?.ToObject<string>() ?? "generic_hotel";
			}
			{
				var jToken = cityData["override-generic-roughsleep"];
				_sleepingRoughKnot = jToken?.ToObject<string>() ?? "sleeping_rough";
			}
			
			// A location with x and y entries is required. Unlike the other fields it has no
			// fallback, so a missing entry fails here.
			var position = cityData["location"];
			var x = position["x"].ToObject<float>();
			var y = position["y"].ToObject<float>();
			_location = new Vector2(x, y);
			
			{
				var jToken = cityData["hasMarket"];
				_hasMarket = jToken?.ToObject<bool>() ?? false;
			}
			{
				var jToken = cityData["hasHotel"];
				_hasHotel = jToken?.ToObject<bool>() ?? false;
			}
			{
				var jToken = cityData["cantBeg"];
				_cantBeg = jToken?.ToObject<bool>() ?? false;
			}
			{
				var jToken = cityData["waypoint"];
				_isWaypoint = jToken?.ToObject<bool>() ?? false;
			}
			{
				var jToken = cityData["bank-stitch"];
				_bankKnot = jToken?.ToObject<string>();
			}
			
			{
				var jToken = cityData["market"];
				// Defaults are set first, so a market object that has only one of its two keys
				// keeps the default for the other.
				_market.UseDefaults();
				
				if (jToken != null) {
					{
						var jTokenSub = jToken["marketName"];
						if (jTokenSub != null) _market.marketName = jTokenSub.ToObject<string>();
					}
					{
						var jTokenSub = jToken["description"];
						if (jTokenSub != null) _market.description = jTokenSub.ToObject<string>();
					}
				}
			}

			{
				var jToken = cityData["audioRegion"];
				if (jToken != null) _audioRegion = jToken.ToObject<string>();
			}
			{
				var jToken = cityData["continent"];
				if (jToken != null) {
					_continent = jToken.ToObject<string>();
				} else {
					_continent = "INCONTINENT";
				}
			}
		}
		
		/// Map of city connectivity.
		public void AddOutboundJourney(IJourneyInfo journey) {
			var destinationCity = journey.destinationCity;

			// Copies the existing collection, appends the journey and stores a new read-only
			// wrapper, so collections already handed out by GetOutboundJourneysTo stay unchanged.
			// Adding the same journey twice makes it appear twice.
			var outboundJourneys = _outboundJourneysByDestination.ContainsKey(destinationCity) ?
				new List<IJourneyInfo>(_outboundJourneysByDestination[destinationCity]) : new List<IJourneyInfo>();

			outboundJourneys.Add(journey);
			_outboundJourneysByDestination[destinationCity] = outboundJourneys.AsReadOnly();
		}

		// ---------------------------------------------------------------------------------
		
		private static IImagePlacements imagePlacements { get { return Static.imagePlacements; } }
		/// <summary>
		/// Resolved through Static on each access and null while no GameResources is registered;
		/// gradientName, audioscape and cityImagePlacementInfo depend on these.
		/// </summary>
		private static IAssetData assetData { get { return Static.assetData; } }
	}
}
