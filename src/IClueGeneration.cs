/*
 * Builds Clue objects about a city or journey from existing clues and a speaker name, and checks
 * routes and whether clues already include a fact.
 */
using System.Collections.Generic;
using GameData.Clues;
using GameResources.MapData;

public interface IClueGeneration
{
    Clue ClueAboutCity(ICityInfo city, IList<Clue> preExistingClues, string speakerName);
    Clue ClueAboutJourney(IJourneyInfo journey, IList<Clue> preExistingClues, string speakerName);
    bool DoesRouteExistFrom(ICityInfo startCity, ICityInfo endCity);
    bool DoExistingCluesIncludeFact(IList<Clue> existingClues, string fact);
}
