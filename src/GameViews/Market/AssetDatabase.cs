/*
 * Holds the prefabs set in the inspector for the market and luggage screen. Item views instantiate
 * their description and sale label prefabs from here, and LuggageView instantiates the suitcase
 * view and reads its layout width.
 */
using GameViews.Item;
using GameViews.Luggage;
using UnityEngine;

namespace GameViews.Market {
	public class AssetDatabase : MonoBehaviour {

		public global::GameViews.Item.MarketItemView marketItemView;
		public MarketItemDescriptionView marketItemDescriptionView;
		public MarketItemSaleLabelView marketItemSaleLabelView;

		public InventoryItemView inventoryItemView;
		public global::GameViews.Item.InventoryItemDescriptionView inventoryItemDescriptionView;
		public global::GameViews.Item.InventoryItemSaleLabelView inventoryItemSaleLabelView;

		public SuitcaseView suitcaseView;

		public ItemGridRow itemContainerRow;

		public global::GameViews.Item.ItemSlot itemSlot;
	}
}
