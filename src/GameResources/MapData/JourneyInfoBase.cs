/*
 * Shared base for journeys that decides from the longitude of the start and destination whether a
 * journey crosses the date line.
 */
using UnityEngine;
using Utils;

namespace GameResources.MapData
{
    public abstract class JourneyInfoBase
    {
        abstract public ICityInfo startCity { get; }
        abstract public ICityInfo destinationCity { get; }

        public bool crossesDateLine
        {
            get
            {
                float startLon = startCity.location.x;
                float destinationLon = destinationCity.location.x;

                // True only when the wrapped difference is positive while the raw
                // destination-minus-start difference is negative.
                float signedArcLength = Maths.Wrap(destinationLon - startLon, -0.5f, 0.5f);
                float arcLength = destinationLon - startLon;

                if (((signedArcLength > 0.0f) && (arcLength < 0.0f)))
                {
                    return true;
                }
                return false;

            }
        }


    }
}
