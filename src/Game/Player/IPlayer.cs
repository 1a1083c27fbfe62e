/*
 * Defines how the rest of the game reads and drives the player. It covers the PlayerState mode,
 * location, day and time, money, health, luggage, journeys and routes, bank, market, story and
 * conversation. It also declares the FogginatorContext and GenerousCriteria options that some of
 * those actions take. Callers read state through properties and act through methods. A few
 * properties, such as state, health and the route finders, have setters. StingController, for
 * example, reads numberOfCitiesVisited to skip the London sting on the first journey.
 */
using System.Collections.Generic;
using UnityEngine;
using GameData.Clues;
using GameData.Journeys;
using Utils;
using GameData;
using GameData.Multiplayer;
using Game.Audio;
using GameResources.Items;
using GameResources.MapData;
using GameResources.MapData.RouteFinder;
using GameResources.Conversation;
using GameResources;
using Game.Luggage;
using Game.Conversation;

namespace Game.Player
{
    /// <summary>
    /// What the player is doing now; saved as an int.
    /// </summary>
    public enum PlayerState
    {
        City,
        Travelling,
        Conversation,
        ExploreCityStory,
        OvernightCityStory,
        BankStory,
        JourneyStory,
        JourneyReadNewspaper,
    }

    /// <summary>
    /// The player as the rest of the game sees it: where they are, what they carry and can do,
    /// and the actions the views and controllers ask of them. Implemented by Player.
    /// </summary>
    public interface IPlayer
    {
        ICityInfo currentCity { get; }
        ICityInfo nextScheduledCity { get; }
        /// <summary>
        /// state has a public setter, so callers can switch the player's mode directly as well as
        /// through the action methods.
        /// </summary>
        PlayerState state { get; set; }
        /// <summary>
        /// Returns the mutable journey interface, so any holder of IPlayer can change journey
        /// progress and timing.
        /// </summary>
        IActiveJourneyMutable activeJourney { get; }
        Vector2 coordinates { get; }
        bool focussed { get; set; }
        string descriptionOfSituation { get; }
        string currentCharacter { get; }

        int dayNumber { get; }
        int dayNumberAdjustedForDateLine { get; }
        bool dateLineCrossedAndReported { get; }
        GameData.Constants.Weekday dayOfWeek { get; }
        bool nightActive { get; }
        bool readyForStory { get; }
        bool canSkipHour { get; }

        bool backInLondon { get; }
        bool won { get; }
        bool completedRunthrough { get; }
        bool haveDied { get; }
        bool withoutFogg { get; }
        bool allTravelDisabled { get; }
        bool firstMarketVisit { get; }
        bool usedAHotel { get; }
        bool storyContentSeenForExplore { get; set; }
        /// <summary>
        /// StingController checks whether this is 1 or less to skip London's sting on the first
        /// journey.
        /// </summary>
        int numberOfCitiesVisited { get; }
        /// <summary>
        /// Settable, and stores cities by name string rather than as ICityInfo references.
        /// </summary>
        ICollection<string> exploredCityNames { get; set; }
        IRouteHistory routeHistory { get; }
        IList<IIncident> historyOfIncidents { get; }

        /// <summary>
        /// Has no setter here; through this interface, money changes only via GainMoney, SpendMoney
        /// or SetMoney.
        /// </summary>
        MoneyValue money { get; }
        MoneyValue amountSpentOnTrip { get; }
        /// <summary>
        /// health can be set directly, unlike money.
        /// </summary>
        int health { get; set; }

        ICollection<IJourneyInfo> visibleJourneysWorldwide { get; }
        ICollection<IJourneyInfo> currentAvailableJourneys { get; }
        ICollection<IJourneyInfo> journeysAvailableToLeaveNow { get; }
        ICollection<IJourneyInfo> journeysAvailableToLeaveLater { get; }
        ICollection<ICityInfo> availableDestinationCities { get; }
        bool allowJourneyUI { get; }
        string currentTransportType { get; }
        string mostRecentTransportType { get; }
        IAudioscape audioscapeOverride { get; }
        /// <summary>
        /// Two independent RouteFinder slots, each settable and each with its own CreateRouteTo or
        /// CreateHoverRouteTo method.
        /// </summary>
        RouteFinder routeFinder { get; set; }
        RouteFinder hoverRouteFinder { get; set; }

        bool currentCityHasMarket { get; }
        bool marketIsAvailableInCurrentCity { get; }
        bool marketIsShut { get; }
        IMarket marketForCurrentCity { get; }
        IList<Suitcase> suitcases { get; }
        int numberOfSuitcases { get; }

        bool cityBankDisabled { get; }
        bool canBeg { get; }
        bool bankIsAvailable { get; }
        bool bankIsShut { get; }
        bool bankTransferInProgress { get; }
        bool bankFundsReady { get; }
        int bankDaysToWait { get; }
        bool canStayInHotel { get; }

        bool canAttendToFogg { get; }
        bool canConverseToday { get; }
        IDictionary<string, ICastMember> converseCharacterData { get; }

        /// <summary>
        /// Returns a bool, unlike the other clock calls, so callers should check it rather than
        /// assume the hour passed.
        /// </summary>
        bool TrySkipHour();
        void SetClockPaused(bool paused);
        void SetJourneyTimePaused(bool journeyTimePaused);

        void SetupInLondon();
        void BeginJourney(IJourneyInfo journey);
        void ExploreInCity();
        void VisitBank();
        void PassNightInHotel();
        void FinishStorySection();
        void TeleportPlayerTo(ICityInfo city);
        void SetInkVariablesForStoryType(StoryType storyType);

        /// <summary>
        /// Ink values are looked up by name string: flags come back as bool, counters as int.
        /// </summary>
        bool ValueOfInkFlag(string flagName);
        int ValueOfInkCounter(string counterName);
        int HealthFromInkHealth(int health);
        void GainMoney(MoneyValue money);
        void SpendMoney(MoneyValue money);
        void SetMoney(MoneyValue money);

        IJourneyInfo CurrentAvailableJourneyFor(ICityInfo city);
        int DaysUntilNextSailingOf(IJourneyInfo journey);
        string DescriptionOfDaysUntilNextSailingOf(IJourneyInfo journey);
        int ExtraLuggageForJourney(IJourneyInfo journey);
        bool JourneySuitableForCluingGivenState(IJourneyInfo journey, bool excludeTimetabled);

        void CreateRouteTo(ICityInfo city);
        void CreateHoverRouteTo(ICityInfo city);
        void RefreshCalculatedRoutes();

        /// <summary>
        /// Returns Game.BribeChoice values. BribeJourneyNumberOfDays takes a day count, not a
        /// BribeChoice.
        /// </summary>
        IList<BribeChoice> BribeChoicesForJourney(IJourneyInfo journey);
        void BribeJourneyNumberOfDays(IJourneyInfo journey, int days);
        bool CheckFreeBribesFor(IJourneyInfo journey);

        void AddClue(Clue clue);
        IList<Clue> CluesForCity(ICityInfo city);
        bool HaveClueAboutCity(ICityInfo city);

        void MarketEnter();
        void MarketExit();
        /// <summary>
        /// Takes an explicit price and target suitcase position and returns a bool, so callers must
        /// handle a refused purchase.
        /// </summary>
        bool BuyItemFromMarket(IItem item, MoneyValue price, Suitcase suitcase, SuitcasePosition suitcasePosition);
        bool HaveBoughtItemInCurrentCity(IItem item);
        /// <summary>
        /// GenerousCriteria picks Generous or Strict filtering of which items count as worth
        /// selling.
        /// </summary>
        ICollection<IItem> ItemsWorthSellingIn(ICityInfo city, GenerousCriteria generousCriteria);
        void NoteProfitIfProfitableSelling(IItem item, MoneyValue salePrice);
        int CarriedQuantityOfItem(IItem item);
        ICollection<IItem> HeldItemsInItemSet(IItemSet itemSet);
        bool BuyAndAddSuitcase(Suitcase suitcase);
        /// <summary>
        /// Drops a given quantity of an inventory item; removing suitcases left empty is the
        /// separate RemoveEmptySuitcases call.
        /// </summary>
        void DropInventoryItem(InventoryItem inventoryItem, int quantity);
        void RemoveEmptySuitcases();

        void AttendToFogg();
        /// <summary>
        /// The context says where the poll comes from: on a journey, from the market or luggage, on
        /// arriving in a city, or after a story.
        /// </summary>
        void PollFoggWithContext(FogginatorContext context);
        void TutorialiseTimeSkip();
        /// <summary>
        /// The bool says whether the conversation is with Fogg; ConversationExit is the matching
        /// leave call.
        /// </summary>
        void ConversationEnterWithFogg(bool talkingToFogg);
        void ConversationExit();
        void RecordHaveSpokenToCharacter(ICastMember character);
        void ConversationPlayedTopicWithCharacter(ConversationTopic topic, ICastMember character);
        bool ConversationHasPlayedTopicWithCharacter(ConversationTopic topic, ICastMember character);
        void ConversationPlayedFactWithCharacter(string fact, ICastMember character);
        ICollection<ConverseLink> ConversationLinksNotToUse();
        void RecordConversationLinkDoesNotHaveJourney(ConverseLink link);
        bool ItemIsAvailableForUseByNPC(IItem item, ICastMember character);
        void ItemUsedByNPC(IItem item, ICastMember character);
    }

    public enum FogginatorContext
    {
        OnJourney,
        FromMarket,
        FromLuggage,
        ArrivingInCity,
        AfterStory,
    }

    public enum GenerousCriteria
    {
        Generous,
        Strict,
    }
}
