using System.Collections.ObjectModel;
using System.Threading.Tasks;
using GameResources.Items;
using GameResources.MapData;

namespace GameData {
	/// <summary>
	/// The markets of every city for the current seed: what each sells, at what price, and where
	/// goods fetch a premium.
	/// </summary>
	public interface IMarkets {
		Task asyncLoadTask { get; }
		Utils.ReadOnlyDictionary<ICityInfo, ReadOnlyCollection<IItem>> marketsByCity { get; }
		bool SuitcasesForSaleInMarket(ICityInfo city);
		MoneyValue PriceOfSuitcaseInMarket(ICityInfo city);
		MoneyValue SalePriceOfItemInCity(IItem item, ICityInfo city);
		MoneyValue MarketPriceOfItemInCity(IItem item, ICityInfo currentLocation, bool selling);
		bool IsConsideredProfitableBuyingAndSellingItemAtPrice(IItem item, MoneyValue purchasePrice, MoneyValue salePrice, Game.Player.GenerousCriteria generousCriteria);
		ICityInfo PremiumMarketForItemFromCity(IItem item, ICityInfo purchaseCity);
		IMarket MarketForCity(ICityInfo city);
	}

	/// <summary>
	/// One city's market as the player finds it: the goods for sale and whether it sells cases.
	/// </summary>
	public interface IMarket {
		ReadOnlyCollection<MarketItem> items { get; }
		string displayName { get; }
		string displayDescription { get; }
		bool sellsCases { get; }
		string casePrice { get; }
	}
}
