/*
 * Read-only view of the player's current journey: destination, start and arrival days and times,
 * story progress and position along the route. IActiveJourneyMutable extends it with setters and
 * simulation methods, and IPlayer.activeJourney returns that mutable form.
 */
using System.Collections.Generic;
using GameData.Clues;
using GameResources.Conversation;
using GameResources.MapData;
using UnityEngine;
using Utils;
using Time = Utils.Time;

namespace Game
{
    public interface IActiveJourney
    {
        // story and progress
        int numberOfStorySections { get; }
        ICityInfo destinationCity { get; }
        IJourneyInfo journey { get; }
        int startDayNumber { get; }
        Time startTime { get; }
        Time startTimeOfDay { get; }
        int arrivalDayNumber { get; }
        Time arrivalTime { get; }
        Time arrivalTimeOfDay { get; }
        string transportTitle { get; }
        bool seenDepartureContent { get; }
        int journeyStorySectionsTold { get; }
        int dayOfContentLastSeen { get; }
        double overallProgress { get; }
        float distanceCovered { get; }
        bool departureContentPending { get; }
        bool firstContentShown { get; }
        bool lastContentShown { get; }
        Vector2 coordinates { get; }
        float distance { get; }
        float headingDirection { get; }
        Time timeOfNextStoryChunk { get; }
        bool performedPassDayActivity { get; }
        bool haveTalkedToFogg { get; }

        // journey timing support
        GameData.Journeys.JourneyWithTimeScale journeyWithTiming { get; }
        /// <summary>
        /// Returns cast data for the given day number, keyed by string.
        /// </summary>
        IDictionary<string,ICastMember> ConverseCharacterDataOnDay (int dayNumber);
        double nextStorySectionProgress { get; }
    }
}
