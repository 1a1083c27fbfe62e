/*
 * City queries: bank opening time per city, visible cities, and ordered journeys east of a start
 * city.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using GameResources.MapData;

public interface ICities
{
    Utils.Time BankOpeningTimeForCity(ICityInfo city);
    ReadOnlyCollection<ICityInfo> visibleCities { get; }
    List<IJourneyInfo> JourneyNamesFromListOrderedAndEastOf(IList<IJourneyInfo> journeyList, ICityInfo startCity);
}
