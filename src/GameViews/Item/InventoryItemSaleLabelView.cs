/*
 * Builds the confirmation prompt shown above a held luggage item, and swaps it for a short result
 * word once the item is sold or dropped.
 */
using UnityEngine;
using TMPro;

namespace GameViews.Item
{
    public class InventoryItemSaleLabelView : ItemSaleLabelView
    {
        public override void SetItemView(ItemView _itemView)
        {
            var inventoryItem = ((InventoryItemView)_itemView).InventoryItem;
            var saleValue = inventoryItem.SellPriceIfPossible();
            
            string sellText = "";
            // A London destination takes priority over price, so even a valuable item gets the
            // wardrobe prompt; otherwise a price above zero picks the sale text and anything else
            // the discard text.
            if (player.nextScheduledCity.isLondon)
            {
                sellText = "Return the " + inventoryItem.item.displayName + " to the wardrobe?";
            }
            else if (saleValue.pence > 0)
            {
                sellText = "Sell the " + inventoryItem.item.displayName + " for " + TextGen.Money.PriceInPounds(saleValue) + "?";
            }
            else
            {
                sellText = "Discard " + inventoryItem.item.displayName + "?";
            }

            saleText.text = sellText;
            base.SetItemView(_itemView);
        }

        public void Sell()
        {
            saleText.text = "Sold!";
        }

        public void Drop()
        {
            saleText.text = "Dropped!";
        }
    }
}
