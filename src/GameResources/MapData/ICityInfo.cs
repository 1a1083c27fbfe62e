/*
 * A city links the map to the other providers: its audioscape is an IAudioscape, its market is
 * MarketData, and each outbound journey is an IJourneyInfo whose start and destination are again
 * ICityInfo.
 */
using System.Collections.ObjectModel;
using UnityEngine;

namespace GameResources.MapData {
	/// <summary>
	/// One city: its story knots, place on the globe, market, facilities and outbound journeys.
	/// </summary>
	public interface ICityInfo {
		string name { get; }
		string displayName { get; }
		string allContextKnot { get; }
		string daytimeContentKnot { get; }
		string overnightContentKnot { get; }
		string genericOvernightKnot { get; }
		string sleepingRoughKnot { get; }
		Vector2 location { get; }
		bool hasMarket { get; }
		bool hasHotel { get; }
		bool hasBank { get; }
		bool cantBeg { get; }
		bool isLondon { get; }
		bool isWaypoint { get; }
		bool isFakeCity { get; }
		string bankKnot { get; }
		MarketData market { get; }
		string continent { get; }
		string gradientName { get; }
		IAudioscape audioscape { get; }
		float distanceEastOfLondon { get; }
		float DistanceFrom(ICityInfo otherCity);
		/// <summary>
		/// Returns one IJourneyInfo or null; CharacterConversation treats null as meaning there is
		/// no journey between the two cities.
		/// </summary>
		IJourneyInfo GetOutboundJourneyTo(ICityInfo destination);
		ReadOnlyCollection<IJourneyInfo> outboundJourneys { get; }
	}
}
