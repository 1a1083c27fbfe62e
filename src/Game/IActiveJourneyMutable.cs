/*
 * Writable form of IActiveJourney. It re-declares some properties with setters and adds methods
 * that shift arrival time, change destination, change journey length or disable the travel menu.
 */
using GameData.Clues;
using GameData.Journeys;
using GameResources.Conversation;
using GameResources.MapData;
using Utils;

namespace Game
{
    public interface IActiveJourneyMutable : IActiveJourney
    {
        // story and progress
        new int numberOfStorySections { get; set; }
        new string transportTitle { get; set; }
        new bool seenDepartureContent { get; set; }
        new int journeyStorySectionsTold { get; set; }
        new double overallProgress { get; set; }
        new bool haveTalkedToFogg { get; set; }

        // simulating
        void ChangeArrivalTimeBy(Time timeDelta, Time currentTime);
        void ChangeJourneyTo(ICityInfo newDestinationCity, int daysOfStory, Time currentTime, IJourneyInfo journeyToCopy);

        void ChangeJourneyLengthBy(int daysToTravel);

        void ChangeJourneyLengthRemainingTo(int daysToTravel);

        // UI coordination
        void DisableTravelMenu(bool disable);
    }
}
