/*
 * Builds one city's market listing. The constructor reads the city's items from the markets,
 * prices each as a purchase and keeps those with a non-negative price. It then drops what the
 * current player already holds or has bought here. The list is fixed once construction ends, while
 * case availability and case price are asked of the markets on each read.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using System.Collections.ObjectModel;
using Utils;
using GameResources.MapData;
using GameResources;
using GameResources.Items;

namespace GameData {
	/// <summary>
	/// Represents a single item for sale on the market.
	/// </summary>
	public struct MarketItem {
		public MarketItem(IItem item, MoneyValue price) : this() {
			this.item = item;
			this.price = price;
		}

		public IItem item { get; private set; }
		public MoneyValue price { get; private set; }
	}

	[Serializable]
	public class IMarketsContainer : IUnifiedContainer<IMarkets> { }

	/// <summary> Represents a markets currently for sale in a city </summary>
	public class Market : IMarket {
		public Market(ICityInfo city, IMarkets markets) {
			_city = city;
			_markets = markets;

			foreach (var item in markets.marketsByCity[city]) {
				var price = markets.MarketPriceOfItemInCity(item, city, false);
				// A price below zero leaves the item out, while a zero price keeps it.
				if (price >= MoneyValue.zero) {
					_items.Add(new MarketItem(item, price));
				}
			}

			RemoveNotForSaleItems();
		}
		public ICityInfo city => _city;

		public ReadOnlyCollection<MarketItem> items {
			get {
				return _items.AsReadOnly();
			}
		}
		public string displayName { get { return city.market.marketName; } }

		public string displayDescription { get { return city.market.description; } }

		public bool sellsCases {
			get {
				return _markets.SuitcasesForSaleInMarket(city);
			}
		}

		public string casePrice {
			get {
				return TextGen.Money.PriceInPounds(_markets.PriceOfSuitcaseInMarket(city));
			}
		}

		public bool SellsItem(IItem item) {
			// Searches the filtered list, so an item removed for the player reports false.
			foreach (var i in items) {
				if (i.item == item)
					return true;
			}
			return false;
		}

		#region Implementation

		private void RemoveNotForSaleItems() {
			var newList = new List<MarketItem>();

			Game.Player.IPlayer curPlayer = player;

			foreach (var marketItem in _items) {
				var item = marketItem.item;
				// A unique or pick-up-only item that is already carried is dropped; an ordinary
				// item is kept however many are carried.
				var weApparentlyHaveEnoughOfItem = (item.uniqueItem || item.type == ItemType.OnlyPickedUp) && curPlayer.CarriedQuantityOfItem(item) > 0;
				// This check applies to every item type, not only to unique ones.
				var weHaveAlreadyBoughtUniqueItem = curPlayer.HaveBoughtItemInCurrentCity(item);
				if (!(weApparentlyHaveEnoughOfItem || weHaveAlreadyBoughtUniqueItem)) {
					newList.Add(marketItem);
				}
			}

			_items = newList;
		}

		private static Game.Player.IPlayer player => Game.Static.player;

		private ICityInfo _city;
		private IMarkets _markets;
		private List<MarketItem> _items = new List<MarketItem>();

		#endregion
	}
}
