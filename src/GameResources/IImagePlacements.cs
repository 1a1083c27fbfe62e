namespace GameResources {
	/// <summary>
	/// Landmark and transport overlay placements by name.
	/// </summary>
	public interface IImagePlacements {
		TransportImageData GetTransportPlacement(string name);
		LandmarkImageData GetLandmarkPlacement(string name);
	}
}
