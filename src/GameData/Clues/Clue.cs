/*
 * Holds one clue about cities, journeys or market items and turns it into an English sentence for
 * a chosen speaking context. Factory methods or the JSON constructor fill the private fields, and
 * StatementInContext either returns fixed text or sends the clue type to one Content method. Each
 * Content method builds its phrasing from the TextFor helpers and the static road-type tables.
 * Word choices come from TweakElementFromArray and TweakIntegerBelow, which are seeded from the
 * clue's city and route rather than picked freely. The _generateCount field is reset at the start
 * of each statement so the sequence of seeds repeats for every generation.
 */
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Utils;

namespace GameData.Clues
{
  using GameResources.MapData;
  using GameResources.Items;

  /// <summary>
  /// Instances come only from the static factories or the JSON constructor, because the
  /// parameterless constructor is private; most factories need a non-null city, since the random
  /// helpers read city.name.
  /// </summary>
  public class Clue
  {
    /// <summary>
    /// Chooses which Content method StatementInContext uses when a clue has no fixed text; Story
    /// and CityFact clues are shown only through their fixed text.
    /// </summary>
    public enum ClueType
    {
      Story,
      DataCityUnavailableFeatures,
      DataCityMarketCanSellForGoodMoney,
      DataCityMarketPreciousItemAvailable,
      DataBestRouteToYIsViaX,
      CityFact,
      DataJourney,
      DataJourneyConnectsWithJourney,
      FinalClueType,
    }

    /// <summary>
    /// Controls tense, capitalisation, white colour tags around city names, and whether the origin
    /// city is named at all.
    /// </summary>
    public enum ClueContextType
    {
      UI,
      SpeechAboutCity,
      SpeechAboutTransport,
      InGame,
      SpeechFromPassepartout,
    }

    // Data for the 'fluff text' used in clues.
    static readonly ReadOnlyDictionary<string, System.Collections.ObjectModel.ReadOnlyCollection<string>> _roadTypeForTransportTypeDictionary;
    /// <summary>
    /// Maps a road type to extra travel verbs; rail and track map to empty lists, so their clues
    /// use only "travel".
    /// </summary>
    static readonly ReadOnlyDictionary<string, System.Collections.ObjectModel.ReadOnlyCollection<string>> _verbsForRoadTypeDictionary;
    /// <summary>
    /// Maps a road type to the preposition used before a named vehicle, such as "aboard" or "in".
    /// </summary>
    static readonly ReadOnlyDictionary<string, string> _prepsForRoadTypesDictionary;

    // Chance of showing the other market having the object where no profit margin is calculated.
    const float kProbabilityOfMoreHelpfulPreciousItemClue = 0.75f;

    // Chance of including a random caveat about a journey.
    const float kProbabilityOfIncludingACaveat = 0.4f;

    // Chance of a being a personal recollection rather than a more oblique reported recollection.
    const float kProbabilityOfPersonalClue = 0.35f;

    /// <summary>
    /// Set by the factories; CreateClueForJourneyConnectingWellWithPreviousJourney overwrites it
    /// after CreateClueForJourney has set DataJourney.
    /// </summary>
    ClueType _clueType;
    /// <summary>
    /// When non-empty, StatementInContext returns this text (or _retelling) and ignores the clue
    /// type.
    /// </summary>
    string _fixedText;
    /// <summary>
    /// Used in place of _fixedText only when Passepartout speaks, as reported speech.
    /// </summary>
    string _retelling;
    /// <summary>
    /// For journey clues this is the journey's start city, not its destination.
    /// </summary>
    ICityInfo _city;
    IJourneyInfo _journey;
    IJourneyInfo _incomingJourney;
    IItem _item;
    ICityInfo _viaCity;
    string _sourcePersonName;
    /// <summary>
    /// Counts TweakElementFromArray calls within one statement and becomes part of each seed, so
    /// successive choices differ but repeat on every regeneration.
    /// </summary>
    int _generateCount;

    public ClueType clueType { get { return _clueType; } }
    public ICityInfo city { get { return _city; } }
    public IJourneyInfo journey { get { return _journey; } }
    /// <summary>
    /// Returns an empty string for clues without a journey, so the seed string in
    /// TweakElementFromArray still builds.
    /// </summary>
    public string journeyRouteTitle { get { return journey != null ? journey.info.name : ""; } }
    public IJourneyInfo incomingJourney { get { return _incomingJourney; } }
    public IItem item { get { return _item; } }

    public string sourcePersonName
    {
      get { return _sourcePersonName; }
      set { _sourcePersonName = value; }
    }

    /// <summary>
    /// Not written by tokenOfData, so it is false on any clue rebuilt from JSON.
    /// </summary>
    public bool isNew { get; set; }

    /// <summary>
    /// City facts always qualify. A named DataJourney qualifies when TweakIntegerBelow(10) is 0 to
    /// 3, which is four of its ten possible values, because the limit is 3.5.
    /// </summary>
    public bool useSelfIntroingAnecdotalClue
    {
      get
      {
        return clueType == ClueType.CityFact ||
               (clueType == ClueType.DataJourney &&
                !journey.unspecificallyNamed &&
                TweakIntegerBelow(10) <= 3f + 0.5f);
      }
    }

    /// <summary>
    /// Gives the pair of cities the clue links: origin and premium market, origin and destination,
    /// or destination and via city. It returns null for other types, or when a precious-item clue
    /// has no item or no premium market.
    /// </summary>
    public List<ICityInfo> citiesOfClue
    {
      get
      {
        if (clueType == ClueType.DataCityMarketPreciousItemAvailable)
        {
          if (item != null)
          {
            // The premium city may equal the origin city here, unlike in
            // ContentForCitySellingPreciousItemClueInContext, which rejects that case.
            ICityInfo preciousItemCity = Static.markets.PremiumMarketForItemFromCity(item, city);
            if (preciousItemCity != null)
            {
              return new List<ICityInfo>(){city, preciousItemCity};
            }
          }
        }
        else if (clueType == ClueType.DataJourney ||
                 clueType == ClueType.DataJourneyConnectsWithJourney)
        {
          return new List<ICityInfo>(){city, journey.destinationCity};
        }
        else if (clueType == ClueType.DataBestRouteToYIsViaX)
        {
          return new List<ICityInfo>(){city, viaCity};
        }
        return null;
      }
    }

    /// <summary>
    /// Base factory that the other factories call first, before they add their type-specific
    /// fields.
    /// </summary>
    public static Clue CreateClueWithType(ClueType clueType, ICityInfo city)
    {
      return new Clue() {
        _clueType = clueType,
        _city = city,
      };
    }

    public static Clue CreateClueForCityReachableViaCity(ICityInfo city, ICityInfo viaCity)
    {
      Clue clue = CreateClueWithType(ClueType.DataBestRouteToYIsViaX, city);
      clue._viaCity = viaCity;
      return clue;
    }

    public static Clue CreateClueForJourney(IJourneyInfo journey)
    {
      Clue clue = CreateClueWithType(ClueType.DataJourney, journey.startCity);
      clue._journey = journey;
      return clue;
    }

    /// <summary>
    /// Builds a DataJourney clue first so the start city and journey are set, then changes the type
    /// and adds the feeding journey.
    /// </summary>
    public static Clue CreateClueForJourneyConnectingWellWithPreviousJourney(IJourneyInfo journey, IJourneyInfo incomingJourney)
    {
      Clue clue = CreateClueForJourney(journey);
      clue._clueType = ClueType.DataJourneyConnectsWithJourney;
      clue._incomingJourney = incomingJourney;
      return clue;
    }

    public static Clue CreateFactClueAboutCity(ICityInfo city, string fact, string retelling)
    {
      Clue clue = CreateClueWithType(ClueType.CityFact, city);
      clue._fixedText = fact;
      clue._retelling = retelling;
      return clue;
    }

    /// <summary>
    /// Stores the speaker and texts; with non-empty text this clue always reads as that text, and
    /// the journey only affects AppliesToJourney and seeding.
    /// </summary>
    public static Clue CreateStoryClueWithCityName(ICityInfo city, IJourneyInfo journey, string text, string speakerName, string reportedSpeech)
    {
      Clue clue = CreateClueWithType(ClueType.Story, city);
      clue._journey = journey;
      clue._sourcePersonName = speakerName;
      clue._fixedText = text;
      clue._retelling = reportedSpeech;
      return clue;
    }

    public static Clue CreateClueForPreciousItemAvailableItemAtCity(IItem item, ICityInfo valuableAtCity)
    {
      Clue clue = CreateClueWithType(ClueType.DataCityMarketPreciousItemAvailable, valuableAtCity);
      clue._item = item;
      return clue;
    }

    /// <summary>
    /// Writes linked objects as their names so the constructor below can look them up again in the
    /// map and item data. fixedText and sourcePersonName are written even when null, while
    /// retelling and the object names are written only when set.
    /// </summary>
    public JToken tokenOfData
    {
      get
      {
        JObject data = new JObject();
        data["clueType"] = JToken.FromObject(_clueType);
        data["fixedText"] = _fixedText;
        if (_retelling != null)
        {
          data["retelling"] = _retelling;
        }
        data["sourcePersonName"] = _sourcePersonName;
        if (this._city != null)
        {
          data["cityName"] = this.city.name;
        }
        if (this._viaCity != null)
        {
          data["viaCityName"] = this.viaCity.name;
        }
        if (this._journey != null)
        {
          data["journeyName"] = this.journey.name;
        }
        if (this._incomingJourney != null)
        {
          data["incomingJourneyName"] = this.incomingJourney.name;
        }
        if (this._item != null)
        {
          data["itemName"] = item.name;
        }
        return data;
      }
    }

    /// <summary>
    /// Restores a clue from tokenOfData output by looking each stored name up in the current map
    /// and item data, so those names must still exist there. _generateCount and isNew start at
    /// their defaults.
    /// </summary>
    public Clue(JToken data)
    {
      _clueType = data.ChildAsObject<ClueType>("clueType");
      _fixedText = data.ChildAsObject<string>("fixedText");
      _retelling = data.ChildAsObject<string>("retelling");
      _sourcePersonName = data.ChildAsObject<string>("sourcePersonName");
      if (data["cityName"] != null)
      {
        string cityName = data.ChildAsObject<string>("cityName");
        _city = mapData.cities[cityName];
      }
      if (data["viaCityName"] != null)
      {
        string viaCityName = data.ChildAsObject<string>("viaCityName");
        _viaCity = mapData.cities[viaCityName];
      }
      if (data["journeyName"] != null)
      {
        string journeyName = data.ChildAsObject<string>("journeyName");
        _journey = mapData.journeys[journeyName];
      }
      if (data["incomingJourneyName"] != null)
      {
        string incomingJourneyName = data.ChildAsObject<string>("incomingJourneyName");
        _incomingJourney = mapData.journeys[incomingJourneyName];
      }
      if (data["itemName"] != null)
      {
        string itemName = data.ChildAsObject<string>("itemName");
        _item = itemData.items[itemName];
      }
    }

    static IMapData mapData { get { return GameResources.Static.mapData; } }
    static GameResources.Items.IItemData itemData { get { return GameResources.Static.itemData; } }

    /// <summary>
    /// True only when the other clue has a journey and that journey matches this clue's journey or
    /// shares its journey set.
    /// </summary>
    public bool AppliesToSameJourneySetAsClue(Clue otherClue)
    {
      return otherClue.journey != null && AppliesToJourney(otherClue.journey);
    }

    /// <summary>
    /// Matches by reference, or by journey set; an empty or null set on this clue never matches, so
    /// clues without journeys match only identical references.
    /// </summary>
    public bool AppliesToJourney(IJourneyInfo journey)
    {
      return this.journey == journey ||
        (!string.IsNullOrEmpty(journeySet) && journeySet == journey.info.journeySet);
    }

    /// <summary>
    /// UI-context rendering, with the first character capitalised.
    /// </summary>
    public string text
    {
      get
      {
        return StatementInContext(ClueContextType.UI);
      }
    }

    /// <summary>
    /// Fixed text takes priority over generated text. For example, with fixed text "Paris has no
    /// bank" and no retelling, Passepartout says "paris has no bank". The result is then adjusted
    /// per context: UI capitalises the first letter, InGame adds a leading space so it can follow
    /// other text, and other contexts are returned unchanged.
    /// </summary>
    public string StatementInContext(ClueContextType context)
    {
      // Resetting the counter makes every call produce the same sequence of seed strings, and so
      // the same wording, for the same clue and context.
      _generateCount = 0;
      string statement = null;
      if (!_fixedText.IsNullOrEmpty())
      {
        if (context == ClueContextType.SpeechFromPassepartout)
        {
          if (_retelling != null)
          {
            statement = _retelling;
          }
          else
          {
            statement = _fixedText.ToLowerFirstCharacter();
          }
        }
        else
        {
          statement = _fixedText;
        }
      }
      else if (clueType == ClueType.DataCityUnavailableFeatures)
      {
        statement = ContentForCityLackingAmenityClueInContext(context);
      }
      else if (clueType == ClueType.DataCityMarketCanSellForGoodMoney)
      {
        statement = ContentForCitySellItemForMoneyInContext(context);
      }
      else if (clueType == ClueType.DataCityMarketPreciousItemAvailable)
      {
        statement = ContentForCitySellingPreciousItemClueInContext(context);
      }
      else if (clueType == ClueType.DataJourney)
      {
        statement = ContentForJourneyInContext(context);
      }
      else if (clueType == ClueType.DataJourneyConnectsWithJourney)
      {
        statement = ContentForJourneyConnectsWithJourneyInContext(context);
      }
      else if (clueType == ClueType.DataBestRouteToYIsViaX)
      {
        statement = ContentForCityReachableViaCityInContext(context);
      }
      if (context == ClueContextType.UI)
      {
        return statement.ToUpperFirstCharacter();
      }
      else if (context == ClueContextType.InGame)
      {
        return " " + statement;
      }
      else
      {
        return statement;
      }
    }

    /// <summary>
    /// Null when there is no journey; AppliesToJourney relies on this to skip set matching.
    /// </summary>
    string journeySet
    {
      get
      {
        if (journey == null)
        {
          return null;
        }
        return journey.info.journeySet;
      }
    }
    ICityInfo viaCity { get { return _viaCity; } }

    /// <summary>
    /// Speech about transport already names the vehicle, so this returns nothing there. Unnamed
    /// routes get "by" and named ones "by the".
    /// </summary>
    string TextFor_ByTheRoute(IJourneyInfo journey, ClueContextType context)
    {
      string journeyRouteTitle = journey.info.routeNameForUseInClues;
      if (context == ClueContextType.SpeechAboutTransport)
      {
        return "";
      }
      return (journey.unspecificallyNamed?"by" : "by the") + " " + journeyRouteTitle;
    }

    /// <summary>
    /// Same rule as TextFor_ByTheRoute, but named routes pick "via the", "by the" or "on the"
    /// through a seeded choice, which also advances _generateCount.
    /// </summary>
    string TextFor_AboardTheRoute(IJourneyInfo journey, ClueContextType context)
    {
      string journeyRouteTitle = journey.info.routeNameForUseInClues;
      if (context == ClueContextType.SpeechAboutTransport)
      {
        return "";
      }
      string preposition = (journey.unspecificallyNamed?"by" : TweakElementFromArray(new List<string>(){"via the", "by the", "on the"}));
      return " " + preposition + " " + journeyRouteTitle;
    }

    /// <summary>
    /// Speech contexts wrap the name in Unity rich-text white colour tags; UI and InGame get the
    /// plain name.
    /// </summary>
    string TextFor_City(ICityInfo city, ClueContextType context)
    {
      if (context == ClueContextType.SpeechAboutCity ||
          context == ClueContextType.SpeechAboutTransport ||
          context == ClueContextType.SpeechFromPassepartout)
      {
        return "<color=white>" + city.displayName + "</color>";
      }
      return city.displayName;
    }

    /// <summary>
    /// The UI omits the origin city, so UI sentences read without "from X".
    /// </summary>
    string TextFor_FromCity(ICityInfo city, ClueContextType context)
    {
      if (context == ClueContextType.UI)
      {
        return "";
      }
      return " from " + TextFor_City(city, context);
    }

    /// <summary>
    /// Empty in the UI context; otherwise it has a leading space so it can join the end of a phrase
    /// directly.
    /// </summary>
    string TextFor_InCity(ICityInfo city, ClueContextType context)
    {
      if (context == ClueContextType.UI)
      {
        return "";
      }
      return " in " + TextFor_City(city, context);
    }

    /// <summary>
    /// Highlights the other city in every context except InGame, including the UI.
    /// </summary>
    string TextFor_SecondCity(ICityInfo city, ClueContextType context)
    {
      if (context == ClueContextType.InGame)
      {
        return city.displayName;
      }
      return "<color=white>" + city.displayName + "</color>";
    }

    /// <summary>
    /// Collects each missing amenity among market, bank and hotel. A single one picks one of five
    /// phrasings, such as "there is no bank in X."; two or three are joined with " nor " into one
    /// "there is neither" sentence.
    /// </summary>
    string ContentForCityLackingAmenityClueInContext(ClueContextType context)
    {
      List<string> amenities = new List<string>();
      if (!city.hasMarket)
      {
        amenities.Add("market");
      }
      if (!city.hasBank)
      {
        amenities.Add("bank");
      }
      if (!city.hasHotel)
        {
          amenities.Add("hotel");
      }
      string statement;
      if (amenities.Count == 1)
      {
        statement = string.Format(TweakElementFromArray(
          new List<string>(){
            "there is no {0}{1}."
            ,"the last {0}{1} has closed."
            ,"the only {0}{1} has gone bankrupt."
            ,"there isn't a {0} to be found{1}."
            ,"no {0}s exist{1}."
          })
        ,amenities[0]
        ,TextFor_InCity(city, context));
      }
      else
      {
        string amenitiesList = TextGen.Lists.ListStringsFrom(amenities.ToArray(), "{0}", " nor ", TextGen.Capitalise.No);
        statement = string.Format(TweakElementFromArray(
          new List<string>(){
            "there is neither {0}{1}."
          })
          ,amenitiesList
          ,TextFor_InCity(city, context));
      }
      return statement;
    }

    /// <summary>
    /// Searches every road type's vehicle list and returns the first that contains the transport
    /// type, or null when it is unlisted.
    /// </summary>
    string RoadTypeForTransportType(string transport)
    {
      foreach (KeyValuePair<string, System.Collections.ObjectModel.ReadOnlyCollection<string>> kv in _roadTypeForTransportTypeDictionary)
      {
        string roadType = kv.Key;
        System.Collections.ObjectModel.ReadOnlyCollection<string> vehicles = kv.Value;
        if (vehicles.Contains(transport))
        {
          return roadType;
        }
      }
      return null;
    }

    /// <summary>
    /// Always starts with "travel", so the list is never empty; for example "air" gives travel and
    /// fly.
    /// </summary>
    List<string> VerbsForRoadType(string roadType)
    {
      List<string> verbs = new List<string>(){"travel"};
      if (roadType != null)
      {
        var roadTypeVerbs = _verbsForRoadTypeDictionary.GetOrDefault(roadType);
        if (roadTypeVerbs != null)
        {
          verbs.AddRange(roadTypeVerbs);
        }
      }
      return verbs;
    }

    /// <summary>
    /// Falls back to "by" for unknown or null road types.
    /// </summary>
    string PrepositionRequiringArticleForRoadType(string roadType)
    {
      if (roadType != null)
      {
        var preposition = _prepsForRoadTypesDictionary.GetOrDefault(roadType);
        if (preposition != null)
        {
          return preposition;
        }
      }
      return "by";
    }

    /// <summary>
    /// TweakIntegerBelow(3) returning 0 picks the "one can sell" form; 1 or 2 picks a "there is a
    /// market for" form. InGame switches to past tense.
    /// </summary>
    string ContentForCitySellItemForMoneyInContext(ClueContextType context)
    {
      string itemName = item.clueDisplayName;
      string forCity = TextFor_InCity(city, context);
      string statement;
      if (TweakIntegerBelow(3) == 0)
      {
        string would = context == ClueContextType.InGame ? "could" : "can";
        string tradeVerb = TweakElementFromArray(new List<string>(){"sell", "trade"});
        string priceSuffix = TweakElementFromArray(new List<string>(){"for a decent price", "for a handsome sum", "profitably"});
        statement = "one " + would + " " + tradeVerb + " " + itemName + " " + priceSuffix + forCity + ".";
      }
      else
      {
        string were = context == ClueContextType.InGame ? "was" : "is";
        string wereStatement = TweakElementFromArray(new List<string>(){
          "a good market for"
          ,"a healthy market for"
          ,"a profitable trade in"
          ,"something of a shortage of"
          ,"a good price to be had for"
          ,"money to be made selling"
          ,"a market for"
          ,"a demand for"
        });
        statement = "there " + were + " " + wereStatement + " " + itemName + forCity + ".";
      }
      return statement;
    }

    /// <summary>
    /// When a different city pays a premium, the clue names both cities; otherwise it gives a vague
    /// line about buyers. TweakIntegerBelow(100) from 0 to 74 (below 75) picks the fuller buy-here,
    /// sell-there sentence, and 75 to 99 picks the buyers' sentence.
    /// </summary>
    string ContentForCitySellingPreciousItemClueInContext(ClueContextType context)
    {
      string would = context == ClueContextType.InGame ? "could" : "can";
      string statement;
      // Comes from the game data's markets here, while citiesOfClue uses Static.markets for the
      // same lookup.
      ICityInfo priceCitySuggestion = gameData.markets.PremiumMarketForItemFromCity(item, city);
      if (priceCitySuggestion != null && priceCitySuggestion != city)
      {
        if (TweakIntegerBelow(100) < 100f * kProbabilityOfMoreHelpfulPreciousItemClue)
        {
          string exceedingPriceDescription;
          MoneyValue salePrice = gameData.markets.SalePriceOfItemInCity(item, priceCitySuggestion);
          // The sale price in the premium city, truncated to whole pounds.
          int salePricePounds = (int)salePrice.pounds;
          // Turns the truncated price into a wording, for example 320 pounds becomes "over three
          // hundred pounds" and 230 becomes "over two hundred pounds".
          if (salePricePounds < 100)
          {
            exceedingPriceDescription = "almost a hundred pounds";
          }
          else if (salePricePounds == 100)
          {
            exceedingPriceDescription = "a hundred pounds";
          }
          else if (salePricePounds < 160)
          {
            exceedingPriceDescription = "over a hundred pounds";
          }
          else if (salePricePounds > 400)
          {
            exceedingPriceDescription = "over three hundred pounds";
          }
          else if (salePricePounds > 350)
          {
            exceedingPriceDescription = "over three hundred and fifty pounds";
          }
          else if (salePricePounds > 300)
          {
            exceedingPriceDescription = "over three hundred pounds";
          }
          else if (salePricePounds > 250)
          {
            exceedingPriceDescription = "over two hundred and fifty pounds";
          }
          else if (salePricePounds > 200)
          {
            exceedingPriceDescription = "over two hundred pounds";
          }
          else if (salePricePounds > 150)
          {
            exceedingPriceDescription = "over a hundred and fifty pounds";
          }
          else
          {
            exceedingPriceDescription = "worth an incalculable ammount";
          }
          // The choice is driven by the price gap between the premium city and the origin, in
          // pence, against a scale of a thousand pounds in pence.
          string suffix = TextGen.Lists.PickFromList(
            new string[]
            {
              ", valuable",
              " worth " + exceedingPriceDescription,
              " you can sell for profit",
              ": extremely valuable",
              " worth a huge amount",
              " that will sell for a fortune",
            },
            (int)(gameData.markets.SalePriceOfItemInCity(item, priceCitySuggestion) -
              gameData.markets.SalePriceOfItemInCity(item, city)).pence,
            1000*MoneyValue.pencePerPound
          );
          List<string> verbs = new List<string>{"buy", "pick up", "obtain", "purchase"};
          // Uses TweakIntegerBelow rather than TweakElementFromArray, so this choice depends only
          // on the city name and does not advance _generateCount.
          string buyVerb = verbs[TweakIntegerBelow(verbs.Count)];
          statement =
            "you " + would + " " +
            buyVerb + " " +
            item.clueDisplayName + TextFor_InCity(city, context) + suffix + " in " +
            TextFor_SecondCity(priceCitySuggestion, context) + ".";
        }
        else
        {
          List<string> buyers = new List<string>{"buyers", "collectors", "merchants", "traders"};
          string theBuyers = TweakElementFromArray(buyers);
          // Driven by the same pence price gap as the suffix in the other branch.
          string wantPriceStatement = TextGen.Lists.PickFromList(
            new string[]
            {
              "over the odds",
              "considerable amounts",
              "far more than they should",
              "very well indeed",
              "extremely well",
              "a huge amount",
              "extraordinary prices",
              "fabulous sums",
              "a King's ransom",
              "fantastic amounts",
            },
            (int)(gameData.markets.SalePriceOfItemInCity(item, priceCitySuggestion) -
              gameData.markets.SalePriceOfItemInCity(item, city)).pence,
            1000*MoneyValue.pencePerPound
          );
          statement =
            theBuyers + " in " + priceCitySuggestion.displayName +
            " will pay " + wantPriceStatement + " for " + item.clueDisplayName + " from " + TextFor_SecondCity(city, context) + ".";
        }
      }
      else
      {
        statement =
          "some buyers will pay well for " + item.clueDisplayName + " from " + TextFor_SecondCity(city, context) + ".";
      }
      return statement;
    }

    /// <summary>
    /// Builds many candidate sentences for the journey and picks one through a seeded choice,
    /// sometimes adding a caveat. Named routes take "the" and unnamed ones "a" or "an". For unnamed
    /// routes the route title stands alone as the vehicle, for example "by camel".
    /// </summary>
    string ContentForJourneyInContext(ClueContextType context)
    {
      string would = context == ClueContextType.InGame ? "could" : "can";
      string were = context == ClueContextType.InGame ? "was" : "is";
      string journeyRouteTitle = journey.info.routeNameForUseInClues;
      string roadType = RoadTypeForTransportType(journey.info.transportType);
      string articleBefore = journey.unspecificallyNamed ? "a" : "the";
      string departureText = TextFor_City(city, context);
      string fromDepartureText = TextFor_FromCity(city, context);
      string destinationText = TextFor_SecondCity(journey.destinationCity, context);
      string toDestinationText = "to " + destinationText;
      // Indexing the first character assumes the route name is not empty.
      if (journeyRouteTitle[0].CharacterIsAVowel() && journey.unspecificallyNamed)
      {
        articleBefore = "an";
      }
      string articleDescriptionNamed = articleBefore + " " + journeyRouteTitle;
      string articleDescriptionVehichle = journey.unspecificallyNamed ? journeyRouteTitle : articleDescriptionNamed;
      List<string> verbs = VerbsForRoadType(roadType);
      string preposition = PrepositionRequiringArticleForRoadType(roadType);
      // Unnamed routes always use "by"; named ones use the road type's preposition, for example
      // "aboard the Orient Express".
      string fullPreposition = (journey.unspecificallyNamed ? "by" : preposition) + " " + articleDescriptionVehichle;
      List<string> statements = new List<string>();
      MoneyValue ticketCost = Static.journeyData.CostOfTicketForJourney(journey);
      // Fares over a thousand pounds force the caveat section even when the random check fails.
      bool exceeds1000 = ticketCost > MoneyValue.ForPounds(1000);
      // In speech about transport the listener already knows the vehicle type, so some sentences
      // below leave it out.
      bool fromCityAppliedToTranportType = context == ClueContextType.SpeechAboutTransport && journey.unspecificallyNamed;

      // Personal-account clues return here and never get a caveat.
      if (useSelfIntroingAnecdotalClue)
      {
        // A personal account.
        string recounter;
        if (context == ClueContextType.SpeechFromPassepartout)
        {
          recounter = TweakElementFromArray(new List<string>(){"I heard of someone who", "I was told of someone who", "I've heard about someone who"});
        }
        else if (context == ClueContextType.InGame)
        {
          recounter = TweakElementFromArray(new List<string>(){"a brother", "a sister", "an aunt", "an uncle", "a friend", "an acquaintance", "a confidant"});
        }
        else
        {
          recounter = TweakElementFromArray(new List<string>(){"my brother", "my father", "my mother", "my aunt", "my uncle", "my childhood sweetheart", "my friend", "I had a friend who", "I met a man who", "I met a woman who", "I knew a man who", "I knew a woman who"});
        }
        string recounterBuildFacet = TweakElementFromArray(new List<string>(){"helped to build", "designed parts for", "once took", "always wanted to take", "used to talk about", "saw the opening of"});
        statements.Add(
          recounter + " " +
          recounterBuildFacet + " " +
          articleDescriptionNamed + fromDepartureText + " " + toDestinationText);
        string recounterKnows = TweakElementFromArray(new List<string>(){"used to work", "always wanted to travel", "had a wonderful time", "had quite an adventure", "had a friend who worked", "had a friend who helped to build", "was in an accident"});
        statements.Add(
          recounter + " " +
          recounterKnows + " " +
          preposition + " " +
          articleDescriptionNamed + fromDepartureText + " " + toDestinationText);
        string recounterPresenceFacet = TweakElementFromArray(new List<string>(){"lived in", "worked in", "was on holiday in", "visited", "was stranded in", "was in", "stayed in"});
        string recounterTimeFacet = TweakElementFromArray(new List<string>(){"when", "in the year", "back when", "on the day", "just before", "just after", "a year before", "long before", "after"});
        string recounterEvent = TweakElementFromArray(new List<string>(){"opened", "suffered a fire", "doubled its fare", "went missing", "became popular", "was hijacked", "was attacked", "started taking passengers"});
        statements.Add(string.Join(" ", new string[]{
          recounter,
          recounterPresenceFacet,
          departureText,
          recounterTimeFacet,
          articleDescriptionNamed,
          toDestinationText,
          recounterEvent,
        }));
        // All three personal sentences share one recounter phrase, and only one sentence is
        // returned.
        return TweakElementFromArray(statements) + ".";
      }

      statements.Add(string.Format ("{0} {1} linked {2} {3}"
        ,departureText
        ,were
        ,toDestinationText
        ,fullPreposition));
      // The "connected by rail" style sentence is added only when the transport type has a known
      // road type.
      if (roadType != null)
      {
        statements.Add(string.Format ("{0} {1} connected {2} by {3}"
          ,departureText
          ,were
          ,toDestinationText
          ,roadType));
      }
      statements.Add(string.Format ("{0} {1} be reached{2} {3}"
        ,destinationText
        ,would
        ,fromDepartureText
        ,fullPreposition));
      statements.Add(string.Format ("you {0} get {1}{2}, {3}"
        ,would
        ,toDestinationText
        ,fromDepartureText
        ,fullPreposition));
      // Each verb adds two sentences, so road types with more verbs weigh more in the final pick.
      foreach (string verb in verbs)
      {
        statements.Add(string.Format("one {0} {1} {2}{3} {4}"
        ,would
        ,verb
        ,fullPreposition
        ,fromDepartureText
        ,toDestinationText));
        if (fromCityAppliedToTranportType)
        {
          statements.Add(string.Format ("one {0} {1}{2} {3}"
                ,would
                ,verb
                ,fromDepartureText
                ,toDestinationText));
        }
        else
        {
          statements.Add(string.Format ("one {0} {1} {2} {3}{4} {5}"
                ,would
                ,verb
                ,preposition
                ,articleDescriptionNamed
                ,fromDepartureText
                ,toDestinationText));
        }
      }
      // Frequency sentences are added only for unnamed routes. A value equal to the days in a week
      // reads "daily", 1 "weekly" and 2 "twice weekly"; other values of 4 or more read "regular",
      // and 0 or 3 read "irregular".
      if (journey.unspecificallyNamed)
      {
        string repeatedness;
        int departuresPerWeek = journey.info.departuresPerWeek;
        if (departuresPerWeek == Constants.daysPerWeek)
        {
          repeatedness = "daily";
        }
        else if (departuresPerWeek == 1)
        {
          repeatedness = "weekly";
        }
        else if (departuresPerWeek == 2)
        {
          repeatedness = "twice weekly";
        }
        else if (departuresPerWeek >= 4)
        {
          repeatedness = "regular";
        }
        else
        {
          repeatedness = "irregular";
        }
        if (fromCityAppliedToTranportType)
        {
          statements.Add(string.Format("there {0} a {1} service{2} {3}"
            ,were
            ,repeatedness
            ,fromDepartureText
            ,toDestinationText));
        }
        else
        {
          statements.Add(string.Format("there {0} a {1} {2} service{3} {4}"
            ,were
            ,repeatedness
            ,journeyRouteTitle
            ,fromDepartureText
            ,toDestinationText));
        }
        if (roadType != null)
        {
          statements.Add(string.Format ("there {0} a {1} service by {2}{3} {4}"
            ,were
            ,repeatedness
            ,roadType
            ,fromDepartureText
            ,toDestinationText));
        }
      }
      // TweakIntegerBelow(10) from 0 to 4 passes the check, which is five of its ten values.
      if (TweakIntegerBelow(10) <= kProbabilityOfIncludingACaveat*10 || exceeds1000)
      {
        List<string> caveats = new List<string>();
        // UI and InGame join the caveat into the same sentence; speech contexts start a new
        // sentence.
        string butConncetor = context == ClueContextType.UI || context == ClueContextType.InGame ? ", but" : ". But";
        string andConnector = context == ClueContextType.UI || context == ClueContextType.InGame ? ", and" : ". And";
        string were2 = context == ClueContextType.InGame ? "that there was" : "there's";
        string was = context == ClueContextType.InGame ? "that it was" : "it's";
        // Only the first matching journey trait adds a caveat. If none match, caveats stays empty,
        // the picked caveat is "", and the sentence ends with a plain full stop.
        if (journey.isExpensive)
        {
          string priceStatement;
          if (exceeds1000)
          {
            // These different ranges are designed to have a distinct flavour.
            int pounds = (int)ticketCost.pounds;
            int thousandsOfPounds = pounds / 1000;
            string prefix = "";
            string suffix = "";
            // Rounds by the remainder above whole thousands: 2250 pounds gives "over" with 2, 2800
            // gives "nearly" with 3, and 2500 gives "about" 2 with "five hundred" added.
            if (pounds % 1000 <= 300)
            {
              prefix = "over";
            }
            else if (pounds % 1000 >= 700)
            {
              prefix = "nearly";
              thousandsOfPounds++;
            }
            else
            {
              prefix = "about";
              suffix = "five hundred ";
            }
            string poundsWord = thousandsOfPounds.WordFromValue();
            priceStatement = prefix + " " + poundsWord + " thousand " + suffix + "pounds";
          }
          else
          {
            priceStatement = TweakElementFromArray(new List<string>(){"expensive","very high","extortionate","well beyond most travellers","worth saving up for","prohibitive"});
          }
          caveats.Add(string.Format(
            "{0} the fare {1} {2}"
            ,butConncetor
            ,were
            ,priceStatement
          ));
        }
        else if (journey.isRoughGoing)
        {
          caveats.Add(string.Format(
            "{0} the journey {1} a tiring one"
            ,butConncetor
            ,were
          ));
        }
        else if (journey.hasLimitedLuggage)
        {
          caveats.Add(string.Format(
            "{0} {1} not much room for luggage"
            ,butConncetor
            ,were2
          ));
        }
        else if (journey.isSlow)
        {
          caveats.Add(string.Format(
            "{0} {1} slow going"
            ,butConncetor
            ,was
          ));
        }
        else if (journey.isFast)
        {
          List<string> speedDescriptions = new List<string>(){"fast","a rapid connection","a high-speed journey","quick","efficient"};
          caveats.Add(string.Format(
            "{0} {1} {2}"
            ,andConnector
            ,was
            ,TweakElementFromArray(speedDescriptions)
          ));
        }
        else if (journey.isCheap)
        {
          // A zero fare reads "free" rather than "cheap".
          if (journey.info.cost == MoneyValue.zero)
          {
            caveats.Add(string.Format(
              "{0} {1} free"
              ,andConnector
              ,was
            ));
          }
          else
          {
            caveats.Add(string.Format(
              "{0} {1} cheap"
              ,andConnector
              ,was
            ));
          }
        }
        return TweakElementFromArray(statements) +
          TweakElementFromArray(caveats) + ".";
      }
      return TweakElementFromArray(statements) + ".";
    }

    /// <summary>
    /// Names the feeding journey and its origin, then the connecting journey to the destination,
    /// adding the road type when it is known. For example: "the X from A connects in B with the
    /// rail route to C."
    /// </summary>
    string ContentForJourneyConnectsWithJourneyInContext(ClueContextType context)
    {
      string destinationText = TextFor_SecondCity(journey.destinationCity, context);
      // Always uses "the" before the incoming route's name, whether that route is named or not.
      string incomingJourneyText = "the " + incomingJourney.info.routeNameForUseInClues + " from " + TextFor_City(incomingJourney.startCity, context);
      string departureText = TextFor_InCity(city, context);
      string roadType = RoadTypeForTransportType(journey.info.transportType);
      string explaination = TweakElementFromArray(new List<string>(){"route", "journey"});
      string statement;

      if (roadType != null)
      {
        statement = string.Format("{0} connects{1} with the {2} {3} to {4}."
                                ,incomingJourneyText
                                ,departureText
                                ,roadType
                                ,explaination
                                ,destinationText);
      }
      else
      {
        statement = string.Format("{0} connects{1} with the {2} to {3}."
                                ,incomingJourneyText
                                ,departureText
                                ,explaination
                                ,destinationText);
      }
      return statement;
    }

    /// <summary>
    /// Here city is the destination and viaCity the stop on the best route. " from here" is added
    /// only when a city or transport speaker is talking.
    /// </summary>
    string ContentForCityReachableViaCityInContext(ClueContextType context)
    {
      string adjective = TweakElementFromArray( new List<string>(){"fastest", "quickest", "most efficient"});
      string destinationText = TextFor_City(city, context);
      string departureText = context == ClueContextType.SpeechAboutCity || context == ClueContextType.SpeechAboutTransport ? " from here" : "";
      string preposition = TweakElementFromArray( new List<string>(){"via", "through", "to go via"});
      string destinationViaText = TextFor_SecondCity(viaCity, context);

      return string.Format("the {0} way to {1}{2} is {3} {4}.", adjective, destinationText, departureText, preposition, destinationViaText);
    }

    /// <summary>
    /// Scales the tweak value for the city name by maxBelow, truncates it, and clamps it to
    /// maxBelow-1, so the result never reaches maxBelow. Its only inputs are the limit and the city
    /// name, so calls with the same limit for the same city return the same value.
    /// </summary>
    int TweakIntegerBelow(int maxBelow)
    {
      return Mathf.Min((int)(maxBelow * Static.random.TweakValueForString(this.city.name)), maxBelow-1);
    }

    /// <summary>
    /// Returns "" for a null or empty list, but still advances the counter first, so later seeds
    /// shift anyway.
    /// </summary>
    string TweakElementFromArray(List<string> array)
    {
      _generateCount++;
      if (array == null || array.Count == 0)
      {
        return "";
      }
      // The seed mixes the call count, city name, route title and clue type, so two clues
      // differing in any of these can word things differently.
      string combindedSeed = _generateCount.WordFromValue() + this.city.name + this.journeyRouteTitle + ((int)this.clueType).WordFromValue();
      return Static.random.TweakElementFromArrayWithSeedString(array.AsReadOnly(), combindedSeed);
    }

    IGameData gameData { get { return Static.gameData; } }

    /// <summary>
    /// Private, so outside code must use the factories or the JSON constructor.
    /// </summary>
    Clue() { }

    /// <summary>
    /// Fills the three fluff-text tables once. They all use the same road-type keys, so every road
    /// type found by RoadTypeForTransportType also has verbs and a preposition.
    /// </summary>
    static Clue()
    {
      // Each transport type should appear under one road type only, because
      // RoadTypeForTransportType returns the first match.
      _roadTypeForTransportTypeDictionary = new Dictionary<string, System.Collections.ObjectModel.ReadOnlyCollection<string>>
      {
        {"rail", new List<string>{
            "OrientExpress"
            ,"HorseTrain"
            ,"TrainWithFins"
            ,"EuropeanTrain"
            ,"CoastalTrain"
            ,"RussianFreightTrain"
            ,"TransManchurian"
            ,"AmericanTrain"
            ,"TransSiberian"
          }.AsReadOnly()}
        ,{"track", new List<string>{
            "AgraCity"
          }.AsReadOnly()}
        ,{"air", new List<string>{
            "PirateAirship"
            ,"PassengerAirship"
            ,"GheyikAirship"
            ,"AtmoticAirship"
            ,"Shabameli"
            ,"HotAirBalloon"
            ,"Zannimoto"
            ,"Anhinga"
            ,"Gyrocopter"
            ,"TorresQuevedoAirship"
            ,"HoverShip"
          }.AsReadOnly()}
        ,{"boat", new List<string>{
            "LargeSteamer"
            ,"SteamPaddleBoat"
            ,"Ferry"
            ,"Hydrofoil"
            ,"SailBoat"
            ,"SteamYacht"
            ,"FishingBoat"
            ,"Submersible"
            ,"MotorCanoe"
            ,"SteamBarge"
          }.AsReadOnly()}
        ,{"road", new List<string>{
            "BozekCar"
            ,"TrevithickCarriage"
            ,"Phaeton"
            ,"ElectricCar"
            ,"GardenerSerpolletCar"
            ,"Caleche"
            ,"Palanquin"
            ,"Chinthe"
          }.AsReadOnly()}
        ,{"desert road", new List<string>{
            "HoverCar"
          }.AsReadOnly()}
        ,{"trail", new List<string>{
            "Horses"
            ,"Camels"
            ,"Elephant"
            ,"Jaziba"
            ,"Ghazal"
            ,"DonkeyCart"
            ,"Walker"
            ,"SteamBicycle"
          }.AsReadOnly()}
      }.AsReadOnly();
      _verbsForRoadTypeDictionary = new Dictionary<string, System.Collections.ObjectModel.ReadOnlyCollection<string>>
      {
        {"rail", new List<string>().AsReadOnly()}
        ,{"track", new List<string>().AsReadOnly()}
        ,{"air", new List<string> {"fly"}.AsReadOnly()}
        ,{"boat", new List<string> {"sail"}.AsReadOnly()}
        ,{"road", new List<string> {"drive"}.AsReadOnly()}
        ,{"desert road", new List<string> {"drive"}.AsReadOnly()}
        ,{"trail", new List<string> {"ride"}.AsReadOnly()}
      }.AsReadOnly();
      // Road and desert-road vehicles use "in" and trail animals "by"; every other road type uses
      // "aboard".
      _prepsForRoadTypesDictionary = new Dictionary<string, string>
      {
        {"rail", "aboard"}
        ,{"track", "aboard"}
        ,{"air", "aboard"}
        ,{"boat", "aboard"}
        ,{"road", "in"}
        ,{"desert road", "in"}
        ,{"trail", "by"}
      }.AsReadOnly();
    }
  }
}
