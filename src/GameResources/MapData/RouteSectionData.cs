/*
 * Named stretch of an InterCityRoute and the surface distance it covers. Json serialization opts
 * in and writes only the two private fields.
 */
using Newtonsoft.Json;

namespace GameResources.MapData {

	[JsonObject(MemberSerialization.OptIn)]
	public struct RouteSectionData {
		[JsonProperty]
		private string _routeSectionName;
		[JsonProperty]
		private float _surfaceDistance;

		public RouteSectionData(string routeSectionName, float surfaceDistance) {
			_routeSectionName = routeSectionName;
			_surfaceDistance = surfaceDistance;
		}
		
		public string routeSectionName { get { return _routeSectionName; } }
		public float surfaceDistance { get { return _surfaceDistance; } }
	}
}
