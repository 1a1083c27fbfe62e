/*
 * Extends the item description label for luggage items with a sell-price line, then fills the
 * shared description and effect text.
 */
using UnityEngine;
using TMPro;

namespace GameViews.Item
{
    public class InventoryItemDescriptionView : ItemDescriptionView
    {
        public TMP_Text sellForText;

        protected override void RefreshText()
        {
            var price = ((InventoryItemView)itemView).InventoryItem.SellPriceIfPossible();
            // Both price lines hide when the item is worthless, for example at 0 pence, though the
            // price text is still written.
            sellForText.gameObject.SetActive(price.pence > 0);
            priceText.gameObject.SetActive(price.pence > 0);
            priceText.text = TextGen.Money.PriceInPounds(price);
            base.RefreshText();
        }

        protected override void Awake()
        {
            base.Awake();
        }
                
    }
}
