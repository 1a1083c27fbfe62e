/*
 * Holds one stack of a single item type in a suitcase: how many units it has and the grid position
 * it starts at. Only the quantity, the position and the item's name are serialized. On load, the
 * name is turned back into the item through the shared item data. The stack can also report
 * whether its item is worth selling in the current city, and what it would sell for there.
 */
using UnityEngine;

using GameResources.Items;
using Newtonsoft.Json;

using Game.Player;
using GameData;

namespace Game.Luggage
{
    [JsonObject(MemberSerialization.OptIn)]
    public class InventoryItem
    {
        private IItem _item;
        [JsonProperty] private int _quantity;
        [JsonProperty] private SuitcasePosition _position;

        public IItem item { get { return _item; } }
        public int quantity { get { return _quantity; } }
        /// <summary>
        /// The stack limit comes from the item's base quantity in its stats, so every stack of the
        /// same item shares one cap.
        /// </summary>
        public int maxQuantity { get { return item.stats.baseQuantity; } }
        public SuitcasePosition position { get { return _position; } set { _position = value; } }

        public bool isEmpty
        {
            get { return quantity <= 0; }
        }

        public bool isValuableHere
        {
            get
            {
                var player = Static.player;
                var city = player.currentCity;
                // No city means false, and London always counts as not valuable. Otherwise the
                // item must appear in the player's generous list of items worth selling in that
                // city.
                return city != null && !city.isLondon && player.ItemsWorthSellingIn(city, GenerousCriteria.Generous).Contains(item);
            }
        }

        public InventoryItem()
        {
            _item = null;
            _quantity = 0;
        }

        public InventoryItem(IItem item, int quantity)
        {
            _item = item;
            _quantity = quantity;
        }

        public void IncreaseQuantity(int increase)
        {
            // Neither method checks bounds, so the quantity can pass maxQuantity or drop below
            // zero. Suitcase caps the amounts before calling them.
            _quantity += increase;
        }

        public void DecreaseQuantity(int decrease)
        {
            _quantity -= decrease;
        }

        /// <summary>
        /// Stands in for _item in JSON. When read back, the setter looks the name up in
        /// itemData.items, so the name must match a loaded item.
        /// </summary>
        [JsonProperty] private string itemName { get { return _item.name; } set { _item = itemData.items[value]; } }
        private static IItemData itemData { get { return GameResources.Static.itemData; } }

        public MoneyValue SellPriceIfPossible()
        {
            if (player.state == PlayerState.City && player.currentCityHasMarket)
            {
                // The unit sale price is scaled by the whole stack: a stack of 3 gives three times
                // the city's sale price. Outside a city with a market the result is zero.
                return GameData.Static.markets.SalePriceOfItemInCity(item, player.currentCity) * (long)quantity;
            }
            else
            {
                return MoneyValue.zero;
            }
        }

        private static IPlayer player { get { return Static.player; } }
    }
}
