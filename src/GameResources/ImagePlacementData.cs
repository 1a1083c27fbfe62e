/*
 * Holds image placement records for landmarks and transports, keyed by name and loaded from the
 * Landmark Placements and Transport Placements resources when the component wakes. Lookups go
 * through read-only views of the two dictionaries. ImagePlacementInfo is a small name, scale and
 * offset record.
 */
using System.Collections.Generic;
using UnityEngine;
using Utils;
using Parse;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;


// -------------------------------------------------------------------------------------------------
namespace GameResources {
	/// <summary>
	/// Its fields are set only in the constructor and exposed through getters, so a built value
	/// does not change.
	/// </summary>
	public struct ImagePlacementInfo {
		public string name { get { return _name; } }
		public float scale { get { return _scale; } }
		public Vector2 offset { get { return _offset; } }
		
		private string _name;
		private float _scale;
		private Vector2 _offset;

		public ImagePlacementInfo(string name, float scale, Vector2 offset) {
			_name = name;
			_scale = scale;
			_offset = offset;
		}
		
		public override string ToString () {
			return string.Format("Name: {0}, Scale: {1}, Offset: {2}", name, scale, offset);
		}
	}
	
	/// <summary>
	/// The two dictionaries are assigned only in Awake, so every accessor below depends on Awake
	/// having run first.
	/// </summary>
	public class ImagePlacements : MonoBehaviour, IImagePlacements {
		private IDictionary<string, TransportImageData> _transportPlacements;
		public IDictionary<string, TransportImageData> transportPlacements { get { return _transportPlacements.AsReadOnly(); } }
		public bool HasTransportPlacement(string name) { return transportPlacements.ContainsKey(name); }
		/// <summary>
		/// Indexes the view directly, unlike GetLandmarkPlacement, which uses GetOrDefault. Call
		/// HasTransportPlacement first when the name may be absent.
		/// </summary>
		public TransportImageData GetTransportPlacement(string name) { return transportPlacements[name]; }

		private IDictionary<string, LandmarkImageData> _landmarkPlacements;
		public IDictionary<string, LandmarkImageData> landmarkPlacements { get { return _landmarkPlacements.AsReadOnly(); } }
		public bool HasLandmarkPlacement(string name) { return landmarkPlacements.ContainsKey(name); }
		public LandmarkImageData GetLandmarkPlacement(string name) { return landmarkPlacements.GetOrDefault(name); }

		// ---------------------------------------------------------------------------------

		private void Awake () {
			_landmarkPlacements = ResourceX.LoadAll<LandmarkImageData>("Landmark Placements");
			_transportPlacements = ResourceX.LoadAll<TransportImageData>("Transport Placements");
		}
	}
}
// -------------------------------------------------------------------------------------------------
