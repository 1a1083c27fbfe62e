using System.Collections.ObjectModel;
using UnityEngine;

namespace GameResources.Items
{
	/// <summary>
	/// A good that can be bought, sold, carried or used: its names, sale stats, type, icon,
	/// markets and set.
	/// </summary>
	public interface IItem
	{
		string name { get; }
		string displayName { get; }
		string clueDisplayName { get; }
		string description { get; }
		string displayDescription { get; }
		string descriptionOfItem { get; }
		bool isPlural { get; }
		IItemSaleStats stats { get; }
		ItemType type { get; }
		Sprite icon { get; }
		bool uniqueItem { get; }
		string timetableRegionText { get; }
		int inLondonMarketOnPlaythrough { get; }
		bool inLondonMarketOnAllPlaythroughs { get; }
		bool CanBePurchasedInContinent(string continent);
		ReadOnlyCollection<string> hardCodedPurchaseMarkets { get; }
		ReadOnlyCollection<string> hardCodedSaleMarkets { get; }
		IItemSet set { get; }
		string nameOfSet { get; }
		ReadOnlyCollection<string> npcTypes { get; }
	}
}
