using System.Collections.Generic;
using GameResources.Items;
using GameResources.MapData;
using Time = Utils.Time;

namespace GameData.Journeys {
    /// <summary>
    /// Which end of the health scale ExtremeConditionOf picks among a journey's conditions.
    /// </summary>
    public enum ExtremeConditionType {
        Worst,
        Best,
    }

    /// <summary>
    /// Which of a journey's health-affecting conditions HealthAffectingConditionsOfJourney lists.
    /// </summary>
    public enum HealthConditionType {
        All,
        OnlyNegative,
    }

    /// <summary>
    /// The economics of journeys: ticket and hotel prices, sailing days, bribes and the health a
    /// journey costs, plus the custom journeys made during a game.
    /// </summary>
    public interface IJourneyData {
        ICustomJourneyInfos customJourneys { get; }
        ICustomJourneyInfosMutable customJourneysMutable { get; }

        MoneyValue CostOfTicketForJourney(IJourneyInfo journey);
        MoneyValue CostOfHotelInCity(ICityInfo city);
        int DaysUntilNextSailingOf(IJourneyInfo journey);
        int DaysUntilNextSailingOfJourneyAfter(IJourneyInfo journey, Time time);
        bool CanJourneyStillDepartAfterTime(IJourneyInfo journey, Time time);
        MoneyValue BribeCostAfterItemsForJourney(IJourneyInfo journey, int daysToBringForward);
        IItemSet BestItemSetForBribingOf(IJourneyInfo journey);
        int HealthChangeOfJourneyOnDay(IJourneyInfo journey, int dayNumber);
        int HealthChangeOverDays(int healthValue, int numberOfDays);
        IList<IJourneyTypeInfo> HealthAffectingConditionsOfJourney(IJourneyInfo journey, HealthConditionType healthConditionType);
        int HealthEffectPerDayOfJourney(IJourneyInfo journey);
        IItemSet BestItemSetForRigoursOf(IJourneyInfo journey);
    }
}
