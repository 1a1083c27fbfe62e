/*
 * Market-side item view. While held over a suitcase where it fits, it shows the sale label and
 * shrinks toward the suitcase's scale. On release it tries to buy the item into that suitcase. A
 * successful purchase replaces this view with a new inventory item view in the suitcase and
 * destroys the market slot and this view. Any other outcome returns the item to its saved market
 * slot at the grid's scale.
 */
using UnityEngine;
using GameResources.Items;
using GameViews.Luggage;
using Game.Luggage;
using GameData;

namespace GameViews.Item {
	public class MarketItemView : ItemView {
		static IGameData gameData => GameData.Static.gameData;
		static Game.Player.IPlayer player => Game.Static.player;

		GameData.MarketItem marketItem;
		public GameData.MarketItem MarketItem {
			get { return marketItem; }
			// Setting the market item also sets the base item, which refreshes the icon and name.
			set {
				marketItem = value;
				item = marketItem.item;
			}
		}
		public CanvasGroup canvasGroup;
		public FloatTween opacityTween = new FloatTween(1f);

		MarketItemDescriptionView itemDescriptionView { get { return itemDescription as MarketItemDescriptionView; } }
		MarketItemSaleLabelView itemSaleLabelView { get { return itemSaleLabel as MarketItemSaleLabelView; } }

		protected override void Awake () {
			gameObject.name = "Market Item";
			base.Awake ();
		}

		protected override void Update () {
			// The fit check runs only when a suitcase is hovered, because && stops evaluating
			// before it otherwise.
			itemSaleLabelView.Showing = isHeld && marketAndLuggageView.luggageView.hoveredSuitcaseView != null && CanFitInHoveredSuitcaseAsInventoryItem ();

			gameObject.name = "Inventory Item (" + marketItem.item.displayName + ")";

			opacityTween.Loop ();
			canvasGroup.alpha = opacityTween.currentValue;

			base.Update ();
		}

		protected override void UpdateImageSize () {
	        if (marketAndLuggageView.luggageView.suitcases.Count > 0) {
		        // This is the ratio of the first suitcase's item scale to the market grid's scale.
		        // It is lerped by how far the item has moved toward the suitcases, so a multiplier
		        // of 0.5 at distance 0.5 gives a scale of 0.75. Reading suitcases[0] needs the
		        // count guard.
		        float multiplier = marketAndLuggageView.luggageView.suitcases[0].itemContainer.scaledItemScaleFactor / marketAndLuggageView.marketView.marketItemGrid.itemScaleFactor;
		        rectTransform.localScale = Vector3.one * Mathf.Lerp (1, multiplier, marketAndLuggageView.normalizedMarketSuitcaseDistance);
		        // A name alpha of 1 - 2d fades the label out by the halfway distance: 0.25 gives
		        // 0.5, and 0.5 or more gives 0 or below.
		        nameText.color = new Color (nameText.color.r, nameText.color.g, nameText.color.b, 1 - marketAndLuggageView.normalizedMarketSuitcaseDistance * 2);
	        }
            base.UpdateImageSize ();
        }

		public override void Release (bool allowChange = true) {
			// The base release runs first, so scale and name alpha are restored whatever the
			// outcome.
			base.Release (allowChange);
			SuitcaseView hoveredSuitcaseView = marketAndLuggageView.luggageView.hoveredSuitcaseView;
			// With no hovered suitcase, or with changes disallowed, the item goes straight back to
			// the market.
			if (!allowChange || marketAndLuggageView.luggageView.hoveredSuitcaseView == null) {
				RestoreToSavedSlot ();
				return;
			}

			SuitcasePosition suitcasePosition = GetSuitcasePosition ();
			if (CanFitInSuitcaseAsInventoryItem (hoveredSuitcaseView.suitcase, suitcasePosition)) {
				TryBuyItem (hoveredSuitcaseView, suitcasePosition);
			} else {
				RestoreToSavedSlot ();
			}
		}

		protected override void RestoreToSavedSlot () {
			// Sets the scale factor back to the market grid's before re-slotting, which also
			// resizes the image.
			scaleFactor = marketAndLuggageView.marketView.marketItemGrid.itemScaleFactor;
			base.RestoreToSavedSlot ();
		}

		void TryBuyItem (SuitcaseView suitcaseView, SuitcasePosition suitcasePosition) {
			// BuyItemFromMarket decides the purchase; a false return puts the item back in the
			// market.
			if (player.BuyItemFromMarket (item, marketItem.price, suitcaseView.suitcase, suitcasePosition)) {
				// Free items make no coin sound.
				if (marketItem.price.pence > 0){
					if (Game.Static.gameAudio != null) {
						Game.Static.gameAudio.sfxController.PlayCoin (marketItem.price);
					}
				}

				ConvertToInventoryItemView (suitcaseView);

				// Buying into a ghost suitcase also calls Buy on that suitcase view.
				if (marketAndLuggageView.luggageView.hoveredSuitcaseView.ghost) {
					marketAndLuggageView.luggageView.hoveredSuitcaseView.Buy ();
				}

				marketAndLuggageView.InventoryChanged ();
			} else {
				RestoreToSavedSlot ();
			}
		}

		void ConvertToInventoryItemView (SuitcaseView suitcaseView) {
			// Depends on the purchase just made, because it reads the suitcase's most recently
			// added inventory item. The new view starts at the point where this one was dropped.
			InventoryItem recentInventoryItem = suitcaseView.suitcase.recentlyAddedInventoryItem;
			ItemView inventoryItemView = suitcaseView.CreateItemView (recentInventoryItem);
			inventoryItemView.transform.position = transform.position;
			marketAndLuggageView.marketView.DestroyItemSlot (savedSlot);
			marketAndLuggageView.marketView.DestroyItemView (this);
		}

		InventoryItem GetInventoryItemFromItem (Suitcase suitcase, IItem item) {
			foreach (InventoryItem inventoryItem in suitcase.contents) {
				if (item == inventoryItem.item) {
					return inventoryItem;
				}
			}
			Debug.LogError ("MarketItemView: Shouldn't get here!");
			return null;
		}

		protected override ItemDescriptionView InstantiateItemDescription () {
			return Instantiate (marketAndLuggageView.assetDatabase.marketItemDescriptionView);
		}

		protected override ItemSaleLabelView InstantiateItemSaleLabel () {
			return Instantiate (marketAndLuggageView.assetDatabase.marketItemSaleLabelView);
		}
	}
}
