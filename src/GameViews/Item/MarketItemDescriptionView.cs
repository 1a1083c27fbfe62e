/*
 * Hides the price when the item is free and centres the effect text in that case; otherwise it
 * left-aligns the text beside the price.
 */
using UnityEngine;
using GameData;
using TMPro;

namespace GameViews.Item {
	public class MarketItemDescriptionView : ItemDescriptionView {

		protected override void RefreshText () {
			MoneyValue price = (itemView as MarketItemView).MarketItem.price;
			priceText.gameObject.SetActive (price.poundsFloat > 0);
			priceText.text = TextGen.Money.PriceInPounds (price);
			effectText.alignment = price.poundsFloat > 0 ? TextAlignmentOptions.Left : TextAlignmentOptions.Center;

			base.RefreshText ();
		}
	}
}
