/*
 * Builds drawable routes between cities from JSON route sections. Each section is a named polyline
 * between two named waypoints; its points are parsed from a '#'-separated string and its surface
 * length is summed with GlobeMaths. Sections are indexed by their start waypoint, and waypoint
 * positions are taken from section end points. For two cities whose names are waypoints, AStar is
 * run over the waypoint graph in both directions and the result with fewer points is kept, with
 * the backward one reversed. When neither direction finds a path, the route holds only the start
 * location and is completed to the end city.
 */
using UnityEngine;

using Newtonsoft.Json.Linq;


using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Text.RegularExpressions;

using GameResources.MapData;
using GameData.Clues;
using Static = GameData.Static;
using Utils.Algorithms;

namespace GameResources.MapData
{
	public class RouteGenerator
	{
		/// <summary>
		/// One directed polyline between two waypoints, plus its precomputed surface length.
		/// </summary>
		private class RouteSection
		{
			public string name;
			public string startWaypointName;
			public string endWaypointName;
			public List<Vector2> pointArray = new List<Vector2>();
			public float surfaceLength;

			public RouteSection( JToken routeSectionData, string name, Utils.ReadOnlyDictionary< string, ICityInfo > cities )
			{
				this.name = name;
				startWaypointName = routeSectionData["startWaypointName"].ToObject<string>();
				endWaypointName = routeSectionData["endWaypointName"].ToObject<string>();

				string pointArrayString = routeSectionData["pointArrayString"].ToObject<string>();
				// For example, "{1.5, 2}#{3,4}" splits into two point strings, giving points (1.5,
				// 2) and (3, 4).
				string[] pointStrings = pointArrayString.Split( new char[] { '#' } );
				foreach( string pointString in pointStrings )
				{

					//
					// Using this pattern to match the decimal values:
					// ([0-9.]+)

					Match match = Regex.Match( pointString, @"^\{([0-9.]+),[ \t]*([0-9.]+)\}$" );

					string strPositionX = match.Groups[1].Value;
					string strPositionY = match.Groups[2].Value;
					// InvariantCulture makes '.' the decimal separator whatever the machine's
					// locale.
					float positionX = float.Parse( strPositionX, CultureInfo.InvariantCulture );
					float positionY = float.Parse( strPositionY, CultureInfo.InvariantCulture );

					pointArray.Add( new Vector2( positionX, positionY ) );
				}

				surfaceLength = CalculateRouteSectionLength();
			}


			public Vector2 startPoint
			{
				get { return pointArray[0];}
			}


			public Vector2 endPoint
			{
				get { return pointArray[pointArray.Count - 1];}
			}

			/// <summary>
			/// Copies the point list before reversing it, so the forward section's points stay in
			/// their original order. The length is reused rather than recomputed.
			/// </summary>
			public RouteSection CreateReverseRoute()
			{
				RouteSection reverseRouteSection = new RouteSection( name + "(reversed)" );
				reverseRouteSection.startWaypointName = endWaypointName;
				reverseRouteSection.endWaypointName = startWaypointName;
				reverseRouteSection.pointArray = new List<Vector2>(pointArray);
				reverseRouteSection.pointArray.Reverse();
				reverseRouteSection.surfaceLength = surfaceLength;
				return reverseRouteSection;
			}

			/// <summary>
			/// Leaves pointArray empty and surfaceLength at 0; CreateReverseRoute fills them in
			/// afterwards.
			/// </summary>
			private RouteSection( string name )
			{
				this.name = name;
			}

			/// <summary>
			/// Sums the surface distances between consecutive points. A section with one point has
			/// length 0.
			/// </summary>
			private float CalculateRouteSectionLength()
			{
				float length = 0f;
				for( int i = 1; i < pointArray.Count; ++i )
				{
					Vector2 start = pointArray[i-1];
					Vector2 end = pointArray[i];

					float segmentLength = GlobeMaths.SurfaceDistanceBetweenCoordinates( start, end );
					length += segmentLength;
				}


				return length;
			}
		}
		/// <summary>
		/// A search-stack entry: the waypoint reached, the section used to reach it, the
		/// accumulated length so far, and the index of the next outgoing section to try.
		/// kNewSearchIndex (-1) means no section has been tried yet.
		/// </summary>
		private struct WaypointSearchStackInfo
		{
			public const int kNewSearchIndex = -1;
			public string waypointName;
			public RouteSection routeSection;	//Route section we used to get to this waypoint

			public float totalRouteLength;
			public int currSearchIndex;

			public WaypointSearchStackInfo( string waypointName )
			{
				this.waypointName = waypointName;
				this.routeSection = null;
				totalRouteLength = 0f;
				currSearchIndex = kNewSearchIndex;
			}

			public WaypointSearchStackInfo( RouteSection routeSection, float prevRouteLength )
			{
				waypointName = routeSection.endWaypointName;
				this.routeSection = routeSection;
				totalRouteLength = prevRouteLength + routeSection.surfaceLength;
				currSearchIndex = kNewSearchIndex;
			}
		}
		/// <summary>
		/// Each add replaces the stored collection with a new read-only list, so collections
		/// already handed out are not changed.
		/// </summary>
		private Dictionary< string, ReadOnlyCollection<RouteSection> > m_routeSectionsByStartWaypoint = new Dictionary< string, ReadOnlyCollection<RouteSection> >();
		private Utils.ReadOnlyDictionary< string, ICityInfo > m_cities;
		/// <summary>
		/// A waypoint that appears in several sections keeps the position from the last section
		/// added.
		/// </summary>
		private Dictionary< string, Vector2 > m_waypointLocations = new Dictionary< string, Vector2 >();

		public RouteGenerator( JToken routeData, Utils.ReadOnlyDictionary< string, ICityInfo > cities )
		{
			m_cities = cities;
			
			// routeSections must be a JSON object keyed by section name. The key becomes the
			// section's name.
			JObject routesObject = routeData["routeSections"] as JObject;
			foreach( var routeSectionData in routesObject )
			{
				RouteSection currSection = new RouteSection( routeSectionData.Value, routeSectionData.Key, cities );

				AddRouteSection(currSection);
			}
		}

		public InterCityRoute GenerateRouteBetweenCities( ICityInfo startCity, ICityInfo endCity )
		{
			// Falls back to a route holding only the start city's location whenever neither
			// direction has an explicit path.
			InterCityRoute interCityRoute = GenerateExplicitlyDefinedRouteBetweenCities( startCity, endCity, true );
			if( interCityRoute == null )
			{
				interCityRoute = new InterCityRoute( startCity );
				interCityRoute.AddRoutePoint( startCity.location );
				interCityRoute.CompleteRoute( endCity, true );
			}
			return interCityRoute;
		}

		public InterCityRoute GenerateExplicitlyDefinedRouteBetweenCities( ICityInfo startCity, ICityInfo endCity, bool stopAtCities )
		{
			InterCityRoute forwardRoute = GenerateExplicitlyDefinedRouteBetweenCities_OneWay(startCity, endCity, stopAtCities);
			InterCityRoute backwardRoute = GenerateExplicitlyDefinedRouteBetweenCities_OneWay(endCity, startCity, stopAtCities);


			if (backwardRoute == null)
				return forwardRoute;

			// Ties in point count go to the forward route. For example, forward 12 points and
			// backward 9 returns the backward route reversed.
			if (forwardRoute != null && forwardRoute.routePoints.Count <= backwardRoute.routePoints.Count)
				return forwardRoute;

			return backwardRoute.GetReversedRoute();
		}

		private InterCityRoute GenerateExplicitlyDefinedRouteBetweenCities_OneWay( ICityInfo startCity, ICityInfo endCity, bool stopAtCities )
		{
			List< string > bestRouteWaypoints = null;
			// Both city names must be known waypoints; otherwise no search runs and null is
			// returned.
			if( m_waypointLocations.ContainsKey( startCity.name ) && m_waypointLocations.ContainsKey( endCity.name ) )
			{
				AStar< string >.LazyGraph graph = new AStar<string>.LazyGraph();
				string endCityName = endCity.name;
				Vector2 endCityLocation = endCity.location;
				graph.getLowestCostEstimateForMovementBetweenElementsFunc =
					(string fromElement, string toElement) =>
					{
						// The estimate is the planar distance from the current waypoint's position
						// to the end city's location, whatever the neighbour is.
						float heuristic = (m_waypointLocations[fromElement] - endCityLocation).magnitude;

						
						return heuristic;
					};

				graph.getActualCostForMovementBetweenElementsFunc =
					(string fromWaypoint, string toWaypoint) =>
					{
						// The cost is the surface length of the first section running from
						// fromWaypoint to toWaypoint.
						return GetRouteSectionBetweenWaypoints(fromWaypoint, toWaypoint).surfaceLength;
					};
				graph.getElementsConnectedToElementFunc =
					(string fromWaypoint) =>
					{
						List< string > waypointsConnectedToWaypoint = new List<string>();
						ReadOnlyCollection<RouteSection> routesOriginatingAtWaypoint = GetRouteSectionsFromWaypoint(fromWaypoint);
						if( routesOriginatingAtWaypoint != null )
						{
							foreach( RouteSection routeSection in routesOriginatingAtWaypoint )
							{
								string endWaypointName = routeSection.endWaypointName;
								// Waypoints named after other cities are excluded, so the path can
								// pass through no city except the target.
								if( endWaypointName == endCityName || m_cities.ContainsKey( endWaypointName ) == false)
									waypointsConnectedToWaypoint.Add( routeSection.endWaypointName );
							}
						}

						return waypointsConnectedToWaypoint;
					};
				AStar< string > aStar = new AStar<string>(graph);
				bestRouteWaypoints = aStar.Calculate(startCity.name, endCity.name);
			}

			// A null result, from either a skipped or an unsuccessful search, makes the method
			// return null.
			if( bestRouteWaypoints != null )
			{
				InterCityRoute route = new InterCityRoute( startCity );

				int waypointCount = bestRouteWaypoints.Count;
				// Each consecutive pair of waypoints adds its section's points. For example, three
				// waypoints add two sections.
				for(int i = 1; i < waypointCount; ++i )
				{
					string prevWaypoint = bestRouteWaypoints[i-1];
					string currWaypoint = bestRouteWaypoints[i];

					RouteSection routeSection = GetRouteSectionBetweenWaypoints( prevWaypoint, currWaypoint );
					route.AddRouteSectionPoints( routeSection.name, routeSection.pointArray.ToArray() );
				}

				route.CompleteRoute( endCity, false );
				return route;
			}


			return null;
		}

		private static bool SearchStackContainsWaypoint( string waypointName, List< WaypointSearchStackInfo > searchStack )
		{
			foreach( WaypointSearchStackInfo stackItr in searchStack )
			{
				if( stackItr.waypointName == waypointName )
					return true;
			}
			return false;
		}
		/// <summary>
		/// Duplicate sections for the same pair are kept. Lookups by waypoint pair return the first
		/// one added.
		/// </summary>
		private void AddRouteSection( RouteSection currSection )
		{
			string startWaypointName = currSection.startWaypointName;

			if( m_routeSectionsByStartWaypoint.ContainsKey( startWaypointName ) == false )
			{
				m_routeSectionsByStartWaypoint[startWaypointName] = new List<RouteSection>{currSection}.AsReadOnly();
			}
			else
			{
				List<RouteSection> routesFromStartWaypoint = new List<RouteSection>( m_routeSectionsByStartWaypoint[startWaypointName] );
				routesFromStartWaypoint.Add( currSection );
				m_routeSectionsByStartWaypoint[startWaypointName] = routesFromStartWaypoint.AsReadOnly();
			}

			AddWaypoint( currSection.startWaypointName, currSection.startPoint );
			AddWaypoint( currSection.endWaypointName, currSection.endPoint );
		}
		private void AddWaypoint( string waypointName, Vector2 waypointPos )
		{
			m_waypointLocations[waypointName] = waypointPos;
		}

		private ReadOnlyCollection<RouteSection> GetRouteSectionsFromWaypoint( string waypoint )
		{
			ReadOnlyCollection<RouteSection> routes;
			// Leaves routes null when the waypoint starts no section; callers check for null.
			m_routeSectionsByStartWaypoint.TryGetValue( waypoint, out routes );

			return routes;
		}

		/// <summary>
		/// Returns the first matching section in insertion order, or null when there is none.
		/// </summary>
		private RouteSection GetRouteSectionBetweenWaypoints( string startWaypoint, string endWaypoint )
		{
			ReadOnlyCollection<RouteSection> routesFromStartWaypoint = GetRouteSectionsFromWaypoint( startWaypoint );
			if( routesFromStartWaypoint != null )
			{
				foreach( RouteSection sectionFromStartWaypoint in routesFromStartWaypoint )
				{
					if( sectionFromStartWaypoint.endWaypointName == endWaypoint )
						return sectionFromStartWaypoint;
				}
			}

			return null;
		}


	}
}
