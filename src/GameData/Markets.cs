/*
 * Builds every city's market stock from the game random seed, both once map data has loaded and
 * again whenever the seed index changes, and prices items city by city. CreateGameMarkets places
 * precious items at hard-coded purchase markets and builds a shuffled retail pool weighted by item
 * type. It then fills cities from west to east within count and slot limits. Precious and story
 * items record a purchase city, from which SaleMarketForItem later picks a premium sale market
 * further east and caches it. MarketPriceOfItemInCity combines premium status, stock and seeded
 * per-name tweaks into a price multiplier.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;
using Game.Player;
using GameResources.MapData;
using GameResources.Items;

namespace GameData {

public class Markets : MonoBehaviour, IMarkets
{
  public IMapDataContainer _mapData;
	public IItemDataContainer _itemData;
  private EventHandler<DynamicEvent.Args> _GameRandomSeedIndexChangedHandler;

  private const int KMaxNumberOfSlotsInMarket = 10;
  private const int kLondonBonusBoost = 0;

  private const float kProbabiltyOfIncludingLocationSpecificValuable = 0.8f;
  private const float kProbabilityOfNoSuitcases = 0.2f;
  /// <summary>
  /// The minimum and maximum number of items in a market.
  /// </summary>
  private readonly int[] kNumberOfItemsForSale = { 3, 6 };
  private readonly float[] kSalePriceMultiplierRange = { 0.75f, 0.95f };
  private readonly MoneyValue[] kSuitcasePriceRange = { MoneyValue.ForPounds(5), MoneyValue.ForPounds(20) };
  /// <summary>
  /// Indexed by (int)item.type. A zero entry gives that type no copies in the retail pool.
  /// </summary>
  private readonly float[] kRarityMultiplier = {1.8f, 0f, 0f, 0.8f, 0.8f, 1f};
  private const int kMaxSalePriceInPounds = 9500;

  /// <summary>
  /// Holds an item's purchase city only until its sale market is computed; after that the entry is
  /// set to null.
  /// </summary>
  private Dictionary<IItem, ICityInfo> _purchaseCityForComputingSaleMarket = new Dictionary<IItem, ICityInfo>();
  private Dictionary<IItem, ICityInfo> _saleMarketForItem = new Dictionary<IItem, ICityInfo>();

  private Dictionary<ICityInfo, ReadOnlyCollection<IItem>> _marketsByCity;
  private Task _asyncLoadTask;

  public bool hasFinishedLoading
  { get
    { return _asyncLoadTask != null && _asyncLoadTask.IsCompleted;
    }
  }

  public Task asyncLoadTask
  { get
    { return _asyncLoadTask;
    }
  }

  public IMapData mapData
  { get
    { return _mapData.Result; }
    set
    { _mapData.Result = value;
    }
  }

	public IItemData itemData
	{ get
		{ return _itemData.Result; }
		set
		{ _itemData.Result = value; }
	}

  public Utils.ReadOnlyDictionary<ICityInfo, ReadOnlyCollection<IItem>> marketsByCity
{ get
		{ return _marketsByCity.AsReadOnly(); }
	}

	public ICityInfo PurchaseCityForComputingSaleMarket(IItem item)
  { return _purchaseCityForComputingSaleMarket.GetOrDefault(item);
  }

  /// <summary>
  /// Computes the sale market lazily and caches it. Nulling the purchase entry makes later calls
  /// use the cache only. Items with neither entry get the default value.
  /// </summary>
  public ICityInfo SaleMarketForItem(IItem item)
  {
    var saleMarket = _saleMarketForItem.GetOrDefault(item);
    var purchaseMarket = PurchaseCityForComputingSaleMarket(item);
    if (saleMarket == null && purchaseMarket != null)
    { saleMarket = SaleMarketForItemFromPurchaseCity(item, purchaseMarket);
      _saleMarketForItem[item] = saleMarket;
      _purchaseCityForComputingSaleMarket[item] = null;
    }
    return saleMarket;
  }

	/// <summary>
	/// London never sells suitcases and Paris always does. Other cities sell them when the seeded
	/// tweak of their display name exceeds 0.2.
	/// </summary>
	public bool SuitcasesForSaleInMarket(ICityInfo city)
	{
		if (city.isLondon) return false;
		if (city.name == "Paris") return true;
		return Static.random.TweakValueForString(city.displayName) > kProbabilityOfNoSuitcases;
	}

	public MoneyValue PriceOfSuitcaseInMarket(ICityInfo city)
	{
		// The interpolation uses the continent's tweak, so every city on one continent gets the
		// same price, between £5 and £20 before rounding.
		return SupportingMaths.RoundToMeaningfulPrice(MoneyValue.Lerp(kSuitcasePriceRange[0], kSuitcasePriceRange[1], Static.random.TweakValueForString(city.continent)));
	}

  /// <summary>
  /// Gives the price of one unit, reduced by a city factor of 0.75 to 0.95 and by a factor that
  /// falls from 1 to 0.75 further east. Example: a market price of £100, baseQuantity 2 and factors
  /// 0.9 and 0.8 give 100 / 2 × 0.9 × 0.8 = £36 before rounding.
  /// </summary>
  public MoneyValue SalePriceOfItemInCity(IItem item, ICityInfo city)
  {
    float itemPriceMultipler = Mathf.Lerp(kSalePriceMultiplierRange[0], kSalePriceMultiplierRange[1], Static.random.TweakValueForString(city.displayName));
    float cityPriceMultipler = Mathf.Lerp(1, 0.75f, city.distanceEastOfLondon);
    return SupportingMaths.RoundToMeaningfulPrice(MarketPriceOfItemInCity(item, city, true) / (long)item.stats.baseQuantity * itemPriceMultipler * cityPriceMultipler);
  }

  /// <summary>
  /// Returns zero when there is no market, in London, or for a free item. When buying, the result
  /// is -1 pounds if the item is not stocked here, if this is its premium market, or if it is a
  /// story item. Otherwise one of three multipliers is applied, and the result is capped at £9500.
  /// </summary>
  public MoneyValue MarketPriceOfItemInCity(IItem item, ICityInfo currentLocation, bool selling)
  {
		MoneyValue itemPrice = item.stats.basePrice;
		if (currentLocation==null || currentLocation.hasMarket==false || currentLocation.isLondon || itemPrice==MoneyValue.zero) return MoneyValue.zero;
    float multiplier = 1.0f;
    bool buying = !selling;
		// Scans every market's stock on each call.
		bool isAvailableAtMarket = MarketsArrayFor(item).Contains(currentLocation);
		bool isPremiumMarket = (SaleMarketForItem(item) == currentLocation);
    // Seeded by the item and city names, so a given pair always gets the same rarity.
    float rarity = Static.random.TweakValueForString(item.name + currentLocation.name);
		// Where we're buying and it's not available, we cannot buy it
		if (buying && (isAvailableAtMarket==false || isPremiumMarket==true || item.type == ItemType.Story)) return MoneyValue.ForPounds(-1);
		
		// Precious items
		if (isPremiumMarket == true)
  	{
			// The premium market multiplies the base price by 50 to 90.
			multiplier = Mathf.Lerp(50.0f, 90.0f, (rarity + Static.random.TweakValueForString(item.description))/2.0f);
		}
		else if (isAvailableAtMarket==true && isPremiumMarket==false)
		{
			// In a stocked market, the distance east is shifted by up to ±0.25 according to
			// rarity, then mapped to a multiplier of 0.8 to 4. Selling a timetable stays at 1.
			float distanceEast = Mathf.Clamp(currentLocation.distanceEastOfLondon + (rarity - 0.5f)/2.0f, 0, 1.0f);
			if (selling==true && item.type == ItemType.Timetable) multiplier = 1.0f;
			else multiplier = Mathf.Lerp(0.8f, 4.0f, distanceEast);
		}
		
		// Market items
		else
		{
      // Cheaper items get a larger factor. Example: a base of £100 gives 100^0.46 ≈ 8.32, so the
      // factor is 31 / 8.32 ≈ 3.73.
      float baseCostFactor = (31.0f / Mathf.Pow(itemPrice.poundsFloat, 0.46f));
			if (item.type != ItemType.Trading)
			{
        // Non-trading items have their rarity scaled to at most 0.65 before the despatch check and
        // the remap below.
        rarity *= 0.65f;
				if ((item.type == ItemType.Despatch) && (rarity >= 0.5f))
					baseCostFactor *= 2.2f;
			}
			else
      {
				baseCostFactor *= 1.5f;
				if (rarity > 0.6)
					baseCostFactor *= 2.2f;
			}
      // Remaps rarity piecewise: below 0.15 becomes 0, 0.15 to 0.3 becomes 0.05 to 0.1, 0.3 to 0.5
      // becomes 0.3 to 0.5, and the rest becomes 0.9 to 1. Most items therefore stay near the base
      // price while the rarest approach the full factor.
      if (rarity < 0.15f) rarity = 0;
      else if (rarity < 0.3f) rarity = Mathf.Lerp(0.05f, 0.1f, (rarity - 0.15f)/0.15f);
      else if (rarity < 0.5f) rarity = Mathf.Lerp(0.3f, 0.5f, (rarity - 0.3f)/(0.5f - 0.3f));
      else rarity = Mathf.Lerp(0.9f, 1.0f, (rarity - 0.5f)/0.5f);
      multiplier = Mathf.Lerp(1, baseCostFactor, rarity);
    }
    return SupportingMaths.RoundToMeaningfulPrice(MoneyValue.Min(itemPrice * multiplier, MoneyValue.ForPounds(kMaxSalePriceInPounds)));
	}


  /// <summary>
  /// A bought item is profitable when the sale beats the purchase by a factor of 2 and by at least
  /// £200 (strict), or by 1.2 and £120 (generous). Example under strict rules: bought at £150 and
  /// sold at £350 passes, since 350 &gt; 300 and the margin is exactly £200. A free item needs a
  /// sale above the minimum margin and above its base price.
  /// </summary>
  public bool IsConsideredProfitableBuyingAndSellingItemAtPrice(IItem item, MoneyValue purchasePrice, MoneyValue salePrice, Game.Player.GenerousCriteria generousCriteria)
  {
		bool doesNotRequireBuying = purchasePrice == MoneyValue.zero;
		bool generous = (generousCriteria == GenerousCriteria.Generous);
    float minProfitMultiplier = generous ? 1.2f : 2;
    MoneyValue minProfitSize = generous ? MoneyValue.ForPounds(120f) : MoneyValue.ForPounds(200f);

    return (purchasePrice > MoneyValue.zero && salePrice > (purchasePrice * minProfitMultiplier) && salePrice - purchasePrice >= minProfitSize)
    || (doesNotRequireBuying && salePrice > minProfitSize && salePrice > item.stats.basePrice);
  }

  /// <summary>
  /// Returns the cached premium market if there is one. Otherwise it estimates one without caching:
  /// it scans visible cities east of the purchase city in order, and the first four profitable ones
  /// under strict rules compete on sale price. The result is null if none is profitable.
  /// </summary>
  public GameResources.MapData.ICityInfo PremiumMarketForItemFromCity(IItem item, ICityInfo purchaseCity)
  {
    ICityInfo ret = null;

    ICityInfo premiumMarket = SaleMarketForItem(item);
    if (premiumMarket != null)
    { ret = premiumMarket;
    }
    else
    { // Pick it if we don't know the purchase market yet.

      MoneyValue purchasePrice; // Know the purchase city or pick a fallback.
      if (purchaseCity == null)
      { purchaseCity = mapData.cities[Static.random.TweakElementFromArrayWithSeedString(item.hardCodedPurchaseMarkets, item.name)];
        purchasePrice = item.stats.basePrice;
      }
      else
      { purchasePrice = MarketPriceOfItemInCity(item, purchaseCity, false);
      }

      var ordered = MapUtils.OrderedCitiesFromListEastOfStartCity(gameData.cities.visibleCities, purchaseCity);

      if (ordered.Count > 0) // Find most expensive market from the sample, excluding markets where its unprofitable (& selling is worthwhile).
      {
        var bestSalePrice = MoneyValue.zero;
        int numberOfCitiesConsidered = 0;
        foreach (ICityInfo city in ordered)
        {
          MoneyValue salePrice = SalePriceOfItemInCity(item, city);
          if (IsConsideredProfitableBuyingAndSellingItemAtPrice(item, purchasePrice, salePrice, GenerousCriteria.Strict))
          {
            if (salePrice > bestSalePrice)
            { //Where there are ties it goes for further east cities by virtue of sorted ordering.
              ret = city;
              bestSalePrice = salePrice;
            }
            numberOfCitiesConsidered++;
            if (numberOfCitiesConsidered >= 4)
            {
              break;
            }
          }
        }
      }
    }
    return ret;
  }

  /// <summary>
  /// Markets are first built when the map data task completes, and that continuation becomes this
  /// component's load task. They are rebuilt whenever the seed index changes.
  /// </summary>
  private void Awake()
	{
    _asyncLoadTask = mapData.asyncLoadTask.ContinueWith(task => {
      CreateGameMarkets();
    });

    _GameRandomSeedIndexChangedHandler = DynamicEvent.AddListener(Constants.kEvent_GameRandomSeedIndexChanged, (object source, DynamicEvent.Args args) => {
      CreateGameMarkets();
    });
	}

  private void OnDestroy()
  { DynamicEvent.RemoveListener(Constants.kEvent_GameRandomSeedIndexChanged, _GameRandomSeedIndexChangedHandler);
  }

  private IGameData gameData
  { get
    { return Static.gameData;
    }
  }

  private void CreateGameMarkets()
  {
    var cities = mapData.cities;
    var items = itemData.items;

    int numberOfCities = cities.Count;
    int numberOfItems = items.Count;
    var dataUnderConstruction = new Dictionary<ICityInfo, List<IItem>>();

    // The number of pool copies per unit of rarity multiplier. Example: 40 cities and 80 items
    // give ceil(40 × 6 / (80 × 0.75)) = ceil(4) = 4.
    int approxItemsPerCityDesired = Mathf.CeilToInt((((float)numberOfCities * kNumberOfItemsForSale[1]) / ((float)numberOfItems * 0.75f)));
    var itemPoolForRetail = new List<IItem>();

    // Sorting by name gives the pool a fixed order that does not depend on dictionary order.
    foreach (IItem item in items.Values.OrderBy(item => item.name))
    {
      int numberOfPasses;
      // A precious item with hard-coded markets starts at a seeded index and steps past cities
      // that already hold an item, wrapping once. If every city is taken, passed becomes false. A
      // city found this way receives the item alone when the name's tweak is below 0.8. Such items
      // get no retail copies.
      if (item.type == ItemType.Precious)
      {
        if (item.hardCodedPurchaseMarkets == null) numberOfPasses = 1;
				else
				{
					var index = Static.random.TweakIndexForArrayWithSeedString(item.hardCodedPurchaseMarkets.Count, item.name);
          bool seenWholeList = false;
          bool passed = true;
          while (dataUnderConstruction.ContainsKey(cities[item.hardCodedPurchaseMarkets[index]]))
          {
						++index;
            if (index == item.hardCodedPurchaseMarkets.Count) {
              if (seenWholeList) {
                passed = false;
                break;
              }
							index = 0;
              seenWholeList = true;
            }
					}
          numberOfPasses = 0;
          if (Static.random.TweakValueForString(item.name) < kProbabiltyOfIncludingLocationSpecificValuable
              && passed) {
						ICityInfo city = cities[item.hardCodedPurchaseMarkets[index]];
						dataUnderConstruction[city] = new List<IItem> { item };
						NotePurchaseMarketOfValuableItem(item, city);
					}
				}
			}
			else numberOfPasses = (int)(approxItemsPerCityDesired * kRarityMultiplier[(int)item.type]);
			for (int i = 0; i < numberOfPasses; i++) itemPoolForRetail.Add(item);

      // A story item records a seeded purchase city from its hard-coded list. Without a list, its
      // sale market is set directly to the fallback.
      if (item.type == ItemType.Story)
      {
				if (item.hardCodedPurchaseMarkets != null)
					NotePurchaseMarketOfValuableItem(item, cities[Static.random.TweakElementFromArrayWithSeedString(item.hardCodedPurchaseMarkets, item.name)]);
				else _saleMarketForItem[item] = RandomFallbackMarketFor(item);
			}
		}

    {
      // Shuffles the pool by swapping each position with an index seeded by the position and the
      // item name, so the order repeats for the same seed.
      int numberOfItemsInPool = itemPoolForRetail.Count;
      for (int i = 0; i < numberOfItemsInPool; ++i)
      { IItem item = itemPoolForRetail[i];
        itemPoolForRetail.Swap(i, Static.random.TweakIndexForArrayWithSeedString(itemPoolForRetail.Count, i.ToString() + item.name));
      }
    }

    // Cities are filled from west to east, and each one takes items from the end of the pool, so
    // western cities choose first.
    foreach (ICityInfo city in cities.Values.OrderBy(city => city.distanceEastOfLondon))
    {
      var itemsForCity = dataUnderConstruction.GetOrDefault(city);
      if (itemsForCity == null)
      { itemsForCity = new List<IItem>();
      }
      else
      { itemsForCity = itemsForCity.CopyShallow();
      }
      // Truncating a lerp from 3 to 7 gives 3 to 6 items, with 7 only when the tweak is exactly 1.
      var minNumberOfItems = (int)Mathf.Lerp((float)kNumberOfItemsForSale[0], (float)(kNumberOfItemsForSale[1] + 1), Static.random.TweakValueForString(city.name));
      int numberOfSlotsInMarket = KMaxNumberOfSlotsInMarket;
      bool timetableAlreadyInMarket = false;

      // London adds items flagged for this playthrough (seedIndex + 1) or for all playthroughs.
      // Its bonus of 0 leaves its limits unchanged.
      if (city.isLondon) {
        foreach (IItem item in items.Values) {
          if (item.inLondonMarketOnPlaythrough == Static.random.seedIndex + 1 || item.inLondonMarketOnAllPlaythroughs) {
            itemsForCity.Add(item);
            if (item.type == ItemType.Timetable) timetableAlreadyInMarket = true;
          }
        }
        numberOfSlotsInMarket += kLondonBonusBoost;
        minNumberOfItems += kLondonBonusBoost;
      }
			int sizeOfCurrentMarket = ItemUtils.SumOfSizesOf(itemsForCity);
			// Anything already placed (a precious item from the first pass, or London's flagged
			// items) counts as a valuable being present and blocks further precious items here.
			bool valuableAlreadyInMarket = sizeOfCurrentMarket > 0;

			// Filling stops once the city reaches its minimum count or its slot limit. An item is
			// skipped if it is already present, too large for the free slots, precious where a
			// valuable is present or the city is London, a second timetable, or not sold on this
			// continent. A placed item leaves the pool, and a placed precious item records this
			// city as its purchase market.
			if (city.hasMarket)
				for (int i = (itemPoolForRetail.Count) - 1; i >= 0 && (itemsForCity.Count < minNumberOfItems && sizeOfCurrentMarket < numberOfSlotsInMarket); --i)
				{
					IItem item = itemPoolForRetail[i];
					if (!itemsForCity.Contains(item))
					{
						if (sizeOfCurrentMarket + item.stats.size <= numberOfSlotsInMarket)
						{
							if (!(city.isLondon || valuableAlreadyInMarket) || item.type != ItemType.Precious)
							{
								if (!(timetableAlreadyInMarket && item.type == ItemType.Timetable))
								{
									if (item.CanBePurchasedInContinent(city.continent))
									{
										sizeOfCurrentMarket += item.stats.size;
										itemsForCity.Add(item);
										itemPoolForRetail.RemoveAt(i);
										if (item.type == ItemType.Precious)
										{
											valuableAlreadyInMarket = true;
											NotePurchaseMarketOfValuableItem(item, city);
										}
										else if (item.type == ItemType.Timetable)
										{
											timetableAlreadyInMarket = true;
										}
									}
								}
							}
						}
					}
				}
      // Cities without a market still get an entry, which may be empty or hold only the precious
      // item placed earlier.
      dataUnderConstruction[city] = itemsForCity;
    }

    var marketsByCity = new Dictionary<ICityInfo, ReadOnlyCollection<IItem>>();
    foreach (var pair in dataUnderConstruction)
    { marketsByCity[pair.Key] = dataUnderConstruction[pair.Key].AsReadOnly();
    }
    // The finished dictionary is assigned in one step, so readers never see a half-built set of
    // markets.
    _marketsByCity = marketsByCity;
	}

  void NotePurchaseMarketOfValuableItem(IItem item, ICityInfo city)
  { _purchaseCityForComputingSaleMarket[item] = city;
  }

  /// <summary>
  /// Picks one of three named cities, seeded by the item's description.
  /// </summary>
  private ICityInfo RandomFallbackMarketFor(IItem item)
  {
    var list = new List<string> { "PontaDelgada", "Lisbon", "NewYork" };
    string randomFallback = Static.random.TweakElementFromArrayWithSeedString(list.AsReadOnly(), item.descriptionOfItem);
    return mapData.cities[randomFallback];
  }

  /// <summary>
  /// Hard-coded sale markets are chosen by the purchase city's name. Otherwise candidates are
  /// cities with a market, other than London, that lie beyond a minimum distance east, nearest
  /// first. Beyond the maximum distance they are accepted only while fewer than 8 are collected.
  /// Example: a purchase distance of 0.5 gives a window of 0.055 to 0.095. With no candidates, the
  /// fallback market is used.
  /// </summary>
  private ICityInfo SaleMarketForItemFromPurchaseCity(IItem item, ICityInfo purchaseCity)
	{
		var citiesByName = mapData.cities;
    if (item.hardCodedSaleMarkets != null)
			return citiesByName[Static.random.TweakElementFromArrayWithSeedString(item.hardCodedSaleMarkets, purchaseCity.name)];

    float purchaseCityDistanceEast = purchaseCity.distanceEastOfLondon;
    float minDistance = Mathf.Lerp(0.03f, 0.08f, purchaseCityDistanceEast);
		float maxDistance = Mathf.Lerp(0.07f, 0.12f, purchaseCityDistanceEast);
    var premiumMarket = RandomFallbackMarketFor(item);
    var all = MapUtils.OrderedCitiesFromListEastOfStartCity(citiesByName.Values, purchaseCity);
    all.Sort((lhs,rhs) => lhs.DistanceFrom(purchaseCity).CompareTo(rhs.DistanceFrom(purchaseCity)));
    var haveMarketAndFartherEast = new List<ICityInfo>();
    foreach (ICityInfo city in all)
    {  if (city.hasMarket && !city.isLondon && city.distanceEastOfLondon > purchaseCityDistanceEast + minDistance)
      {
        if (city.distanceEastOfLondon < (purchaseCityDistanceEast + maxDistance) || haveMarketAndFartherEast.Count < 8)
          haveMarketAndFartherEast.Add(city);
      }
    }

    if (haveMarketAndFartherEast.Count > 0) {
      premiumMarket = Static.random.TweakElementFromArrayWithSeedString(haveMarketAndFartherEast.AsReadOnly(), item.name);
    }

    return premiumMarket;
  }

  /// <summary>
  /// Returns a new wrapper on every call.
  /// </summary>
  public IMarket MarketForCity(GameResources.MapData.ICityInfo city)
  {
    return new Market(city, this);
  }

  private ReadOnlyCollection<ICityInfo> MarketsArrayFor(IItem item)
  {
    var sales = new List<ICityInfo>();
    foreach (var pair in this.marketsByCity)
    {
      ICityInfo city = pair.Key;
      ReadOnlyCollection<IItem> items = pair.Value;
      if (items.Contains(item)) sales.Add(city);
    }
    return sales.AsReadOnly();
  }
}

} // namespace GameData
