/*
 * Parses the extra details of one journey option from JSON and derives its departure and arrival
 * hours. Required fields are read directly, while optional ones go through ChildAsObject with
 * defaults. Transport category, medium and size are looked up on the map data from the transport
 * type. TimeForJourney picks an hour window from the timing strings or the day count, then chooses
 * an hour inside it.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using GameData;
using Newtonsoft.Json.Linq;
using UnityEngine;
using GameResources;
using Utils;
using Time = Utils.Time;

namespace GameResources.MapData {
	class JourneyExtraInfo : IJourneyExtraInfo {
		private IJourneyInfo _owner;
		private string _journeySet;
		private string _name;
		private string _transportType;
		private string _initialTransportType;
		private string _finalTransportType;
		private int _distance;
		private int _numberOfDays;
		private MoneyValue _cost;
		private int _departuresPerWeek;
		private int _bannedDepartureDay;
		private List<string> _tags;
		private JourneyLuggageInfo _luggage;
		private string _routeNameForUseInClues;
		private bool _isFlexiblyTimed;
		private Time _duration;
		private string _departureTiming;
		private string _arrivalTiming;
		
		public string journeySet { get { return _journeySet; } }
		public string name { get { return _name; } }
		public string transportType { get { return _transportType; } }
		public string initialTransportType { get { return _initialTransportType; } }
		public string finalTransportType { get { return _finalTransportType; } }
		public int distance { get { return _distance; } }
		public int numberOfDays { get { return _numberOfDays; } }
		public MoneyValue cost { get { return _cost; } }
		public int departuresPerWeek { get { return _departuresPerWeek; } }
		
		public Time arrivalTime { get { return TimeForJourney(false); } }
		public Time departureTime { get { return TimeForJourney(true); } }
		
		public bool isFlexiblyTimed { get { return _isFlexiblyTimed; } }
		
		public Time TimeForJourney(bool onDeparture) {
			// With a positive duration, arrival is departure plus duration, reduced to its hours
			// part.
			if (duration > Time.zero && !onDeparture) {
				return (TimeForJourney(true) + duration).hoursPart;
			}
			var explicitTiming = (onDeparture ? _departureTiming : _arrivalTiming);
			var maxTime = 19;
			var minTime = 7;
			if (explicitTiming != null) {
				int explicitHourValue = 0;
				// A positive integer string is taken as the exact hour. "0" or an unknown word
				// falls through to the window below, which is 7 to 19 by default.
				if (int.TryParse(explicitTiming, out explicitHourValue) && explicitHourValue > 0) {
					return Time.ForHours(explicitHourValue);
				}
				else if (explicitTiming == "late") {
					minTime = 19;
					maxTime = 22;
				} else if (explicitTiming == "early") {
					minTime = 5;
					maxTime = 9;
				} else if (explicitTiming == "evening") {
					minTime = 16;
					maxTime = 21;
				} else if (explicitTiming == "afternoon") {
					minTime = 13;
					maxTime = 18;
				} else if (explicitTiming == "lateafternoon") {
					minTime = 16;
					maxTime = 18;
				} else if (explicitTiming == "midday") {
					minTime = 12;
					maxTime = 16;
				} else if (explicitTiming == "morning") {
					maxTime = 12;
				}
			} else {
				// Without timing strings, a one-day journey leaves by 14, or by 23 minus the
				// duration hours when a duration is set, and arrives from 17.
				if (numberOfDays == 1) {
					if (onDeparture) {
						if (duration > Time.zero) {
							maxTime = 23-(int)duration.hours;
						} else {
							maxTime = 14;
						}
					} else {
						minTime = 17;
					}
				}
			}
			if (onDeparture) {
				// Departures never fall before 8, so an early departure becomes 8 to 9.
				minTime = Mathf.Max(minTime, 8);
			}
			if (isFlexiblyTimed) {
				// A flexibly timed journey always takes the latest hour of the window.
				return Time.ForHours(maxTime);
			}
			var tweakString = journeySet + (onDeparture ? "depart" : "arrive");
			// Otherwise the tweak value for journeySet plus "depart" or "arrive" is the Lerp
			// fraction, clamped to 0..1, and the cast truncates. For example, an evening departure
			// spans 16 to 21, so 0.5 gives 18.5 and then 18.
			return Time.ForHours((int)Mathf.Lerp(minTime, maxTime, GameData.Static.random.TweakValueForString(tweakString)));
		}

		public Time duration { get { return _duration; } }

		public int bannedDepartureDay { get { return _bannedDepartureDay; } }

		public ReadOnlyCollection<string> tags { get { return _tags.AsReadOnly(); } }

		public IJourneyLuggageInfo luggage { get { return _luggage; } }

		public string routeNameForUseInClues { get { return _routeNameForUseInClues; } }

		public string transportCategory { get { return mapData.TransportCategoryFromTransportType(transportType); } }
		public string transportMedium { get { return mapData.TransportMediumFromTransportType(transportType); } }
		public TransportSize transportSize { get { return mapData.TransportSizeFromTransportType(transportType); } }

		// ---------------------------------------------------------------------------------

		public JourneyExtraInfo(JourneyInfo owner, JToken infoData) {
			_owner = owner;
			
			// journeySet defaults to the owning journey's name and feeds the timing tweak string.
			_journeySet = infoData["journeySet"]?.ToObject<string>() ?? owner.name;
			// name, transport, distance, days, cost and departures are read directly and must be
			// present.
			_name = infoData["name"].ToObject<string>();
			_transportType = infoData["transport"].ToObject<string>();
			_initialTransportType = infoData.ChildAsObject<string>("initialTransport");
			_finalTransportType = infoData.ChildAsObject<string>("finalTransport");
			_distance = infoData["distance"].ToObject<int>();
			_numberOfDays = infoData["days"].ToObject<int>();
			_cost = MoneyValue.ForPounds(infoData["cost"].ToObject<int>());
			_departuresPerWeek = infoData["departures"].ToObject<int>();
			_bannedDepartureDay = infoData.ChildAsObject<int>("neverLeaveOn");
			_tags = infoData.ChildAsObject<List<string>>("tags") ?? new List<string>();
			_luggage = new JourneyLuggageInfo(this, infoData["luggage"]);
			_routeNameForUseInClues = infoData.ChildAsObject<string>("clueRouteName");
			if (_routeNameForUseInClues == null) _routeNameForUseInClues = name;
			_isFlexiblyTimed = infoData.ChildAsObject<bool>("flexiblyTimed");
			// A missing duration becomes ForHours(-1), and TimeForJourney uses duration only when
			// it is above Time.zero.
			_duration = Time.ForHours(infoData.ChildAsObject<int>("duration", -1));
			var timing = infoData.ChildAsObject<List<string>>("timing");
			if (timing != null) {
				// The first timing entry is the departure timing and the second is the arrival
				// timing; any further entries are ignored.
				if (timing.Count > 0) _departureTiming = timing[0];
				if (timing.Count > 1) _arrivalTiming = timing[1];
			}
		}

		// ---------------------------------------------------------------------------------

		private static IMapData mapData { get { return Static.mapData; } }
		private IJourneyInfo owner { get { return _owner; } }
	}
}
