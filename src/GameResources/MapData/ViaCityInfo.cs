/*
 * Holds one via stop of a journey: the city, the day it is reached, the hour, and the cumulative
 * surface distance to it.
 */
using System.Collections.ObjectModel;
using Newtonsoft.Json.Linq;
using Utils;

namespace GameResources.MapData
{
    class ViaCityInfo : IViaCityInfo
    {
        JourneyInfo _owner;

        ICityInfo _viaCity;
        int _onDay;
        int _hourOfDay;
        float _surfaceDistance;

        public ICityInfo viaCity { get { return _viaCity; } }
        public int onDay { get { return _onDay; } }
        public int hourOfDay { get { return _hourOfDay; } }
        /// <summary>
        /// The setter is used by the JourneyInfo constructor, which stamps the cumulative route
        /// distance at this stop after building each leg.
        /// </summary>
        public float surfaceDistance { get { return _surfaceDistance; } set { _surfaceDistance = value; } }

        public Utils.ReadOnlyDictionary<string, ICityInfo> cities { get { return _owner.cities; } }

        /// <summary>
        /// _owner must be set before the city lookup, since cities reads through it. A missing
        /// "onDay" becomes -1, and a missing "hour" becomes kInvalidHourOfDay.
        /// </summary>
        public ViaCityInfo(JourneyInfo owner, JToken viaCityData)
        {
            _owner = owner;

            var viaCityName = viaCityData["viaCity"].ToObject<string>();
            _viaCity = cities[viaCityName];

            var onDayData = viaCityData["onDay"];
            _onDay = onDayData != null ? onDayData.ToObject<int>() : -1;

            var hourOfDayData = viaCityData["hour"];
            _hourOfDay = hourOfDayData != null ? hourOfDayData.ToObject<int>() : JourneyInfo.kInvalidHourOfDay;
        }
    }
}
