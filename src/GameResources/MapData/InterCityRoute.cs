/*
 * Builds a route between two cities as a list of map points, keeping a running surface distance
 * and named sections as points are added. It is then completed with an end city, optionally by
 * appending a straight join to that city. A built route can be reversed and sampled for position
 * and heading at a distance along it. Json serialization writes the two cities by name and
 * resolves them through mapData.cities, so a registered map is needed when loading.
 */
using System.Collections.Generic;
using GameResources;
using System.Collections.ObjectModel;
using UnityEngine;
using Newtonsoft.Json;

namespace GameResources.MapData {
	[JsonObject(MemberSerialization.OptIn)]
	public class InterCityRoute {
		private ICityInfo m_startCity;
		
		[JsonProperty] private string startCityName {
			get { return m_startCity.name; }
			set { m_startCity = mapData.cities[value]; }
		}
		
		private ICityInfo m_endCity;
		
		[JsonProperty] private string endCityName {
			get { return m_endCity.name; }
			set { m_endCity = mapData.cities[value]; }
		}
		
		[JsonProperty]
		private List<Vector2> m_routePoints = new List<Vector2>();
		
		/// <summary>
		/// CompleteRoute sets this to the point count minus one, before any join point is added.
		/// For example, 4 points give 3, and an empty route gives 0.
		/// </summary>
		[JsonProperty]
		private int m_numExplicitRoutePoints;
		
		[JsonProperty]
		private bool m_hasImplicitJoin;
		
		[JsonProperty]
		private float m_surfaceDistance;
		
		[JsonProperty]
		private IList<RouteSectionData> _routeSectionDatas = new List<RouteSectionData>();

		public ICityInfo startCity { get { return m_startCity; } }
		public ICityInfo endCity { get { return m_endCity; } }
		public ReadOnlyCollection<Vector2> routePoints { get { return m_routePoints == null ? new List<Vector2>().AsReadOnly() : m_routePoints.AsReadOnly(); } }
		public IList<RouteSectionData> routeSectionDatas { get { return _routeSectionDatas.AsReadOnly(); } }
		public int numExplicitRoutePoints { get { return m_numExplicitRoutePoints; } }
		public bool hasImplicitJoin { get { return m_hasImplicitJoin; } }
		public bool isCompleteRoute { get { return (endCity != null); } }
		public float surfaceDistance { get { return m_surfaceDistance; } }

		private static IMapData mapData { get { return Static.mapData; } }

		public InterCityRoute() {}

		public InterCityRoute(ICityInfo startCity) {
			m_startCity = startCity;
		}
		
		public void AddRoutePoint(Vector2 point) {
			m_routePoints.Add(point);
			// Distance grows only from the second point on, because the first point has no
			// predecessor.
			if (m_routePoints.Count > 1) {
				Vector2 previousPoint = m_routePoints[m_routePoints.Count - 2];
				m_surfaceDistance += GlobeMaths.SurfaceDistanceBetweenCoordinates(previousPoint, point);
			}
		}

		public void AddRouteSectionPoints(string routeSectionName, Vector2[] points) {
			// The section's distance includes the leg from the last point already on the route to
			// the first of these points.
			float startSurfaceDistance = surfaceDistance;
			foreach (Vector2 point in points) {
				AddRoutePoint(point);
			}
			float routeSectionDistance = surfaceDistance - startSurfaceDistance;
			_routeSectionDatas.Add(new RouteSectionData(routeSectionName, routeSectionDistance));
		}

		public void CompleteRoute(ICityInfo endCity, bool addImplicitJoin) {
			m_numExplicitRoutePoints = System.Math.Max(0, routePoints.Count - 1);
			m_hasImplicitJoin = addImplicitJoin;
			if (addImplicitJoin) {
				AddImplicitJoinPoints(endCity);
			} else {
				m_endCity = endCity;
			}
		}

		public InterCityRoute GetReversedRoute() {
			// Only the points are reversed. Section data is not carried over, and the reversed
			// route never adds a join.
			InterCityRoute reversedRoute = new InterCityRoute(endCity);
			for (int i = routePoints.Count - 1; i >= 0; i--) {
				reversedRoute.AddRoutePoint(routePoints[i]);
			}
			reversedRoute.CompleteRoute(startCity, false);
			return reversedRoute;
		}

		public Vector2 GetCoordinatesAtDistance(float distance) {
			Vector2 startCoord, endCoord;
			float distanceIntoPair = CalcCoordinatePairAtDistance(distance, out startCoord, out endCoord);
			float endDist = GlobeMaths.SurfaceDistanceBetweenCoordinates(startCoord, endCoord);
			// A zero-length pair returns its end point instead of dividing by zero.
			return endDist > 0 ? GlobeMaths.LerpCoordinates(startCoord, endCoord, distanceIntoPair / endDist) : endCoord;
		}

		public float HeadingDirectionAtDistance(float distance) {
			Vector2 startCoord, endCoord;
			CalcCoordinatePairAtDistance(distance, out startCoord, out endCoord);
			var result = endCoord - startCoord;
			// Atan2(x, y) gives radians measured from the +y axis toward +x.
			return Mathf.Atan2(result.x, result.y);
		}
		
		public bool IsAlternativeRouteBetter(InterCityRoute alternativeRoute) {
			return false;
		}

		private void AddImplicitJoinPoints(ICityInfo endCity) {
			// Seeds the start city's location so the join segment has a starting point.
			if (routePoints.Count == 0) {
				AddRoutePoint(startCity.location);
			}
			float startSurfaceDistance = surfaceDistance;
			AddRoutePoint(endCity.location);
			float joinSurfaceDistance = surfaceDistance - startSurfaceDistance;
			// Count is 2 only when the route holds just the start and the join point. Then the
			// section is named Start_End, otherwise _End, as in London_Paris or _Paris.
			string joinRoutePointName = (routePoints.Count == 2 ? startCity.name + "_" : "_") + endCity.name;
			_routeSectionDatas.Add(new RouteSectionData(joinRoutePointName, joinSurfaceDistance));
			m_endCity = endCity;
		}

		private float CalcCoordinatePairAtDistance(float distance, out Vector2 startCoord, out Vector2 endCoord) {
			var routePoints = this.routePoints;
			var routePointCount = routePoints.Count;
			var accumulatedSurfaceDistance = 0.0f;
			// Needs at least one point, because routePoints[0] fails on an empty route. With one
			// point the loop is skipped, and zero coordinates with -1 are returned.
			Vector2 p2, p1 = routePoints[0];
			for (int routePointIndex = 1; routePointIndex < routePointCount; ++routePointIndex) {
				p2 = routePoints[routePointIndex];
				var surfaceDistance = GlobeMaths.SurfaceDistanceBetweenCoordinates(p1, p2);
				var prevAccumulatedSurfaceDistance = accumulatedSurfaceDistance;
				accumulatedSurfaceDistance = prevAccumulatedSurfaceDistance + surfaceDistance;
				// Stops at the first segment whose end reaches the distance, or at the last
				// segment, so distances past the end clamp onto the last segment. For example,
				// with legs of 10 and 5, a distance of 12 picks the second pair and returns 12 -
				// 10 = 2 into it.
				if (accumulatedSurfaceDistance >= distance || routePointIndex == routePointCount - 1) {
					startCoord = p1;
					endCoord = p2;
					return Mathf.Clamp(distance - prevAccumulatedSurfaceDistance, 0.0f, surfaceDistance);
				}
				p1 = p2;
			}
			startCoord = Vector2.zero;
			endCoord = Vector2.zero;
			return -1.0f;
		}
	}
}
