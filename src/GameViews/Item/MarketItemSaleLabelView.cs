/*
 * Sets the prompt before the base setup: free items ask whether to pack them, and priced items ask
 * whether to buy at the formatted price.
 */
using UnityEngine;
using GameData;

namespace GameViews.Item {
	public class MarketItemSaleLabelView : ItemSaleLabelView {

		public override void SetItemView (ItemView _itemView) {
			MoneyValue price = (_itemView as MarketItemView).MarketItem.price;
			if (price.poundsFloat == 0) {
				saleText.text = "Pack the " + _itemView.item.displayName + "?";
			} else {
				saleText.text = "Buy for " + (TextGen.Money.PriceInPounds (price)) + "?";
			}

			base.SetItemView (_itemView);
		}
	}
}
