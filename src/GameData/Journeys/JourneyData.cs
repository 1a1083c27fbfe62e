/*
 * Works out prices, sailing schedules, bribe costs and per-day health changes for journeys, using
 * map data, the game clock, the item system and per-name random tweaks from Static.random. Ticket,
 * baggage, hotel and bribe prices each scale a base amount by a tweak value seeded from a route,
 * journey or city name. Sailing weekdays are a seeded selection per start city and journey set.
 * The next sailing is the nearest of those days, counted from today or tomorrow depending on
 * whether the departure hour has passed. Health change adds a fixed travel cost, the best and
 * worst tag conditions and the best health item set, then decays by day.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using static GameData.Constants;
using Utils;
using GameResources;
using Game;
using GameResources.MapData;
using GameResources.Items;
using Time = Utils.Time;

namespace GameData.Journeys
{
    public class JourneyData : MonoBehaviour, IJourneyData
    {
        
        //  Journeys
        //  -------------------------------------------
        private CustomJourneyInfos _customJourneys = new CustomJourneyInfos();
        /// <summary>
        /// Both properties return the same instance, so changes made through the mutable view show
        /// through this read-only one.
        /// </summary>
        public ICustomJourneyInfos customJourneys { get{ return _customJourneys; } }
        public ICustomJourneyInfosMutable customJourneysMutable { get{ return _customJourneys; } }

        public ReadOnlyCollection<IJourneyInfo> allJourneys => mapData.allJourneys;
        /// <summary>
        /// Builds a new list on every access, keeping only journeys whose notClued flag is false.
        /// </summary>
        public ReadOnlyCollection<IJourneyInfo> globallyVisibleJourneys
        {
            get
            {
                List<IJourneyInfo> journeys = new List<IJourneyInfo>();
                foreach(IJourneyInfo journey in allJourneys)
                {
                    if(!journey.notClued) journeys.Add(journey);
                }
                return journeys.AsReadOnly();
            }
        }


        /// <summary>
        /// The transport category names a list of transport types; any visible journey whose type
        /// is in that list is returned, including the given journey when it is visible itself.
        /// </summary>
        public ReadOnlyCollection<IJourneyInfo> AllJourneysWithSameTransportTypeAs(IJourneyInfo journey)
        {
            ReadOnlyCollection<string> transportTypes = mapData.transportCategories[journey.info.transportCategory];
            if(transportTypes == null) return null;
            
            //Collect a list of globally visible journeys that have a transport
            //type included in that category
            List<IJourneyInfo> journeysOfSameType = new List<IJourneyInfo>();
            foreach(IJourneyInfo aJourney in globallyVisibleJourneys)
            {
                if(transportTypes.Contains(aJourney.info.transportType)) journeysOfSameType.Add(aJourney);
            }
            return journeysOfSameType.AsReadOnly();
        }
        
        
        
        
        public MoneyValue CostOfTicketForJourney(IJourneyInfo journey)
        {
            // The ticket is free only when a game exists and the player's ink flag named by
            // makeFreeVariable is set; otherwise the normal price applies.
            if(journey.makeFreeVariable != null && game != null && game.player.ValueOfInkFlag(journey.makeFreeVariable)) return MoneyValue.zero;
            // Price is the base cost times a name-seeded factor between 0.8 and 2.5, so a route
            // always gets the same multiplier. For example, a base cost of 100 with a tweak of 0.5
            // becomes 165 before rounding.
            return SupportingMaths.RoundToMeaningfulPrice(journey.info.cost * Mathf.Lerp(0.8f, 2.5f, Static.random.TweakValueForString(journey.routeName)));
        }

        
        
        
        public MoneyValue CostOfExtraBaggageForJourney(IJourneyInfo journey)
        {
            // Uses the same routeName seed as the ticket price but a narrower range, so a tweak of
            // 0.5 gives 1.1 times the luggage cost before rounding.
            return SupportingMaths.RoundToMeaningfulPrice(journey.info.luggage.extraLuggage.cost * Mathf.Lerp(0.8f, 1.4f, Static.random.TweakValueForString(journey.routeName)));
        }
        
        
        
        
        
        public MoneyValue CostOfHotelInCity(ICityInfo city)
        {
            if(!city.hasBank) return kCostOfHotelInBanklessCity; //We know they won't have enough money so it doesn't matter
            // A tweak of 0.4 gives 65 + 0.4 × 75 = 95 pounds.
            return MoneyValue.Lerp(kMinHotelCost, kMaxHotelCost, Static.random.TweakValueForString(city.name));
        }
        
        private readonly MoneyValue kMinHotelCost = MoneyValue.ForPounds(65);
        private readonly MoneyValue kMaxHotelCost = MoneyValue.ForPounds(140);
        private readonly MoneyValue kCostOfHotelInBanklessCity = MoneyValue.ForPounds(10);
        
        
        public int DaysUntilNextSailingOf(IJourneyInfo journey)
        {
            return DaysUntilNextSailingOfJourneyAfter(journey, Static.gameData.clock.currentTime);
        }
         
        public int DaysUntilNextSailingOfJourneyAfter(IJourneyInfo journey, Time time)
        {
            // Only whole-day parts are subtracted, so the result is 0 when the journey still sails
            // today and 1 when it sails tomorrow, whatever the hours.
            return (int) NextSailingAfterTime(journey, time).days - (int) time.days;
        }

        private Time NextSailingAfterTime(IJourneyInfo journey, Time time)
        {
            IList<Weekday> sailings = ArrayOfSailingsFor(journey);
            IGameData gameData = Static.gameData;
            // Only the hour part of the time is compared; once today's departure hour has passed,
            // the search starts from the next day.
            bool canDepartThisDay = CanJourneyStillDepartAfterTime(journey, time.hoursPart);
            int dayNumberNow = (int)time.days;
            int firstDayTry = canDepartThisDay ? dayNumberNow : dayNumberNow + 1;
            Weekday firstDepartWeekday = gameData.DayOfWeekFromDayNumber(firstDayTry);
            // Sailing weekdays are ordered by Constants.DaysBetweenWeekdays from the first allowed
            // weekday and the nearest is taken; First throws if the journey has no sailing days.
            Weekday nextSailingDay = sailings.OrderBy(
                (Weekday weekday) => 
                    Constants.DaysBetweenWeekdays(firstDepartWeekday, weekday)
            ).ToList().First();

            // The result is converted back to an absolute day number relative to the first allowed
            // day, then the departure hour is added.
            return (Time.ForDays(gameData.DayNumberForRelativeWeekday(firstDayTry, nextSailingDay)) + journey.info.departureTime);
        }
        
        public IList<Weekday> ArrayOfSailingsFor(IJourneyInfo journey)
        {
            // Every weekday from 0 to daysPerWeek - 1, from which the seeded call picks
            // departuresPerWeek days.
            IList<Weekday> allDays = new List<Weekday>();
            for(int i = 0; i < daysPerWeek; i++)
            {
                allDays.Add((Weekday)i);
            }
            int numberOfDepartures = journey.info.departuresPerWeek;
            // Journeys sharing a start city and journey set get the same seed and so the same
            // sailing days.
            string seed = journey.startCity.name + journey.info.journeySet;
            return Static.random.CreateBooleanCombinationFromArrayWithSeed(allDays, numberOfDepartures, seed);
        }
        
        
        
        public bool CanJourneyStillDepartAfterTime(IJourneyInfo journey, Time time)
        {
            // Inclusive, so a time equal to the departure hour still counts as able to depart that
            // day.
            return time <= journey.info.departureTime;
        }

        
        
        
        /// <summary>
        /// Range for the name-seeded multiplier on bribes, and the power applied to the number of
        /// days brought forward.
        /// </summary>
        private const float kMinBribeScaleFactor = 0.9f;
        private const float kMaxBribeScaleFactor = 1.6f;
        private const float kDayExponentForBribes = 1.8f;
        public MoneyValue BribeCostAfterItemsForJourney(IJourneyInfo journey, int daysToBringForward)
        {
            MoneyValue bribeCost = MoneyValue.zero;
            // Zero or negative days cost nothing, and no item lookup is made.
            if(daysToBringForward > 0)
            {
                MoneyValue basicBribeCost = BribeCostForJourney(journey, daysToBringForward);
                // The item discount is a fraction taken off the basic cost; a basic cost of 1000
                // with a discount of 0.25 becomes 750 before rounding.
                bribeCost = SupportingMaths.RoundToMeaningfulPrice((1.0f - BribeDiscountFrom(BestItemSetForBribingOf(journey)))*basicBribeCost);
            }
            return bribeCost;
        }
        
        
        
        
        public MoneyValue BribeCostForJourney(IJourneyInfo journey, int daysToBringForward)
        {
            float scaleFactorInfluencedByName = Static.random.TweakValueForString(journey.name);
            float scaleFactor = Mathf.Lerp(kMinBribeScaleFactor, kMaxBribeScaleFactor, scaleFactorInfluencedByName);
            
            // Adding 1 means a start city at distance 0 leaves the cost unscaled, and distances
            // further east raise it linearly.
            float distanceFromLondon = 1.0f + journey.startCity.distanceEastOfLondon;
            
            // For example, at distance 0 with a scale factor of 1 and 2 days, 500 × 2^1.8 ≈ 1741,
            // which rounds to 1700 at two significant figures.
            return (kBasicBribeCost * distanceFromLondon * scaleFactor * Mathf.Pow(daysToBringForward, kDayExponentForBribes)).RoundToSignificantFigures(2);
        }
        
        private readonly MoneyValue kBasicBribeCost = MoneyValue.ForPounds(500);

        /// <summary>
        /// The available power of the item set is used directly as the discount fraction.
        /// </summary>
        public float BribeDiscountFrom(IItemSet itemSet)
        {
            return Static.gameData.items.AvailablePowerOfItemSet(itemSet);
        }

        public IItemSet BestItemSetForBribingOf(IJourneyInfo journey)
        {
            return Static.gameData.items.BestItemSetForPurposeOnJourney(ItemPurpose.Bribe, journey);
        }
        
        
        
        
        
        
        
        
        /// <summary>
        /// Base daily health loss for any journey, and the ratio by which each later day's change
        /// shrinks.
        /// </summary>
        private const int kStandardHealthCostOfAllTravelling = -150;
        private const float kHealthCostReductionPerDay = 0.8f;
        
        public int HealthChangeOfJourneyOnDay(IJourneyInfo journey, int dayNumber) //dayNumber starts from 1
        {
            // Day 1 takes the full value and each later day is multiplied by 0.8 again; with a
            // per-day value of -150, day 2 gives -120 and day 3 gives -96. The int cast truncates
            // toward zero.
            return (int) ((HealthEffectPerDayOfJourney(journey) + HealthBoostPerDayOfBestItemSet(journey)) * Mathf.Pow(kHealthCostReductionPerDay, dayNumber - 1));
        }
        
        public int HealthChangeOverDays(int healthValue, int numberOfDays)
        {
            // Closed form of the geometric series of daily changes; -150 over 3 days gives -150 ×
            // (1 - 0.512) / 0.2 = -366, matching -150 - 120 - 96.
            return (int) (((float)healthValue*(1f - Mathf.Pow(kHealthCostReductionPerDay, numberOfDays))) / (1f - kHealthCostReductionPerDay));
        }
        
        public IJourneyTypeInfo ExtremeConditionOf(IJourneyInfo journey, ExtremeConditionType conditionType)
        {
            bool selectWorst = conditionType == ExtremeConditionType.Worst;
            
            // Sorted ascending by healthMod, so the most harmful condition comes first and the
            // most helpful last; zero-effect tags are already excluded.
            IList<IJourneyTypeInfo> healthConditions = HealthAffectingConditionsOfJourney(journey, HealthConditionType.All).OrderBy((IJourneyTypeInfo condition) => condition.healthMod).ToList();
            
            //Did we get any?
            if(healthConditions.Count == 0) return null;
            
            if(selectWorst)
            {
                IJourneyTypeInfo worstJourneyCondition = healthConditions.First();
                if(worstJourneyCondition.healthMod > 0) return null; //The first condition is positive, so none are negative
                return worstJourneyCondition;
            }
            IJourneyTypeInfo bestJourneyCondition = healthConditions.Last();
            if(bestJourneyCondition.healthMod < 0) return null; //The last condition is negative, so none are positive
            return bestJourneyCondition;
        }

        public IList<IJourneyTypeInfo> HealthAffectingConditionsOfJourney(IJourneyInfo journey, HealthConditionType healthConditionType)
        {
            bool onlyNegative = healthConditionType == HealthConditionType.OnlyNegative;
            
            ReadOnlyCollection<string> tagsOfJourney = journey.info.tags;
            IList<IJourneyTypeInfo> healthAffectingConditions = new List<IJourneyTypeInfo>();
            foreach(string infoTagKey in tagsOfJourney)
            {
                // Tags with no matching condition come back null, count as 0 and are skipped.
                IJourneyTypeInfo condition = mapData.JourneyTypeForCondition(infoTagKey);
                int healthInfluence = condition?.healthMod ?? 0;
                if (healthInfluence == 0)
                {
                    //It has no effect, just continue
                    continue;
                }
                if (onlyNegative && healthInfluence > 0)
                {
                    //The condition has a positive influence and we asked only for negative influences, so continue
                    continue;
                }
                healthAffectingConditions.Add(condition);
            }
            return healthAffectingConditions;
        }
        
        public int HealthEffectPerDayOfJourney(IJourneyInfo journey)
        {
            IJourneyTypeInfo bestCondition = ExtremeConditionOf(journey, ExtremeConditionType.Best);
            // Only the single best and single worst conditions count; tags of +20, +50 and -30
            // give -150 + 50 - 30 = -130.
            int bestHealthMod = bestCondition?.healthMod ?? 0;
            
            IJourneyTypeInfo worstCondition = ExtremeConditionOf(journey, ExtremeConditionType.Worst);
            int worstHealthMod = worstCondition?.healthMod ?? 0;
            
            return kStandardHealthCostOfAllTravelling + bestHealthMod + worstHealthMod;
        }
        
        public float HealthBoostPerDayOfBestItemSet(IJourneyInfo journey)
        {
            IItemSet equipment = BestItemSetForRigoursOf(journey);
            return HealthBoostFromItemSet(equipment);
        }

        public float HealthBoostFromItemSet(IItemSet itemSet)
        {
            //Note that we are returning a positive number, the context in which this is used says that clothing contribution cost the player
            return itemSet?.scaleOfEffect * Static.gameData.items.AvailablePowerOfItemSet(itemSet) ?? 0;
        }
        
        public IItemSet BestItemSetForRigoursOf(IJourneyInfo journey)
        {
            return Static.gameData.items.BestItemSetForPurposeOnJourney(ItemPurpose.Health, journey);
        }
        
        
        
        
        /// <summary>
        /// Resolved through the static accessors on every use, so they reflect whatever map data
        /// and game are current.
        /// </summary>
        private static IMapData mapData => GameResources.Static.mapData;
        private IGame game => Game.Static.game;
        
        /// <summary>
        /// Falls back to 0 when no game exists.
        /// </summary>
        private int playthroughIndex => game?.numberOfCompletions ?? 0;
        
        
        
        private void Awake(){}
    }
}
