/*
 * Each lookup takes a name string, except the city audioscape, which takes an ICityInfo from the
 * map data.
 */
using UnityEngine;
using GameResources.MapData;

namespace GameResources
{
    /// <summary>
    /// Maps cities and transports to their art, gradients and audioscapes.
    /// </summary>
    public interface IAssetData
    {
        /// <summary>
        /// Returns the same LandmarkImageData type that IImagePlacements.GetLandmarkPlacement
        /// returns for a name.
        /// </summary>
        LandmarkImageData ImagePlacementForCity(string cityName);
        TransportImageData ImagePlacementForTransport(string transportName);
        Sprite IconForTransport(string transportName);
        string GradientNameForCityOrRegion(string cityOrRegionName);
        IAudioscape AudioscapeForCity(ICityInfo city);
        IAudioscape AudioscapeForTransport(string transportName);
        IAudioscape AudioscapeWithName(string audioscapeName);
    }
}
